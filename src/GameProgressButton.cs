/*
 * Shows or hides a button tied to a running game session by calling
 * GameProgressManager.IsGameRunning on enable, after each scene or prefab load, and through
 * ForceUpdateVisibility. SetVisibility fades the CanvasGroup and stops it catching raycasts, or
 * deactivates the object when no CanvasGroup exists, and separately toggles Button.interactable;
 * the two serialized flags choose which of these happen.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 游戏进度相关按钮控制脚本
/// 专门用于管理非游玩界面的游戏进度按钮（如继续游戏、放弃游戏等）
/// 在非游玩界面隐藏这些按钮以防止不当操作
/// </summary>
[RequireComponent(typeof(Button))]
[RequireComponent(typeof(CanvasGroup))]
public class GameProgressButton : MonoBehaviour
{
    [Header("组件引用")]
    private Button button;
    private CanvasGroup canvasGroup;
    
    [Header("设置")]
    [SerializeField] private bool hideWhenNotInGame = true; // 非游玩界面是否隐藏按钮
    [SerializeField] private bool disableInteraction = true; // 非游玩界面是否禁用交互
    
    private void Awake()
    {
        button = GetComponent<Button>();
        canvasGroup = GetComponent<CanvasGroup>();
        
        // RequireComponent normally guarantees a CanvasGroup; this adds one only if it is still
        // missing and hiding is enabled.
        if (canvasGroup == null && hideWhenNotInGame)
        {
            // 如果没有CanvasGroup组件，添加一个用于控制透明度和交互
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }
        
        // 初始时隐藏按钮（因为在选择界面，还没有游戏进度）
        SetVisibility(false);
    }
    
    /// <summary>
    /// Subscribing here and then checking at once catches any session change that happened while
    /// the object was disabled.
    /// </summary>
    private void OnEnable()
    {
        // 监听场景加载事件
        EventHandler.AfterSceneLoadEvent += OnAfterSceneLoad;
        EventHandler.AfterPrefabLoadEvent += OnAfterPrefabLoad;
        
        // 检查当前状态并更新显示
        CheckAndUpdateVisibility();
    }
    
    /// <summary>
    /// Each subscription from OnEnable is removed here, so events never call into a disabled or
    /// destroyed button.
    /// </summary>
    private void OnDisable()
    {
        // 移除事件监听
        EventHandler.AfterSceneLoadEvent -= OnAfterSceneLoad;
        EventHandler.AfterPrefabLoadEvent -= OnAfterPrefabLoad;
    }
    
    /// <summary>
    /// 场景加载完成后的回调
    /// </summary>
    /// <param name="sceneName">加载的场景名称</param>
    private void OnAfterSceneLoad(string sceneName)
    {
        CheckAndUpdateVisibility();
    }
    
    /// <summary>
    /// Prefab加载完成后的回调
    /// </summary>
    /// <param name="prefabType">加载的预制体类型</param>
    private void OnAfterPrefabLoad(PrefabSceneType prefabType)
    {
        CheckAndUpdateVisibility();
    }
    
    /// <summary>
    /// 检查并更新按钮可见性
    /// </summary>
    private void CheckAndUpdateVisibility()
    {
        // Without a progress manager, the button is treated as out of game and hidden.
        if (Singleton<GameProgressManager>.Instance == null)
        {
            SetVisibility(false);
            return;
        }
        
        // 检查游戏是否正在进行
        bool isGameRunning = Singleton<GameProgressManager>.Instance.IsGameRunning();
        
        // 更新可见性
        SetVisibility(isGameRunning);
    }
    
    /// <summary>
    /// 设置按钮可见性
    /// </summary>
    /// <param name="visible">是否可见</param>
    private void SetVisibility(bool visible)
    {
        if (hideWhenNotInGame)
        {
            if (canvasGroup != null)
            {
                // Hiding by alpha keeps the object active, so its event subscriptions stay in
                // place and it can reappear when the next event arrives.
                canvasGroup.alpha = visible ? 1 : 0;
                canvasGroup.blocksRaycasts = visible;
            }
            else
            {
                gameObject.SetActive(visible);
            }
        }
        
        // Works apart from hiding: with both flags false, SetVisibility changes nothing.
        if (disableInteraction && button != null)
        {
            button.interactable = visible;
        }
    }
    
    /// <summary>
    /// 强制刷新按钮可见性（供外部调用）
    /// </summary>
    public void ForceUpdateVisibility()
    {
        CheckAndUpdateVisibility();
    }
}
