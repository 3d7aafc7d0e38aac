/*
 * Buffs each entity as it finishes initializing, with attack scaled by how many distinct blessing
 * paths the player's blessings belong to. GetUniquePathCount checks every held blessing against
 * BlessingManager.AllPathBlessings, takes the first path that contains it, and counts distinct
 * paths. That count becomes the buff's currentStacks, and the buff carries a PercentAdd Attack
 * modifier of attackBoostPerPath. The count is recomputed on every initialization event, so it
 * reflects the blessings held at that moment.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// 协同协议的ScriptableObject定义
/// </summary>
[CreateAssetMenu(fileName = "协同协议Enhancement", menuName = "增强效果/奇物/协同协议")]
public class SynergyProtocolEnhancementSO : EnhancementSO
{
    [Header("协同协议配置")]
    public float attackBoostPerPath = 10f;
    
    public override Enhancement CreateInstance()
    {
        return new SynergyProtocolEnhancement(this);
    }
}

/// <summary>
/// 协同协议实现
/// 每拥有一种套组，如果套组中包含本次拥有的祝福，则所有单位获得10%攻击力
/// </summary>
public class SynergyProtocolEnhancement : CurioEnhancement
{
    private float attackBoostPerPath;
    private string buffName = "协同协议";
    
    public SynergyProtocolEnhancement(EnhancementSO template) : base(template)
    {
        var protocolTemplate = template as SynergyProtocolEnhancementSO;
        attackBoostPerPath = protocolTemplate.attackBoostPerPath;
    }
    
    public override void Activate()
    {
        // 注册到 EntityFullyInitializedEvent 以确保植物生成时获得增益
        EventHandler.EntityFullyInitializedEvent += OnEntityInitialized;
    }
    
    public override void Deactivate()
    {
        EventHandler.EntityFullyInitializedEvent -= OnEntityInitialized;
    }
    
    private void OnEntityInitialized(Entity entity)
    {
        // Runs one scan of blessings against paths for every entity initialized. When no path is
        // matched, no buff is applied.
        int pathCount = GetUniquePathCount();
        if (pathCount > 0)
        {
            // This buffs any entity that triggers initialization, not only plants.
            ApplyBuffToEntity(entity, pathCount);
        }
    }
    
    /// <summary>
    /// 统计当前玩家拥有的祝福所属的不同套组数量
    /// </summary>
    private int GetUniquePathCount()
    {
        var blessingManager = BlessingManager.Instance;
        var playerBlessings = blessingManager.GetPlayerBlessings();
        
        // 使用 HashSet 来存储匹配到的套组，确保不重复计数
        HashSet<PathBlessingsSO> matchedPaths = new HashSet<PathBlessingsSO>();
        
        foreach (var blessing in playerBlessings)
        {
            // 查找该祝福属于哪些套组
            foreach (var pathEntry in blessingManager.AllPathBlessings)
            {
                // Only the first path containing the blessing is counted. A blessing listed in
                // several paths adds only that first path, and a blessing in no path adds nothing.
                if (pathEntry.Blessings.Contains(blessing))
                {
                    matchedPaths.Add(pathEntry);
                    break; // 一个祝福对应一个套组（根据现有逻辑）
                }
            }
        }
        
        // Example: blessings A and B in path X plus blessing C in path Y give a count of 2,
        // because the set holds X once.
        return matchedPaths.Count;
    }

    /// <summary>
    /// 为单个植物或僵尸应用攻击力增益
    /// </summary>
    private void ApplyBuffToEntity(Entity entity, int count)
    {
        Buff buff = new Buff
        {
            buffName = buffName,
            description = $"攻击力提升{attackBoostPerPath}%",
            isStatic = true,
            duration = 0,
            remainingDuration = 0,
            currentStacks = count,
            maxStacks = 999,
            stackType = BuffStackType.Independent,
            expireType = BuffExpireType.RemoveAll,
            modifiers = new List<AttributeModifier>
            {
                new AttributeModifier(AttributeType.Attack, ModifierType.PercentAdd, attackBoostPerPath)
            }
        };
        entity.ApplyBuff(buff);
    }
}
