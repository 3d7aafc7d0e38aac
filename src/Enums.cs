/*
 * Declares the enumerations shared by combat, attributes, buffs, battles, rewards, items, events
 * and view settings, plus one serializable struct that describes an explosion's result. Most enums
 * use implicit numbering from zero, so a member's integer value is its position. Inserting or
 * reordering members changes any value that is stored or serialized as a number. A few enums set
 * explicit values, and several put None last rather than first, which decides what an
 * uninitialized field holds.
 */
using System;
using UnityEngine;

public enum AttackMode
{
    None,
    Interval,
    Continuous,
    Triggered
}

public enum AttackType
{
    Melee,
    Ranged,
    Area,
    /// <summary>
    /// None is declared last, so default(AttackType) and a zero value both mean Melee, not None.
    /// </summary>
    None
}

public enum AttributeModifierType
{
    Int,
    Float,
    Bool
}

public enum AttributeType
{
    Health,
    Attack,
    Defense,
    CritRate,
    CritDamage,
    Speed,
    DamageReduction,
    Vulnerability,
    Level
}

public enum BattleModifierType
{
    ZombieCountMultiplier,
    ZombieCountAddition,
    EliteCountMultiplier,
    EliteCountAddition,
    WaveCountAddition,
    WorldEntityCountMultiplier,
    WorldEntityCountAddition,
    WaveDelayMultiplier,
    CustomModifier
}

public enum BattleStartMode
{
    FullyCustom,
    FromGameConfig,
    FromExistingConfig
}

public enum BattleType
{
    Normal,
    Elite,
    Boss,
    BossMini
}

public enum BlessingEffectType
{
    无,
    掷弹,
    反震,
    阿哈时刻
}

public enum BlessingUIEffectType
{
    Gain,
    Loss,
    Enhance
}

public enum BlsRarity
{
    OneStar,
    TwoStar,
    ThreeStar
}

public enum BossHealthStage
{
    Stage1,
    Stage2,
    Stage3
}

public enum BossSkillType
{
    None,
    Explosion,
    Shatter,
    Summon
}

public enum BuffExpireType
{
    RemoveOneStack,
    RemoveAll
}

public enum BuffStackType
{
    ResetDuration,
    AddStack,
    AddStackAndResetDuration,
    Independent,
    KeepLongest
}

public enum BuffType
{
    Positive,
    Negative,
    None,
    System
}

public enum CellPresetMode
{
    Weight,
    Fixed
}

public enum CurioGenerationType
{
    Random,
    SpecificType
}

public enum CurioRarity
{
    OneStar,
    TwoStar,
    ThreeStar
}

public enum CurioType
{
    Positive,
    Negative
}

[Serializable]
public enum DamageType
{
    None,
    Physical,
    Fire,
    Ice,
    Ash,
    Elation
}

public enum EffectType
{
    PlantRevive,
    Bomb_Small,
    Bomb_Medium,
    Bomb_Large,
    Bomb_ZombieMedium,
    CounterShock,
    Fume_GloomShroom
}

/// <summary>
/// The values -1 and 1 let a direction be cast to int and used as a sign; multiplying a horizontal
/// speed of 3 by Left gives -3.
/// </summary>
public enum EntityDirection_G
{
    Left = -1,
    Right = 1
}

public enum EntityState
{
    Normal,
    Fly
}

public enum EventCategory
{
    General
}

public enum EventRarity
{
    OneStar,
    TwoStar,
    ThreeStar,
    FourStar,
    FiveStar
}

public enum EventState
{
    Waiting,
    Running,
    Completed
}

/// <summary>
/// Marked Serializable and made only of public fields, so Unity serializes all five members.
/// </summary>
[Serializable]
public struct ExplosionEventDataSimplified
{
    public Vector2 Position;
    public int Damage;
    public Faction ExplosionFaction;
    public int DamagedCount;
    public int AffectedCount;
}

public enum Faction
{
    Plant,
    Zombie,
    /// <summary>
    /// None is last, so an unset Faction field defaults to Plant.
    /// </summary>
    None
}

public enum GameEndReason
{
    Victory,
    BattleDefeat,
    Surrender,
    Interrupted,
    Error
}

public enum GameViewMode
{
    Mode2D,
    ModeSemi3D
}

public enum GenerationType
{
    Random,
    SpecificRarity,
    RarityDistribution
}

public enum GenreBuffTabType
{
    /// <summary>
    /// None is pinned to -1 so that Navigation starts at 0 and the three real tabs map to 0, 1 and
    /// 2.
    /// </summary>
    None = -1,
    Navigation,
    Blessing,
    Curio
}

[Serializable]
public enum Height
{
    Normal,
    Short,
    Tall
}

public enum ItemRarity
{
    /// <summary>
    /// Numbering starts at 1, so casting to int gives the star count directly: OneStar is 1 and
    /// FiveStar is 5. default(ItemRarity) is 0, which matches no member.
    /// </summary>
    OneStar = 1,
    TwoStar,
    ThreeStar,
    FourStar,
    FiveStar
}

public enum ItemStorageType
{
    Account,
    Session
}

public enum ItemType
{
    Consumable,
    Material,
    Equipment,
    KeyItem,
    Currency,
    Other
}

public enum LaunchType
{
    Straight
}

public enum ModifierType
{
    FlatAdd,
    PercentAdd,
    PercentMult
}

public enum MusicPlayMode
{
    Replace,
    Add
}

