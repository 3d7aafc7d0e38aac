/*
 * Base for a confirm button. Start first lets a subclass set up uiEvents through
 * InitializeUIEvents, then binds the click to OnConfirmClicked, which is empty here. Subclasses
 * can pass OnConfirmUIChanged as a callback to turn the button's interactable state on or off.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 通用卡牌选择确认控制器
/// 通过Inspector按钮事件触发
/// </summary>
public class GenericConfirmController : MonoBehaviour
{
    public Button confirmButton;

    protected ISelectionUIEvents uiEvents;
    
    protected virtual void Start()
    {
        // 获取UI事件接口
        InitializeUIEvents();
        
        // 注册点击事件
        if (confirmButton != null)
        {
            confirmButton.onClick.AddListener(OnConfirmClicked);
        }
    }
    
    protected virtual void OnDestroy()
    {
    }
    
    /// <summary>
    /// 初始化UI事件，由子类重写
    /// </summary>
    protected virtual void InitializeUIEvents()
    {
    }
    
    /// <summary>
    /// 子类必须重写此方法来实现确认逻辑
    /// </summary>
    protected virtual void OnConfirmClicked()
    {
    }
    
    /// <summary>
    /// 事件触发：UI按钮变化时
    /// </summary>
    protected void OnConfirmUIChanged(bool interactable)
    {
        // An unassigned button is skipped, so the callback can fire without a button.
        if (confirmButton != null)
        {
            confirmButton.interactable = interactable;
        }
    }
}
