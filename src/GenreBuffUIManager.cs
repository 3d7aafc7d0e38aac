/*
 * Drives a tabbed panel in which each serialized entry pairs a tab type with a toggle button and a
 * content panel, and keeps one tab selected at a time. On Start it builds two lookup maps from the
 * entries, hooks every toggle's click event back to itself and selects the first entry. A click
 * arrives as the toggle's array index and is mapped to a tab type. SelectTab then clears the old
 * toggle, marks the new one, shows only its panel and refreshes the matching sub-manager. The
 * sub-managers are initialized separately, when OnSceneReady is called.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 类型增益UI管理器
/// 负责管理类型增益界面的标签页切换、子界面管理
/// </summary>
public class GenreBuffUIManager : MonoBehaviour, ISceneLifecycle
{
    /// <summary>
    /// Array order sets the index each toggle reports on click and the tab chosen on Start. Entries
    /// with type None, or a type already seen, stay in the array but are left out of both maps.
    /// </summary>
    [Header("标签页配置")]
    [SerializeField] private TabConfig[] tabConfigs;

    /// <summary>
    /// Handed to every toggle in InitializeToggles. Changing these after Start does not affect
    /// toggles that were already initialized.
    /// </summary>
    [SerializeField] private float transitionDuration = 0.2f;
    [SerializeField] private DG.Tweening.Ease transitionEase = DG.Tweening.Ease.OutQuad;

    [Header("子界面管理器")]
    [SerializeField] private GenreBuffNaviUIManager naviUIManager;
    /// <summary>
    /// Any of these may be left empty; every call on them is null-checked and skipped.
    /// </summary>
    [SerializeField] private GenreBuffBlessingUIManager blessingUIManager;
    [SerializeField] private GenreBuffCurioUIManager curioUIManager;
    
    /// <summary>
    /// None means nothing is selected yet. It is also what GetCurrentSelectedTab returns before the
    /// first successful SelectTab.
    /// </summary>
    private GenreBuffTabType currentSelectedTab = GenreBuffTabType.None;
    /// <summary>
    /// Holds only valid, first-seen tab types, so SelectTab, SwitchContentPanel and SetTabUnlocked
    /// never see skipped entries.
    /// </summary>
    private Dictionary<GenreBuffTabType, TabConfig> tabConfigMap = new Dictionary<GenreBuffTabType, TabConfig>();
    /// <summary>
    /// Keyed by array index, not by position among valid entries, so it has gaps where entries were
    /// skipped. Example: [Navigation, None, Blessing] gives {0: Navigation, 2: Blessing}.
    /// </summary>
    private Dictionary<int, GenreBuffTabType> indexToTypeMap = new Dictionary<int, GenreBuffTabType>();

    /// <summary>
    /// Unity生命周期 - 对象激活
    /// </summary>
    void Start()
    {
        // The maps must exist before SelectTab, which rejects any type missing from tabConfigMap.
        // InitializeToggles must also run before it, because it hides every panel so that the
        // selection then shows exactly one.
        BuildTabConfigMap();
        InitializeToggles();
        // 这里可以选择一个默认标签页
        if (tabConfigs != null && tabConfigs.Length > 0)
        {
            // If the first entry's type is None, SelectTab only logs a warning and the view starts
            // with no tab selected.
            SelectTab(tabConfigs[0].tabType);
        }

    }

    /// <summary>
    /// 场景加载完成回调 - 对象可以初始化自身，但不应访问其他对象
    /// 在场景对象完全初始化前，不应访问其他对象
    /// </summary>
    public void OnSceneLoaded()
    {
    }

    /// <summary>
    /// 场景准备就绪回调 - 所有场景对象初始化后调用，可安全访问其他对象
    /// </summary>
    public void OnSceneReady()
    {
        // Sub-managers are initialized only here; SelectTab refreshes them but never initializes
        // them.
        InitializeAllSubManagers();
    }

    /// <summary>
    /// 场景即将卸载时的清理 - 对象可以安全访问其他对象，清理引用等操作
    /// </summary>
    public void OnSceneUnloading()
    {
    }

    /// <summary>
    /// 游戏恢复时的回调 - 对象可以安全访问其他对象并恢复正常活动
    /// </summary>
    public void OnSceneResumed()
    {
    }

    /// <summary>
    /// 游戏暂停时的回调 - 实现以暂停活动，但需要安全访问其他对象
    /// </summary>
    public void OnScenePaused()
    {
        
    }

    /// <summary>
    /// Unity生命周期 - 对象销毁
    /// </summary>
    void OnDestroy()
    {
        // 清理标签页Toggle的事件监听
        if (tabConfigs != null)
        {
            foreach (var config in tabConfigs)
            {
                if (config.toggle != null)
                {
                    // Toggle会自己清理事件监听
                }
            }
        }
    }
    
    /// <summary>
    /// 构建标签页配置映射
    /// </summary>
    private void BuildTabConfigMap()
    {
        // Clearing first makes a repeat call rebuild from scratch instead of treating old entries
        // as duplicates.
        tabConfigMap.Clear();
        indexToTypeMap.Clear();
        
        if (tabConfigs == null)
        {
            Debug.LogError("[GenreBuffUIManager] tabConfigs 未配置");
            return;
        }
        
        for (int i = 0; i < tabConfigs.Length; i++)
        {
            var config = tabConfigs[i];
            
            // 检查类型是否有效
            if (config.tabType == GenreBuffTabType.None)
            {
                Debug.LogWarning($"[GenreBuffUIManager] 检测到未设置类型的标签页配置");
                // A skipped entry gets no index mapping, so a later click on its toggle is
                // rejected in OnToggleClickedByIndex.
                continue;
            }
            
            // 检查是否已存在相同类型
            if (tabConfigMap.ContainsKey(config.tabType))
            {
                // The first occurrence of a type wins. The later entry's panel is hidden at start
                // and never shown again, because SwitchContentPanel walks only the map.
                Debug.LogWarning($"[GenreBuffUIManager] 重复的标签页类型: {config.tabType}");
                continue;
            }
            
            tabConfigMap[config.tabType] = config;
            // The array index i is stored, not the map count, so that it matches the index given
            // to the toggle in InitializeToggles.
            indexToTypeMap[i] = config.tabType;
        }
        
        Debug.Log($"[GenreBuffUIManager] 构建了 {tabConfigMap.Count} 个标签页映射");
    }
    
    /// <summary>
    /// 初始化Toggle组件
    /// </summary>
    private void InitializeToggles()
    {
        // Unlike BuildTabConfigMap, this check also treats an empty array as unconfigured.
        if (tabConfigs == null || tabConfigs.Length == 0)
        {
            Debug.LogError("[GenreBuffUIManager] tabConfigs 未配置");
            return;
        }
        
        for (int i = 0; i < tabConfigs.Length; i++)
        {
            var config = tabConfigs[i];
            
            // 初始化Toggle
            if (config.toggle != null)
            {
                // Each toggle gets its array position as its index, including entries that
                // BuildTabConfigMap skipped. The last argument starts every tab unlocked, so any
                // locking has to be done afterwards through SetTabUnlocked.
                config.toggle.Initialize(i, transitionDuration, transitionEase, true); // 全部解锁
                
                // 绑定点击事件 
                config.toggle.OnToggleClicked += OnToggleClickedByIndex;
            }
            
            // 设置所有内容为非激活状态
            if (config.contentPanel != null)
            {
                config.contentPanel.SetActive(false);
            }
        }
        
        Debug.Log($"[GenreBuffUIManager] 初始化了 {tabConfigs.Length} 个标签页");
    }
    
    /// <summary>
    /// 初始化所有子界面管理器
    /// </summary>
    private void InitializeAllSubManagers()
    {
        if (naviUIManager != null)
        {
            naviUIManager.Initialize();
        }
        
        if (blessingUIManager != null)
        {
            blessingUIManager.Initialize();
        }
        
        if (curioUIManager != null)
        {
            curioUIManager.Initialize();
        }
        
        Debug.Log($"[GenreBuffUIManager] 所有子界面管理器初始化完成");
    }
    
    /// <summary>
    /// 处理标签页切换事件（通过索引）
    /// </summary>
    /// <param name="index">Toggle索引</param>
    private void OnToggleClickedByIndex(int index)
    {
        // Indices of skipped entries, or any index never assigned, end here with only a warning.
        if (!indexToTypeMap.ContainsKey(index))
        {
            Debug.LogWarning($"[GenreBuffUIManager] 无效的Toggle索引: {index}");
            return;
        }
        
        var tabType = indexToTypeMap[index];
        SelectTab(tabType);
    }
    
    /// <summary>
    /// 选择指定类型的标签页
    /// </summary>
    /// <param name="tabType">标签页类型</param>
    public void SelectTab(GenreBuffTabType tabType)
    {
        if (tabType == GenreBuffTabType.None)
        {
            Debug.LogWarning($"[GenreBuffUIManager] 无效的标签页类型: None");
            return;
        }
        
        if (!tabConfigMap.ContainsKey(tabType))
        {
            Debug.LogWarning($"[GenreBuffUIManager] 未找到标签页类型: {tabType}");
            return;
        }
        
        // 如果已经是当前选中的标签页，不需要重复操作
        if (tabType == currentSelectedTab)
        {
            // Returning here also skips the sub-manager refresh, so clicking the active tab does
            // not reload its data.
            Debug.Log($"[GenreBuffUIManager] 标签页 {tabType} 已经被选中");
            return;
        }
        
        // 取消之前选中的标签页
        if (currentSelectedTab != GenreBuffTabType.None && tabConfigMap.ContainsKey(currentSelectedTab))
        {
            // The previous toggle is cleared before the new one is set, so at most one toggle
            // shows the selected look.
            var previousConfig = tabConfigMap[currentSelectedTab];
            if (previousConfig.toggle != null)
            {
                previousConfig.toggle.SetSelected(false);
            }
        }
        
        // 设置新的当前选中标签页
        currentSelectedTab = tabType;
        var currentConfig = tabConfigMap[currentSelectedTab];
        
        // 设置Toggle为选中状态
        if (currentConfig.toggle != null)
        {
            currentConfig.toggle.SetSelected(true);
        }
        
        // 切换内容面板
        SwitchContentPanel(tabType);
        
        // 刷新指定类型子界面的数据
        RefreshCurrentSubManager(tabType);
        
        Debug.Log($"[GenreBuffUIManager] 切换到标签页 {tabType}");
    }
    
    /// <summary>
    /// 切换内容面板
    /// </summary>
    private void SwitchContentPanel(GenreBuffTabType tabType)
    {
        if (tabConfigMap == null) return;
        
        // 隐藏所有标签页的内容
        foreach (var config in tabConfigMap)
        {
            // Hiding every mapped panel, not just the previous one, leaves exactly one panel
            // visible whatever state the panels were in before.
            if (config.Value.contentPanel != null)
            {
                config.Value.contentPanel.SetActive(false);
            }
        }
        
        // 显示当前选中标签页的内容
        if (tabConfigMap.ContainsKey(tabType))
        {
            var currentConfig = tabConfigMap[tabType];
            if (currentConfig.contentPanel != null)
            {
                currentConfig.contentPanel.SetActive(true);
            }
        }
    }
    
    /// <summary>
    /// 刷新指定类型的子界面数据
    /// </summary>
    private void RefreshCurrentSubManager(GenreBuffTabType tabType)
    {
        // Only Navigation, Blessing and Curio have a sub-manager. Any other valid type still gets
        // its panel shown, but then falls to the default branch with a warning.
        switch (tabType)
        {
            case GenreBuffTabType.Navigation:
                if (naviUIManager != null)
                {
                    naviUIManager.Refresh();
                }
                break;
            case GenreBuffTabType.Blessing:
                if (blessingUIManager != null)
                {
                    blessingUIManager.Refresh();
                }
                break;
            case GenreBuffTabType.Curio:
                if (curioUIManager != null)
                {
                    curioUIManager.Refresh();
                }
                break;
            default:
                Debug.LogWarning($"[GenreBuffUIManager] 未知的标签页类型: {tabType}");
                break;
        }
    }
    
    /// <summary>
    /// 获取当前选中的标签页类型
    /// </summary>
    /// <returns>当前选中的标签页类型</returns>
    public GenreBuffTabType GetCurrentSelectedTab()
    {
        return currentSelectedTab;
    }
    
    /// <summary>
    /// 设置标签页的解锁状态
    /// </summary>
    /// <param name="tabType">标签页类型</param>
    /// <param name="unlocked">是否解锁</param>
    public void SetTabUnlocked(GenreBuffTabType tabType, bool unlocked)
    {
        // Types that are not in the map are ignored without a log. Only the toggle is told;
        // currentSelectedTab and the visible panel stay as they are.
        if (tabConfigMap.ContainsKey(tabType))
        {
            var config = tabConfigMap[tabType];
            if (config.toggle != null)
            {
                config.toggle.SetUnlocked(unlocked);
            }
        }
    }
}
