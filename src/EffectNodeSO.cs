/*
 * Effect node asset: lists effect components that ExecuteEffects applies together, then names the
 * next node by nodeId.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 效果节点 - 执行一个或多个效果
/// </summary>
[CreateAssetMenu(fileName = "EffectNode", menuName = "事件/Nodes/Effect Node")]
public class EffectNodeSO : NodeSO
{
    public override NodeType GetNodeType() => NodeType.Effect;

    [SerializeField] public List<EffectComponentSO> effects = new List<EffectComponentSO>();
    [SerializeField] public string nextNodeId;

    /// <summary>
    /// 执行所有效果
    /// </summary>
    public void ExecuteEffects()
    {
        // Effects run in list order, and null slots are skipped.
        foreach (var effect in effects)
        {
            if (effect != null)
            {
                effect.ApplyEffect();
            }
        }
    }
}
