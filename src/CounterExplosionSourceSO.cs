/*
 * Inspector asset holding the counter-explosion trigger chance; CreateInstance returns a new
 * CounterExplosionSource built from it.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CounterExplosionSourceSO", menuName = "增强效果/毁灭/反击性爆源")]
public class CounterExplosionSourceSO : EnhancementSO
{
    [Header("反击性爆源配置")]
    [Range(0f, 1f)] public float triggerChance = 0.3f;
    
    public override Enhancement CreateInstance()
    {
        return new CounterExplosionSource(this);
    }
}
