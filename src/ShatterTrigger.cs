/*
 * Fires a ScreenShatterEffect: Start fills a missing Inspector reference with a scene search and,
 * if autoTrigger is set, schedules TriggerShatter once after autoTriggerDelay seconds.
 */
using UnityEngine;

/// <summary>
/// 碎裂特效触发器示例
/// 演示如何在不同场景中触发屏幕碎裂特效
/// </summary>
public class ShatterTrigger : MonoBehaviour
{
    [Header("触发设置")]
    [SerializeField] private KeyCode triggerKey = KeyCode.Space;
    [SerializeField] private bool autoTrigger = false;
    [SerializeField] private float autoTriggerDelay = 2f;

    [Header("特效引用")]
    [SerializeField] private ScreenShatterEffect shatterEffect;

    private void Start()
    {
        // 如果没有设置特效引用，尝试自动查找
        if (shatterEffect == null)
        {
            shatterEffect = FindObjectOfType<ScreenShatterEffect>();
        }

        // 自动触发
        if (autoTrigger)
        {
            Invoke(nameof(TriggerShatter), autoTriggerDelay);
        }
    }

    private void TriggerShatter()
    {
        // Does nothing when neither the Inspector nor the scene search supplied an effect.
        if (shatterEffect != null)
        {
            shatterEffect.TriggerShatter();
        }
    }
}
