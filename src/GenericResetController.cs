/*
 * Base for a reset button with a caption. Start runs InitializeUIEvents for subclass setup, then
 * binds the click to OnResetClicked, which is empty here. OnResetUIChanged lets a subclass set the
 * button's interactable state and its caption in one call, skipping whichever reference is
 * unassigned.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// 通用卡牌选择重置控制器
/// 通过Inspector按钮事件触发
/// </summary>
public class GenericResetController : MonoBehaviour
{
    public Button resetButton;
    public TMP_Text resetButtonText;

    protected ISelectionUIEvents uiEvents;
    
    protected virtual void Start()
    {
        // 获取UI事件接口
        InitializeUIEvents();
        
        // 注册点击事件
        if (resetButton != null)
        {
            resetButton.onClick.AddListener(OnResetClicked);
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
    /// 子类必须重写此方法来实现重置逻辑
    /// </summary>
    protected virtual void OnResetClicked()
    {
    }
    
    /// <summary>
    /// 事件触发：UI变化时
    /// </summary>
    protected void OnResetUIChanged(bool interactable, string text)
    {
        // 通过事件回调控制按钮UI
        if (resetButton != null)
        {
            resetButton.interactable = interactable;
        }
        
        if (resetButtonText != null)
        {
            resetButtonText.text = text;
        }
    }
}
