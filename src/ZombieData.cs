/*
 * Defines ScriptableObject assets describing zombies. ZombieSO holds identity, pool name, art and
 * a nested ZombieAttributes block, exposes shortcut getters into it and checks itself with
 * ValidateData. ZombieBossSO extends it with a boss bullet, the zombie types it may summon with
 * min/max counts for three stages, per-stage skill settings, and a useSecondLifeOverrides flag
 * with a second set of per-stage arrays. ZombieDatabase keeps a list of ZombieSO assets and offers
 * lookups by ID, name or height, the next free ID, a whole-list validation that combines duplicate
 * checks with each entry's ValidateData, and sorting by ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "New ZombieBoss", menuName = "僵尸/ZombieBoss")]
public class ZombieBossSO : ZombieSO
{
    [Header("Boss专属资源")]
    public BulletSO bossBulletSO;

    [Header("第二条命覆盖配置（如果启用则使用这些设置代替上面的每阶段设置）")]
    public bool useSecondLifeOverrides = false;
    public SkillStageSettings[] shatterStageSettingsSecondLife;
    public SkillStageSettings[] explosionStageSettingsSecondLife;
    public SkillStageSettings[] summonStageSettingsSecondLife;

    // ===== 召唤配置 =====
    public List<ZombieSO> summonableZombies = new List<ZombieSO>();
    
    [Header("召唤数量 (X为最小，Y为最大)")]
    public Vector2Int stage1SummonCount = new Vector2Int(2, 3);
    public Vector2Int stage2SummonCount = new Vector2Int(3, 5);
    public Vector2Int stage3SummonCount = new Vector2Int(4, 7);
    
    // ===== 技能配置 =====
    [Header("技能配置 (每阶段是否启用 / 吟唱时间 / 冷却时间)")]
    public SkillStageSettings[] shatterStageSettings = new SkillStageSettings[]
    {
        new SkillStageSettings { enabled = true, castTime = 0.3f, cooldown = 40f },
        new SkillStageSettings { enabled = true, castTime = 0.3f, cooldown = 35f },
        new SkillStageSettings { enabled = true, castTime = 0.3f, cooldown = 30f }
    };
    public SkillStageSettings[] explosionStageSettings = new SkillStageSettings[]
    {
        new SkillStageSettings { enabled = true, castTime = 0.5f, cooldown = 20f },
        new SkillStageSettings { enabled = true, castTime = 0.5f, cooldown = 18f },
        new SkillStageSettings { enabled = true, castTime = 0.5f, cooldown = 15f }
    };
    /// <summary>
    /// Summon has zero cast time at every stage, so only its cooldown, 12 down to 8 seconds, paces
    /// it.
    /// </summary>
    public SkillStageSettings[] summonStageSettings = new SkillStageSettings[]
    {
        new SkillStageSettings { enabled = true, castTime = 0f, cooldown = 12f },
        new SkillStageSettings { enabled = true, castTime = 0f, cooldown = 10f },
        new SkillStageSettings { enabled = true, castTime = 0f, cooldown = 8f }
    };
}

/// <summary>
/// Serializable so arrays of it are shown and saved inside ZombieBossSO assets.
/// </summary>
[Serializable]
public class SkillStageSettings
{
    [Tooltip("本阶段是否允许触发该技能")]
    public bool enabled = true;
    [Tooltip("吟唱时间（秒），实际吟唱受实体速度 totalSpeed 加速影响")]
    public float castTime = 0.3f;
    [Tooltip("冷却（秒），实际冷却会除以实体速度 totalSpeed")]
    public float cooldown = 10f;
}


/// <summary>
/// Serializable block nested in ZombieSO; the entity stats sit one level deeper in
/// entityAttributes.
/// </summary>
[Serializable]
public class ZombieAttributes
{
    [Header("僵尸专属属性")]
    [Tooltip("僵尸类型（普通/精英/Boss）")]
    public ZombieType zombieType;
    [Tooltip("高度类型")]
    public Height height;
    [Tooltip("是否为啃咬僵尸")]
    public bool isBitingZombie;
    [Tooltip("掉落阳光类型")]
    public SunType createSunType = SunType.Small;
    
    [Header("Entity属性")]
    public EntityAttributes entityAttributes = new EntityAttributes();
}

/// <summary>
/// 僵尸配置数据 - ScriptableObject
/// </summary>
[CreateAssetMenu(fileName = "Zombie_SO", menuName = "僵尸/Zombie SO", order = 2)]
public class ZombieSO : ScriptableObject
{
    [Header("基础信息")]
    [Tooltip("僵尸唯一编号")]
    [SerializeField] private int _id;
    
    [SerializeField, Tooltip("僵尸英文名称")]
    private string _zombieName;
    
    [SerializeField, Tooltip("僵尸中文名称")]
    private string _chineseName;
    
    [Header("游戏资源")]
    [Tooltip("对象池名称")]
    [SerializeField] private string _poolName;
    
    [Tooltip("僵尸图标")]
    [SerializeField] private Sprite _icon;

    [Tooltip("卡片背景（可为空）")]
    [SerializeField] private Sprite _cardBackground;
    
    [Header("僵尸属性")]
    [SerializeField] private ZombieAttributes _zombieAttributes = new ZombieAttributes();
    
    [Header("额外信息")]
    [SerializeField, Tooltip("僵尸描述"), TextArea(2, 4)]
    private string _description;
    
    // ========== 公共属性 ==========
    public int ID { get => _id; set => _id = value; }
    public string Name { get => _zombieName; set => _zombieName = value; }
    public string ChineseName { get => _chineseName; set => _chineseName = value; }
    public string PoolName { get => _poolName; set => _poolName = value; }
    public Sprite Icon { get => _icon; set => _icon = value; }
    public Sprite CardBG { get => _cardBackground; set => _cardBackground = value; }
    public ZombieAttributes ZombieAttributes { get => _zombieAttributes; set => _zombieAttributes = value; }
    public string Description { get => _description; set => _description = value; }
    
    // 快捷属性，方便外部直接访问
    public int BaseHealth => _zombieAttributes.entityAttributes.baseHealth;
    public int BaseAttackPower => _zombieAttributes.entityAttributes.baseAttack;
    public Height Height => _zombieAttributes.height;
    public ZombieType ZombieType => _zombieAttributes.zombieType;
    public SunType SunType => _zombieAttributes.createSunType;
    
    public string GetDisplayName()
    {
        // Chinese name first with the English one in parentheses, e.g. "X" and "Y" give "X(Y)";
        // with no Chinese name only the English name is returned.
        return !string.IsNullOrEmpty(_chineseName) ? $"{_chineseName}({_zombieName})" : _zombieName;
    }
    
    // 判断是否高大僵尸
    public bool IsTallZombie()
    {
        return _zombieAttributes.height == Height.Tall;
    }
    
    // 数据验证
    public List<string> ValidateData()
    {
        // Collects every failing rule as a message; an empty list means the asset passes. Card
        // background and description are not checked.
        var errors = new List<string>();
        
        if (_id <= 0) 
            errors.Add("僵尸ID必须大于0");
            
        if (string.IsNullOrEmpty(_zombieName)) 
            errors.Add("缺少英文名称");
            
        if (string.IsNullOrEmpty(_chineseName)) 
            errors.Add("缺少中文名称");
            
        if (string.IsNullOrEmpty(_poolName)) 
            errors.Add("缺少对象池名称");
            
        if (_icon == null) 
            errors.Add("缺少图标");
            
        if (_zombieAttributes.entityAttributes.baseHealth <= 0)
            errors.Add("血量必须大于0");
        
        return errors;
    }
}

/// <summary>
/// 僵尸数据库
/// </summary>
[CreateAssetMenu(fileName = "ZombieDatabase", menuName = "僵尸/Zombie Database", order = 3)]
public class ZombieDatabase : ScriptableObject
{
    [Header("数据库")]
    public List<ZombieSO> zombies = new List<ZombieSO>();
    
    public string version = "1.0.0";
    [TextArea(2, 3)]
    public string databaseDescription = "僵尸信息数据库";
    
    // 通过ID获取僵尸
    public ZombieSO GetZombieById(int zombieId)
    {
        // First match in list order, skipping null slots; null when no ID matches.
        return zombies.Find(z => z != null && z.ID == zombieId);
    }
    
    // 通过名称获取僵尸
    public ZombieSO GetZombieByName(string zombieName)
    {
        if (string.IsNullOrEmpty(zombieName)) return null;
        // Compares the query case-insensitively against both the English and the Chinese name and
        // returns the first entry matching either.
        return zombies.Find(z => z != null && 
            (z.Name.Equals(zombieName, StringComparison.OrdinalIgnoreCase) ||
             z.ChineseName.Equals(zombieName, StringComparison.OrdinalIgnoreCase)));
    }
    
    // 按高度获取僵尸
    public List<ZombieSO> GetZombiesByHeight(Height height)
    {
        // Returns a new list, possibly empty, in database order.
        return zombies.FindAll(z => z != null && z.Height == height);
    }
    
    // 获取下一个可用ID
    public int GetNextAvailableId()
    {
        // An empty or missing list starts numbering at 1.
        if (zombies == null || zombies.Count == 0) return 1;
        // DefaultIfEmpty(null) gives Max one null element to score as 0 when every slot is null,
        // since Max on an empty sequence throws.
        int maxId = zombies.Where(z => z != null).DefaultIfEmpty(null).Max(z => z == null ? 0 : z.ID);
        // Never below 1: IDs 3 and 7 give 8, while a lone ID of -5 gives max(1, -4) = 1.
        return Math.Max(1, maxId + 1);
    }
    
    // 验证数据库
    public List<string> ValidateDatabase()
    {
        var errors = new List<string>();
        var usedIds = new HashSet<int>();
        var usedNames = new HashSet<string>();
        
        for (int i = 0; i < zombies.Count; i++)
        {
            var zombie = zombies[i];
            // Null slots are reported with their index and skipped for the other checks.
            if (zombie == null)
            {
                errors.Add($"索引 {i}: 空引用 (可能资源被删除但未从数据库移除)");
                continue;
            }
            
            // 检查ID重复
            if (usedIds.Contains(zombie.ID))
            {
                errors.Add($"僵尸ID {zombie.ID} 重复使用 (Name: {zombie.GetDisplayName()})");
            }
            else if (zombie.ID > 0)
            {
                // IDs of 0 or less are never recorded, so repeats of them are not flagged as
                // duplicates here; ValidateData reports each one instead.
                usedIds.Add(zombie.ID);
            }
            
            // 检查名称重复
            if (!string.IsNullOrEmpty(zombie.Name))
            {
                // Lower-casing makes the duplicate-name check case-insensitive.
                string nameLower = zombie.Name.ToLower();
                if (usedNames.Contains(nameLower))
                {
                    errors.Add($"僵尸名称 {zombie.Name} 重复使用");
                }
                else
                {
                    usedNames.Add(nameLower);
                }
            }
            
            // 验证单个僵尸数据
            var zombieErrors = zombie.ValidateData();
            // Each entry's own messages are prefixed with its display name.
            foreach (var error in zombieErrors)
            {
                errors.Add($"僵尸 {zombie.GetDisplayName()}: {error}");
            }
        }
        
        return errors;
    }
    
    // 按ID排序数据库
    public void SortZombies()
    {
        // Null slots count as int.MaxValue so they sink to the end; List.Sort is not stable, so
        // entries sharing an ID may swap places.
        zombies.Sort((a, b) => {
            int idA = a == null ? int.MaxValue : a.ID;
            int idB = b == null ? int.MaxValue : b.ID;
            return idA.CompareTo(idB);
        });
    }
}
