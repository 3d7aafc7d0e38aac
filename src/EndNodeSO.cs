/*
 * End node asset marking where an event finishes, with a configurable closing message.
 */
using UnityEngine;
[CreateAssetMenu(fileName = "EndNode", menuName = "事件/Nodes/End Node")]
/// <summary>
/// 结束节点 - 事件结束标志
/// </summary>
public class EndNodeSO : NodeSO
{
    [TextArea(2, 4)]
    [SerializeField] public string endMessage = "事件结束";

    public override NodeType GetNodeType() => NodeType.End;
}
