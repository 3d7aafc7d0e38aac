/*
 * An enhancement that lets the battle continue the first time a defeat is attempted. While active
 * it handles BattleEventHandler.OnBattleDefeatAttempt. The first call sets hasTriggered, asks the
 * EnhancementManager singleton to remove this enhancement, and returns true. Any later call on the
 * same instance returns false.
 */
using UnityEngine;

/// <summary>
/// 阻止战斗失败增强效果
/// 当战斗失败时，只拦截一次，之后再失败则直接使用原始失败逻辑
/// </summary>
[CreateAssetMenu(fileName = "PreventDefeatEnhancement", menuName = "Enhancements/Prevent Defeat")]
public class PreventDefeatEnhancementSO : EnhancementSO
{
    public override Enhancement CreateInstance() => new PreventDefeatEnhancement(this);
}

/// <summary>
/// 阻止战斗失败增强效果的运行时实现
/// </summary>
public class PreventDefeatEnhancement : Enhancement
{
    private string triggerMessage;
    /// <summary>
    /// The flag lives on the runtime instance, so a new instance from CreateInstance starts
    /// untriggered even if an earlier instance has already fired.
    /// </summary>
    private bool hasTriggered = false; // 标记是否已经触发过一次

    public PreventDefeatEnhancement(PreventDefeatEnhancementSO template) 
        : base(template)
    {
    }

    public override void Activate()
    {
        Debug.Log($"[PreventDefeatEnhancement] 激活阻止失败增强效果：{enhancementName}");
        
        // 订阅战斗失败尝试事件
        BattleEventHandler.OnBattleDefeatAttempt += OnBattleDefeatAttempt;
    }

    public override void Deactivate()
    {
        Debug.Log($"[PreventDefeatEnhancement] 停用阻止失败增强效果：{enhancementName}");
        
        // 取消订阅事件
        BattleEventHandler.OnBattleDefeatAttempt -= OnBattleDefeatAttempt;
    }

    /// <summary>
    /// 当战斗失败时触发
    /// </summary>
    /// <returns>如果成功阻止失败返回true</returns>
    private bool OnBattleDefeatAttempt()
    {
        // 检查是否已经触发过一次
        if (hasTriggered)
        {
            Debug.Log($"[PreventDefeatEnhancement] 已触发过，不再拦截失败");
            return false;
        }

        // 标记为已触发
        hasTriggered = true;
        
        Debug.Log($"[PreventDefeatEnhancement] 拦截战斗失败：{triggerMessage}");



        // 遗器发挥完毕，清除遗器
        if (Singleton<EnhancementManager>.Instance != null)
        {
            Singleton<EnhancementManager>.Instance.RemoveEnhancement(this);
        }

        // 返回true表示已阻止失败，需要继续战斗
        return true;
    }
}
