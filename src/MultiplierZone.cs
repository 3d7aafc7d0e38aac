/// <summary>
/// Accumulates three additive damage terms (damage increase, damage reduction and vulnerability) by
/// summing each Add call's value into its field; Clear zeroes all three, and no clamping is
/// applied.
/// </summary>
[System.Serializable]
public class MultiplierZone
{
    public float damageIncrease = 0f;
    public float damageReduction = 0f;
    public float vulnerability = 0f;
    
    public void AddDamageIncrease(float value)
    {
        damageIncrease += value;
    }
    
    public void AddDamageReduction(float value)
    {
        damageReduction += value;
    }
    
    public void AddVulnerability(float value)
    {
        vulnerability += value;
    }
    
    public void Clear()
    {
        damageIncrease = 0f;
        damageReduction = 0f;
        vulnerability = 0f;
    }
}
