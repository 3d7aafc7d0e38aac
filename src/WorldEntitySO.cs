/*
 * Asset holding one world entity's names, pool key, icon, type and move speed; the manager and
 * spawner use the pool name as the key to fetch instances from the pool.
 */
using UnityEngine;

/// <summary>
/// 世界实体配置（ScriptableObject）
/// 统一管理所有世界实体：友方怪物、敌对怪物等
/// </summary>
[CreateAssetMenu(fileName = "New World Entity", menuName = "WorldEntity/World Entity")]
public class WorldEntitySO : ScriptableObject
{
    [Header("基础信息")]
    [Tooltip("实体名称（英文）")]
    public string entityName = "Entity";
    
    [Tooltip("实体中文名")]
    public string entityNameCN = "实体";

    [Tooltip("对象池名称")]
    public string poolName = "Entity_Pool";

    [Tooltip("整体Icon")]
    public Sprite entityIcon;
    
    [Header("实体类型")]
    [Tooltip("实体类型：友善或敌对")]
    public WorldEntityType_G entityType;

	[Header("移动属性")]
    [Tooltip("移动速度")]
    [SerializeField] private float moveSpeed = 3f;
    /// <summary>
    /// Read-only to code; the value is set in the inspector.
    /// </summary>
    public float MoveSpeed => moveSpeed;
}
