/*
 * Condition asset that checks a list of item-count requirements, each against its own storage, and
 * passes when all of them or any of them are met.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "MultipleItemCondition", menuName = "事件/Conditions/Multiple Item Condition")]
public class MultipleItemConditionSO : ConditionSO
{
    public enum LogicType
    {
        Any,    // 满足任意条件
        All     // 满足所有条件
    }
    
    /// <summary>
    /// One requirement means at least minCount of itemID in storageType, so a minCount of 0 or less
    /// is always met.
    /// </summary>
    [System.Serializable]
    public class ItemRequirement
    {
        public string itemID;
        public int minCount = 1;
        public ItemStorageType storageType;
    }
    
    /// <summary>
    /// Defaults to All, so every listed requirement must hold unless the setting is changed.
    /// </summary>
    [Header("条件设置")]
    [SerializeField] private LogicType logicType = LogicType.All;
    [SerializeField] private ItemRequirement[] itemRequirements;
    
    public override bool CheckCondition()
    {
        if (ItemManager.Instance == null)
        {
            Debug.LogWarning("[MultipleItemCondition] ItemManager 未初始化");
            return false;
        }
        
        // An empty requirement list passes, while a missing ItemManager fails.
        if (itemRequirements == null || itemRequirements.Length == 0)
        {
            Debug.LogWarning("[MultipleItemCondition] 未设置道具需求列表");
            return true;
        }
        
        bool result;
        
        if (logicType == LogicType.All)
        {
            // 需要满足所有条件
            result = true;
            foreach (var requirement in itemRequirements)
            {
                // Entries with an empty ID are ignored. Example in All mode: with needs of 2 A and
                // 1 B, holding 1 A fails at the first entry without checking B.
                if (string.IsNullOrEmpty(requirement.itemID)) continue;
                
                int currentCount = ItemManager.Instance.GetItemCount(requirement.itemID, requirement.storageType);
                
                if (currentCount < requirement.minCount)
                {
                    result = false;
                    break;
                }
            }
        }
        else
        {
            // 只需要满足任意一个条件
            result = false;
            foreach (var requirement in itemRequirements)
            {
                // Any mode passes at the first entry whose count reaches minCount. If every entry
                // is skipped for an empty ID, it fails.
                if (string.IsNullOrEmpty(requirement.itemID)) continue;
                
                int currentCount = ItemManager.Instance.GetItemCount(requirement.itemID, requirement.storageType);
                
                if (currentCount >= requirement.minCount)
                {
                    result = true;
                    break;
                }
            }
        }
        
        Debug.Log($"[MultipleItemCondition] 检查多个道具 ({logicType}), 结果: {result}");
        
        return result;
    }
}
