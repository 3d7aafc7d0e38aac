/*
 * Abstract base for event node assets; each subclass reports its NodeType, and each new instance
 * gets a fresh GUID string as its default nodeId, which a saved value replaces when the asset
 * loads.
 */
using UnityEngine;

/// <summary>
/// 节点类型枚举
/// </summary>
public enum NodeType
{
    Start,
    Dialogue,
    ChoiceDialogue,
    ChoiceEffect,
    Effect,
    End
}

/// <summary>
/// 节点数据:事件流程管理(建立树状图)
/// </summary>
[System.Serializable]
public abstract class NodeSO : ScriptableObject
{
    // 定义每个节点的类型
    public abstract NodeType GetNodeType();

    // 节点位置（用于可视化编辑器）
    [SerializeField] public Vector2 position;

    // 节点名称
    [SerializeField] public string nodeName;

    // 节点ID（用于连接）
    [SerializeField] public string nodeId = System.Guid.NewGuid().ToString();
}
