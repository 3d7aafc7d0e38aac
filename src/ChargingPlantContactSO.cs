/*
 * Inspector asset for the heal share, which defaults to 0 until set; CreateInstance builds a
 * ChargingPlantContact from it.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ChargingPlantContactSO", menuName = "增强效果/毁灭/充能性植触")]
public class ChargingPlantContactSO : EnhancementSO
{
    [Header("充能性植触配置")]
    [Range(0f, 1f)] public float healthRestorePercent;
    
    public override Enhancement CreateInstance()
    {
        return new ChargingPlantContact(this);
    }
}
