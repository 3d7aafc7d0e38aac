/*
 * Effect choice node asset: each serialized choice carries its display text, a longer description,
 * the nodeId it leads to and an optional list of conditions that CheckConditions evaluates to
 * decide whether the choice is available.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ChoiceEffectNode", menuName = "事件/Nodes/Choice Effect Node")]
/// <summary>
/// 效果选择节点 - 包含多个效果选项供玩家选择
/// </summary>
public class ChoiceEffectNodeSO : NodeSO
{
    public override NodeType GetNodeType() => NodeType.ChoiceEffect;

    [SerializeField] public List<EffectChoice> choices = new List<EffectChoice>();

    [System.Serializable]
    public class EffectChoice
    {
        [Header("基础信息")]
        public string choiceText;

        [TextArea(2, 4)] public string effectDescription;

        public string targetNodeId;

        [Header("条件设置")]
        [Tooltip("为空则无条件限制，可选择任意数量的条件")]
        public List<ConditionSO> conditions = new List<ConditionSO>();

        /// <summary>
        /// 检查所有条件是否满足
        /// </summary>
        public bool CheckConditions()
        {
            // A missing or empty condition list means the choice is always available.
            if (conditions == null || conditions.Count == 0)
                return true;

            // Every non-null condition must pass; null entries are skipped, and the first failing
            // condition returns false without checking the rest.
            foreach (var condition in conditions)
            {
                if (condition != null && !condition.CheckCondition())
                    return false;
            }

            return true;
        }
    }
}
