/*
 * Asset holding one event's nodes, start-node reference, reward flag and optional trigger
 * condition. EventManager starts from startNode and resolves each next id with GetNodeById.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 事件数据结构 - 包含事件相关信息和所有节点
/// </summary>
[CreateAssetMenu(fileName = "New Event", menuName = "事件/Event")]
public class EventSO : ScriptableObject
{
    [Header("事件基础信息")]
    public string eventName;
    public Texture2D eventIcon;
    public ConditionSO triggerCondition;
    
    [Header("事件类型")]
    [Tooltip("是否为奖励性事件（奖励区域专用）")]
    public bool isRewardEvent; // 是否为奖励性事件（奖励区域专用）
    
    [Header("节点数据")]
    [SerializeField] public List<NodeSO> nodes = new List<NodeSO>(); // 存储事件中所有节点
    [SerializeField] public StartNodeSO startNode;  // 起始节点引用
    
    // 添加节点到事件
    public void AddNode(NodeSO node) {
        // Adding a node already in the list does nothing; adding a StartNodeSO makes it the start
        // node, replacing any earlier one.
        if (!nodes.Contains(node)) {
            nodes.Add(node);
            if (node is StartNodeSO startNode) {
                this.startNode = startNode;
            }
        }
    }

    // 从事件中移除节点
    public void RemoveNode(NodeSO node) {
        // Removing a node not in the list does nothing; removing the start node clears the
        // reference.
        nodes.Remove(node);
        if (node == startNode) {
            startNode = null;
        }
    }

    // 根据ID获取节点
    public NodeSO GetNodeById(string nodeId) {
        // Linear search returning the first node with a matching id, or null when none matches.
        return nodes.Find(n => n.nodeId == nodeId);
    }

    // 获取事件中所有节点
    public List<NodeSO> GetAllNodes() {
        // Returns a new list, so callers can change it without affecting nodes; the node objects
        // themselves are shared.
        return new List<NodeSO>(nodes);
    }
    
    //检查词条事件是否可以触发
    public bool CanTriggerEvent() {
        // An event with no condition can always trigger.
        if (triggerCondition == null) {
            return true; // 如果没有条件，则默认可以触发
        }
        
        return triggerCondition.CheckCondition(); // 检查词条条件
    }
}
