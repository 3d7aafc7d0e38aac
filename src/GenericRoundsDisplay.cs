/*
 * Writes a remaining count into a TMP text through a format string; subclasses connect
 * OnRoundsRemainingChanged to whatever reports the count.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// 通用回合显示控制器
/// 只负责文本显示，由子类订阅具体的事件
/// </summary>
public class GenericRoundsDisplay : MonoBehaviour
{
    [SerializeField] protected TMP_Text txt;           // 回合显示
    
    [SerializeField] protected string textFormat = "你还可以选择{0}次";       // 格式化文本
    
    protected virtual void OnEnable()
    {
    }
    
    protected virtual void OnDisable()
    {
    }
    
    /// <summary>
    /// 事件回调：剩余回合数变化时更新显示
    /// </summary>
    protected void OnRoundsRemainingChanged(int newRemaining)
    {
        UpdateText(newRemaining);
    }
    
    /// <summary>
    /// 标准文本更新方法
    /// </summary>
    protected virtual void UpdateText(int remaining)
    {
        if (txt == null)
        {
            Debug.LogWarning($"[{GetType().Name}] Text组件为空");
            return;
        }

        // {0} receives the count, so a remaining count of 3 fills the default format's
        // placeholder; a format with unmatched braces makes string.Format throw.
        txt.text = string.Format(textFormat, remaining);
    }
}
