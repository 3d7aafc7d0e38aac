/*
 * Start node asset marking an event's entry, naming the first node by nodeId.
 */
using UnityEngine;

/// <summary>
/// 开始节点 - 标志事件的起点
/// </summary>
[CreateAssetMenu(fileName = "StartNode", menuName = "事件/Nodes/Start Node")]
public class StartNodeSO : NodeSO
{
    [SerializeField] public string nextNodeId;
    public override NodeType GetNodeType() => NodeType.Start;
}
