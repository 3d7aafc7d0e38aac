/*
 * Inspector asset for the heal share, the heal cap as a share of total health, and the share of
 * overflow turned into grenade charge; CreateInstance wraps it in a new BloodEnergyConservation.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "BloodEnergyConservationSO", menuName = "增强效果/毁灭/血能转质守恒式")]
public class BloodEnergyConservationSO : EnhancementSO
{
    [Header("血能转质守恒式配置")]
    [Range(0f, 1f)] public float healPercent = 0.1f;
    [Range(0f, 1f)] public float maxHealPercent = 0.1f;
    [Range(0f, 1f)] public float overflowChargePercent = 0.35f;
    
    public override Enhancement CreateInstance()
    {
        return new BloodEnergyConservation(this);
    }
}
