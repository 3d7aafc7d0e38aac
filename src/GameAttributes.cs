using UnityEngine;

/// <summary>
/// 属性容器总枚举 - 游戏中所有属性的静态声明
/// 属性name在此类中声明，字段值作为属性的基础值
/// 通过字符串索引获取当前值
///
/// 重要区分：
/// - AttributeModifierCollection: 属性修饰系统（加法/乘法/布尔修改器），用于所有属性
/// </summary>
public static class GameAttributes
{
    #region 战斗系统属性

    /// <summary>
    /// 可选择的增益数量
    /// </summary>
    public static int ChoosableBlessingCount = 3;

    /// <summary>
    /// 重选增益次数
    /// </summary>
    public static int ChooseBlsResetCount = 1;

    /// <summary>
    /// 可强化的增益数量（没有则需要有1个激活的事件才能获取）
    /// </summary>
    public static int EnhancedBlessingCount = 0;

    /// <summary>
    /// 每次移动消耗体力
    /// </summary>
    public static int StepCostPerMove = 1;

    #endregion

    // ==================== 商店刷新与价格系统属性 ====================
    // 控制商店商品数量、价格及刷新随价格系数

    #region 商店遗物数量属性
    /// <summary>
    /// 商店一星遗物数量
    /// </summary>
    public static int Shop_OneStarBlessingCount = 3;

    /// <summary>
    /// 商店二星遗物数量
    /// </summary>
    public static int Shop_TwoStarBlessingCount = 2;

    /// <summary>
    /// 商店三星遗物数量
    /// </summary>
    public static int Shop_ThreeStarBlessingCount = 1;

    /// <summary>
    /// 商店一星遗物价格
    /// </summary>
    public static int Shop_OneStarBlessingCost = 60;

    /// <summary>
    /// 商店二星遗物价格
    /// </summary>
    public static int Shop_TwoStarBlessingCost = 100;

    /// <summary>
    /// 商店三星遗物价格
    /// </summary>
    public static int Shop_ThreeStarBlessingCost = 150;
    #endregion

    #region 商店古道具数量属性
    /// <summary>
    /// 商店一星古道具数量
    /// </summary>
    public static int Shop_OneStarCurioCount = 3;

    /// <summary>
    /// 商店二星古道具数量
    /// </summary>
    public static int Shop_TwoStarCurioCount = 2;

    /// <summary>
    /// 商店三星古道具数量
    /// </summary>
    public static int Shop_ThreeStarCurioCount = 1;

    /// <summary>
    /// 商店一星古道具价格
    /// </summary>
    public static int Shop_OneStarCurioCost = 200;

    /// <summary>
    /// 商店二星古道具价格
    /// </summary>
    public static int Shop_TwoStarCurioCost = 250;

    /// <summary>
    /// 商店三星古道具价格
    /// </summary>
    public static int Shop_ThreeStarCurioCost = 300;

    #endregion

    #region 增益强化价格
    /// <summary>
    /// 一星增益强化价格
    /// </summary>
    public static int Shop_OneStarBlessingEnhanceCost = 60;

    /// <summary>
    /// 二星增益强化价格
    /// </summary>
    public static int Shop_TwoStarBlessingEnhanceCost = 100;

    /// <summary>
    /// 三星增益强化价格
    /// </summary>
    public static int Shop_ThreeStarBlessingEnhanceCost = 150;
    #endregion

    // ==================== 伤害系统属性 ====================
    // 控制游戏中伤害的计算

    #region 伤害系统属性

    /// <summary>
    /// 爆炸特效伤害倍数（默认为100）
    /// </summary>
    public static float ExplosionEffectDamageMultiplier = 100f;

    /// <summary>
    /// 爆炸类型的火箭效果窗口伤害倍率（默认为100）
    /// </summary>
    public static float GrenadeEffectDamageMultiplier = 100f;

    /// <summary>
    /// 木灰爆炸伤害倍率（默认为100）
    /// </summary>
    public static float AshDamageMultiplier = 100f;

    #endregion

    // ==================== 碎片系统属性 ====================
    // 控制游戏中碎片的计算

    #region 碎片系统属性

    /// <summary>
    /// 战斗胜利碎片基础奖励 - 随从怪
    /// </summary>
    public static int BattleCosmicFragmentReward_Foe = 100;

    /// <summary>
    /// 战斗胜利碎片基础奖励 - 精英怪
    /// </summary>
    public static int BattleCosmicFragmentReward_Elite = 180;

    /// <summary>
    /// 战斗胜利碎片基础奖励 - Boss迷你怪
    /// </summary>
    public static int BattleCosmicFragmentReward_BossMini = 250;

    /// <summary>
    /// 商店价格倍率（默认为100）
    /// </summary>
    public static float ShopPriceMultiplier = 100f;

    /// <summary>
    /// 全局碎片收集倍率（默认为100）
    /// </summary>
    public static float GlobalFragmentGainMultiplier = 100f;
    #endregion

    #region 火属性系统属性
    /// <summary>
    /// 火伤害倍数（默认为100）
    /// </summary>
    public static float FireDamageMultiplier = 100f;

    #endregion

    #region 小游戏属性
    /// <summary>
    /// 战斗结束后额外小游戏
    /// </summary>
    public static int EnableBattleFragmentReward = 1;

    /// <summary>
    /// 小游戏碎片基础奖励
    /// </summary>
    public static int MiniGameFragmentReward = 150;
    #endregion

    #region 反伤系统属性
    
    /// <summary>
    /// 反伤系统（默认为0），可按百分比反伤
    /// </summary>
    public static float CounterDamageFromDefensePercent = 0f;

    /// <summary>
    /// 反伤系统（默认为100），可用商店加强
    /// </summary>
    public static float CounterDamageMultiplier = 100f;

    #endregion

    #region 护甲系统属性
    /// <summary>
    /// 植物对护盾造成伤害的倍率（默认为100）
    /// </summary>
    public static float ShieldReceiveMultiplier_Plant = 100f;
    #endregion

    #region 狂欢面具属性
    /// <summary>
    /// 狂欢面具生成间隔（秒）
    /// </summary>
    public static float ElationMaskInterval = 5f;

    /// <summary>
    /// 狂欢面具伤害(真实伤害)
    /// </summary>
    public static int ElationMaskTrueDamage = 30;

    /// <summary>
    /// 狂欢面具伤害穿透等级
    /// </summary>
    public static int ElationMaskPenetration = 1;

    /// <summary>
    /// 狂欢面具对非狂欢目标的伤害百分比
    /// </summary>
    public static float ElationMaskNonElationDamagePercent = 10f;

    /// <summary>
    /// 狂欢面具移动速度
    /// </summary>
    public static float ElationMaskMoveSpeed = 5f;

    /// <summary>
    /// 狂欢标记单层易伤百分比
    /// </summary>
    public static float ElationMarkVulnerabilityPerStack = 3f;

    /// <summary>
    /// 狂欢标记最大叠层数
    /// </summary>
    public static int ElationMarkMaxStacks = 6;

    /// <summary>
    /// 狂欢标记时长（秒）
    /// </summary>
    public static float ElationMarkDuration = 6f;

    /// <summary>
    /// 狂欢标记CC伤害（每层）
    /// </summary>
    public static int ElationMarkDamagePerStack = 0;

    /// <summary>
    /// 狂欢时刻所需狂欢面具数量
    /// </summary>
    public static int ElationMomentRequiredMasks = 5;

    /// <summary>
    /// 狂欢时刻持续时间（秒）
    /// </summary>
    public static float ElationMomentDuration = 10f;

    /// <summary>
    /// 狂欢时刻冷却时间（秒）
    /// </summary>
    public static float ElationMomentCooldown = 10f;

    /// <summary>
    /// 狂欢时刻基础伤害穿透（叠加100-900等级）
    /// </summary>
    public static int ElationMomentExtraPenetration = 3;

    /// <summary>
    /// 狂欢时刻面具移速增益百分比（基础2倍 + 额外增益）
    /// </summary>
    public static float ElationMomentMaskSpeedMultiplier = 200f;

    /// <summary>
    /// 狂欢时刻额外狂欢伤害百分比
    /// </summary>
    public static float ElationMomentExtraDamagePercent = 0f;

    /// <summary>
    /// 狂欢系统伤害倍率（全局增益）
    /// </summary>
    public static float ElationDamageMultiplier = 100f;

    /// <summary>
    /// 狂欢面具最大分裂数量（最多分几个子弹 2/3/4...）
    /// </summary>
    public static int ElationMaskMaxSplitCount = 1;
    #endregion
}
