/*
 * Enables omni-move for the current map action by answering
 * SceneNaviEventHandler.OnCheckOmniMoveIntercept with true while active.
 */
using UnityEngine;

/// <summary>
/// 机械鸟效果实现
/// 只在本次地图行动中开启全选模式
/// </summary>
[CreateAssetMenu(fileName = "MechanicalBirdSO", menuName = "增强效果/奇物/机械鸟")]
public class MechanicalBirdSO : EnhancementSO
{
    public override Enhancement CreateInstance()
    {
        return new MechanicalBird(this);
    }
}

public class MechanicalBird : CurioEnhancement
{
    public MechanicalBird(EnhancementSO template) : base(template)
    {
    }

    public override void Activate()
    {
        // 使用拦截接口：只需返回 true 即可开启全选
        SceneNaviEventHandler.OnCheckOmniMoveIntercept += HandleOmniMoveCheck;
    }

    public override void Deactivate()
    {
        SceneNaviEventHandler.OnCheckOmniMoveIntercept -= HandleOmniMoveCheck;
    }

    /// <summary>
    /// 拦截逻辑
    /// </summary>
    private bool HandleOmniMoveCheck()
    {
        Debug.Log("[机械鸟] 触发拦截：本次地图开启全选模式");

        // Consume runs before true is returned. As a result, every intercept check that reaches
        // this handler both consumes the curio and grants omni-move.
        Consume();

        return true;
    }
}
