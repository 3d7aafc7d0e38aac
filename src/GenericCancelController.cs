/*
 * Hooks an optional cancel button's click to OnCancelClicked in Start; the base handler is empty,
 * so any cancel behavior comes from a subclass.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 通用卡牌选择取消控制器
/// 通过Inspector按钮事件触发
/// </summary>
public class GenericCancelController : MonoBehaviour
{
    public Button cancelButton;
    
    protected virtual void Start()
    {
        // 注册点击事件
        if (cancelButton != null)
        {
            cancelButton.onClick.AddListener(OnCancelClicked);
        }
    }
    
    /// <summary>
    /// 子类必须重写此方法来实现取消逻辑
    /// </summary>
    protected virtual void OnCancelClicked()
    {
    }
}
