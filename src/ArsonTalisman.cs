/*
 * Raises fire damage while active by adding a FireDamageMultiplier entry built from the asset's
 * percent. On deactivation it removes that entry under the same id.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ArsonTalismanSO", menuName = "增强效果/奇物/纵火符")]
public class ArsonTalismanSO : EnhancementSO
{
    public override Enhancement CreateInstance()
    {
        return new ArsonTalisman(this);
    }

    public float add = 40f;
}

public class ArsonTalisman : CurioEnhancement
{
    private float fireDamagePercent;
    private string modifierId;

    public ArsonTalisman(EnhancementSO template) : base(template)
    {
        this.fireDamagePercent = (template as ArsonTalismanSO).add;
        this.modifierId = this.uniqueId;
    }

    public override void Activate()
    {
        // With the default add of 40, the factor passed is 40 / 100 = 0.4. The id was captured
        // once in the constructor, so the add and remove calls always match.
        AttributeManager.Instance.AddFloatMultiplier("FireDamageMultiplier", fireDamagePercent / 100f, modifierId);
    }

    public override void Deactivate()
    {
        AttributeManager.Instance.RemoveFloatMultiplier("FireDamageMultiplier", modifierId);
    }
}
