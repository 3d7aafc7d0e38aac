/*
 * Dialogue choice node asset: holds a serialized list of choices, each pairing the text shown to
 * the player with the nodeId of the node that choice leads to.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "ChoiceDialogueNode", menuName = "事件/Nodes/Choice Dialogue Node")]
/// <summary>
/// 对话选择节点 - 包含多个对话选项供玩家选择
/// </summary>
public class ChoiceDialogueNodeSO : NodeSO
{
    public override NodeType GetNodeType() => NodeType.ChoiceDialogue;

    [SerializeField] public List<DialogueChoice> choices = new List<DialogueChoice>();

    [System.Serializable]
    public class DialogueChoice
    {
        public string choiceText;
        public string targetNodeId;
    }
}
