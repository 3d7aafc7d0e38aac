/*
 * ScriptableObject asset describing one plant: its identity, pool name, art, description and a
 * PlantAttributes block. Public properties wrap the private serialized fields with setters.
 * Read-only shortcuts reach into the attributes block and its entityAttributes so callers do not
 * have to navigate it. PlantDatabase uses GetDisplayName and ValidateData for its messages and
 * integrity checks.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Plant_SO", menuName = "植物/Plant SO", order = 1)]
public class PlantSO : ScriptableObject
{
    [Header("基础信息")]
    [SerializeField][Tooltip("植物唯一编号")] private int _id;
    [Tooltip("植物英文名称")]
    [SerializeField] private string _plantName;
    [Tooltip("植物中文名称")]
    [SerializeField] private string _chineseName;
    
    [Header("游戏资源")]
    [Tooltip("对象池名称")]
    [SerializeField] private string _poolName;
    [Tooltip("植物图标")]
    [SerializeField] private Sprite _icon;
    [SerializeField][Tooltip("卡片背景（可为空）")] private Sprite _cardBackground;
    
    [Header("植物属性")]
    [SerializeField]
    private PlantAttributes _plantAttributes = new PlantAttributes();
    
    [Header("额外信息")]
    [SerializeField][TextArea(2, 4)][Tooltip("植物描述")] private string _description;

    public int ID { get => _id; set => _id = value; }
    public string Name { get => _plantName; set => _plantName = value; }
    public string ChineseName { get => _chineseName; set => _chineseName = value; }
    public string PoolName { get => _poolName; set => _poolName = value; }
    public Sprite Icon { get => _icon; set => _icon = value; }
    /// <summary>
    /// May be null, per the field's tooltip.
    /// </summary>
    public Sprite cardBG { get => _cardBackground; set => _cardBackground = value; }
    public PlantAttributes PlantAttributes { get => _plantAttributes; set => _plantAttributes = value; }
    public string descripition { get => _description; set => _description = value; }

    /// <summary>
    /// 获取植物血量
    /// </summary>
    public int BaseHealth => _plantAttributes.entityAttributes.baseHealth;
    
    /// <summary>
    /// 获取植物攻击力
    /// </summary>
    public int BaseAttackPower => _plantAttributes.entityAttributes.baseAttack;
    
    /// <summary>
    /// 获取植物攻击间隔
    /// </summary>
    public float BaseAttackDuration => _plantAttributes.baseAttackDuration;
    
    /// <summary>
    /// 获取植物高度类型
    /// </summary>
    public Height PlantHeight => _plantAttributes.height;
    
    /// <summary>
    /// 获取生成阳光类型
    /// </summary>
    public SunType SunType => _plantAttributes.createSunType;
    
    /// <summary>
    /// 获取是否为经济类植物
    /// </summary>
    public bool IsEconomic => _plantAttributes.isEconomic;
    
    /// <summary>
    /// 获取是否为攻击类植物
    /// </summary>
    public bool IsAttack => _plantAttributes.isAttack;
    
    /// <summary>
    /// 获取是否为灰烬植物
    /// </summary>
    public bool IsAsh => _plantAttributes.isAsh;
    
    /// <summary>
    /// 获取是否为防御类植物
    /// </summary>
    public bool IsDefense => _plantAttributes.isDefense;
    
    /// <summary>
    /// 获取是否防碾压
    /// </summary>
    public bool IsAntiCrush => _plantAttributes.isAntiCrush;
    
    /// <summary>
    /// 获取冷却时间
    /// </summary>
    public float CooldownTime => _plantAttributes.cooldownTime;
    
    /// <summary>
    /// 获取阳光消耗
    /// </summary>
    public float SunCost => _plantAttributes.sunCost;

    /// <summary>
    /// 获取植物完整名称
    /// </summary>
    public string GetDisplayName()
    {
        // With Chinese name X and English name Y this returns "X(Y)"; an empty Chinese name falls
        // through to the English name alone.
        if (!string.IsNullOrEmpty(_chineseName))
            return _chineseName + "(" + _plantName + ")";
        return _plantName;
    }
    
    /// <summary>
    /// 判断植物是否为高低杆类型
    /// </summary>
    public bool IsTallPlant()
    {
        // Only Height.Tall counts; every other height value returns false.
        return _plantAttributes.height == Height.Tall;
    }

    /// <summary>
    /// 验证植物数据完整性
    /// </summary>
    public System.Collections.Generic.List<string> ValidateData()
    {
        // Collects every problem instead of stopping at the first one.
        var errors = new System.Collections.Generic.List<string>();

        // Ids must be positive, which matches GetNextAvailableId's minimum of 1.
        if (_id <= 0)
            errors.Add("植物ID必须大于0");
        
        if (string.IsNullOrEmpty(_plantName))
            errors.Add("缺少英文名称");

        if (string.IsNullOrEmpty(_chineseName))
            errors.Add("缺少中文名称");

        if (string.IsNullOrEmpty(_poolName))
            errors.Add("缺少对象池名称");

        if (_icon == null)
            errors.Add("缺少图标");

        // Health is read through the nested entity attributes; no other stat is validated.
        if (_plantAttributes.entityAttributes.baseHealth <= 0)
            errors.Add("血量必须大于0");

        // An empty list means the asset passed every check.
        return errors;
    }
}
