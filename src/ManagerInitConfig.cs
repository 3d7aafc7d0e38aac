/*
 * Stores, as a ScriptableObject asset, an ordered list of groups of manager type entries together
 * with load timing and logging settings. Each ManagerInfo keeps its type as a serialized
 * assembly-qualified name and resolves it to a System.Type on first access. ValidateConfig walks
 * every group and entry and stops at the first problem, returning its message through an out
 * parameter.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "ManagerInitConfig", menuName = "Game/Manager Init Config")]
public class ManagerInitConfig : ScriptableObject
{
    [Tooltip("初始化组列表，按顺序加载")]
    public List<ManagerGroup> managerGroups = new List<ManagerGroup>();
    
    [Header("加载设置")]
    [Tooltip("每组加载间隔时间（秒）")]
    public float delayBetweenGroups = 0.1f;
    
    [Tooltip("是否显示详细日志")]
    public bool showDebugLogs = true;
    
    /// <summary>
    /// 获取配置中的总管理器数量
    /// </summary>
    public int GetTotalManagerCount()
    {
        // Counts entries in all groups, including groups whose enabled flag is off.
        int count = 0;
        foreach (var group in managerGroups)
        {
            count += group.managers.Count;
        }
        return count;
    }
    
    /// <summary>
    /// 验证配置是否有效
    /// </summary>
    public bool ValidateConfig(out string errorMessage)
    {
        errorMessage = string.Empty;
        
        // Disabled groups are validated like enabled ones.
        if (managerGroups == null || managerGroups.Count == 0)
        {
            errorMessage = "没有配置任何管理器组！";
            return false;
        }
        
        for (int i = 0; i < managerGroups.Count; i++)
        {
            var group = managerGroups[i];
            
            if (group.managers == null || group.managers.Count == 0)
            {
                errorMessage = $"组 [{group.groupName}] 没有配置任何管理器！";
                return false;
            }
            
            foreach (var manager in group.managers)
            {
                // A type name that cannot be resolved also returns null here and fails validation.
                if (manager.managerType == null)
                {
                    errorMessage = $"组 [{group.groupName}] 中存在未配置的管理器类型！";
                    return false;
                }
                
                // IsSubclassOf is false for MonoBehaviour itself, so only derived types pass.
                if (!manager.managerType.IsSubclassOf(typeof(MonoBehaviour)))
                {
                    errorMessage = $"类型 [{manager.managerType.Name}] 不是 MonoBehaviour 的子类！";
                    return false;
                }
            }
        }
        
        return true;
    }
}

[System.Serializable]
public class ManagerGroup
{
    [Tooltip("组名称（用于识别和调试）")]
    public string groupName = "新管理器组";
    
    [Tooltip("该组的管理器列表")]
    public List<ManagerInfo> managers = new List<ManagerInfo>();
    
    [Range(0.1f, 5f)]
    [Tooltip("该组的预估加载时间（秒），用于进度条权重")]
    public float estimatedLoadTime = 0.5f;
    
    [Tooltip("是否启用该组")]
    public bool enabled = true;
    
    [Tooltip("组描述")]
    [TextArea(2, 4)]
    public string description = "";
}

[System.Serializable]
public class ManagerInfo
{
    [Tooltip("管理器类型")]
    public string managerTypeName;
    [System.NonSerialized]
    private System.Type _cachedType;
    public System.Type managerType
    {
        get
        {
            // A failed resolve leaves the cache null, so the lookup runs again on the next access.
            if (_cachedType == null && !string.IsNullOrEmpty(managerTypeName))
            {
                _cachedType = System.Type.GetType(managerTypeName);
            }
            return _cachedType;
        }
        set
        {
            _cachedType = value;
            // Assigning null clears the stored name too.
            managerTypeName = value?.AssemblyQualifiedName;
        }
    }
    
    [Tooltip("是否必须初始化成功")]
    public bool required = true;
    
    [Tooltip("管理器说明")]
    public string description = "";
    
    public ManagerInfo()
    {
        required = true;
    }
    
    public ManagerInfo(System.Type type, bool required = true, string desc = "")
    {
        this.managerType = type;
        this.required = required;
        this.description = desc;
    }
}
