/*
 * Inspector asset holding the trigger chance; each CreateInstance call builds a fresh runtime
 * AnnihilationResidualExplosion from it.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "AnnihilationResidualExplosionSO", menuName = "增强效果/毁灭/歼击性余爆")]
public class AnnihilationResidualExplosionSO : EnhancementSO
{
    [Header("歼击性余爆配置")]
    [Range(0f, 1f)] public float triggerChance = 0.5f;
    
    public override Enhancement CreateInstance()
    {
        return new AnnihilationResidualExplosion(this);
    }
}
