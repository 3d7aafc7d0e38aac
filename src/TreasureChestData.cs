/*
 * Read-only configuration asset for one chest kind: its name, type, the prefab the manager
 * instantiates, and the dissolve edge colour and duration that TreasureChest reads.
 */
using UnityEngine;

/// <summary>
/// 宝箱数据配置
/// </summary>
[CreateAssetMenu(fileName = "TreasureChest_", menuName = "宝箱/Treasure Chest Data")]
public class TreasureChestData : ScriptableObject
{
    [Header("基础信息")]
    [SerializeField] private string chestName;
    [SerializeField] private TreasureChestType chestType;
    [SerializeField] private GameObject prefab;
    
    [Header("视觉效果")]
    [SerializeField] private Color dissolveEdgeColor = new Color(1f, 0.84f, 0f); // 金色描边
    /// <summary>
    /// In seconds; TreasureChest falls back to the same 1.5 when it has no data.
    /// </summary>
    [SerializeField] private float dissolveDuration = 1.5f;
    
    /// <summary>
    /// 宝箱名称
    /// </summary>
    public string ChestName => chestName;
    
    /// <summary>
    /// 宝箱类型
    /// </summary>
    public TreasureChestType ChestType => chestType;
    
    /// <summary>
    /// 预制体
    /// </summary>
    public GameObject Prefab => prefab;
    
    /// <summary>
    /// 溶解描边颜色
    /// </summary>
    public Color DissolveEdgeColor => dissolveEdgeColor;
    
    /// <summary>
    /// 溶解持续时间
    /// </summary>
    public float DissolveDuration => dissolveDuration;
}
