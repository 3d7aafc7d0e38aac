/*
 * Dialogue node asset holding a speaker name, the text content and the nodeId of the node shown
 * after it.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "DialogueNode", menuName = "事件/Nodes/Dialogue Node")]

/// <summary>
/// 对话节点 - 显示对话文本
/// </summary>
public class DialogueNodeSO : NodeSO
{
    [SerializeField] public string speaker = "模拟宇宙";

    [SerializeField] [TextArea(3, 6)] public string dialogueContent;

    [SerializeField] public string nextNodeId;
    public override NodeType GetNodeType() => NodeType.Dialogue;
}
