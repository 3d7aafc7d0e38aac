/*
 * Inspector asset for the chain explosion's trigger chance and damage multiplier, both limited to
 * 0 to 1; CreateInstance returns a new ChainDestructionExplosion.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ChainDestructionExplosionSO", menuName = "增强效果/毁灭/链式性殒爆")]
public class ChainDestructionExplosionSO : EnhancementSO
{
    [Header("链式性殒爆配置")]
    [Range(0f, 1f)] public float triggerChance = 0.25f;
    [Range(0f, 1f)] public float damageMultiplier = 0.15f;
    
    public override Enhancement CreateInstance()
    {
        return new ChainDestructionExplosion(this);
    }
}
