/*
 * An enhancement that, while active, raises the shield amount the Plant side receives by
 * registering a float modifier on the AttributeManager singleton under
 * ShieldReceiveMultiplier_Plant. The modifier is tagged with this instance's uniqueId, and
 * Deactivate removes it with the same key and id, so the two calls must be paired.
 */
using UnityEngine;
using System;

[CreateAssetMenu(fileName = "星间构筑•四棱锥体", menuName = "增强效果/存护/星间构筑•四棱锥体")]
public class PreservationTetrahedronEnhancementSO : EnhancementSO
{
    [Tooltip("获得护盾量提高百分比")]
    public float receiveShieldBonus = 35f;

    public override Enhancement CreateInstance()
    {
        return new PreservationTetrahedronEnhancement(this);
    }
}

[System.Serializable]
public class PreservationTetrahedronEnhancement : Enhancement
{
   
    private float provideShieldBonus;
    private float receiveShieldBonus;

    public PreservationTetrahedronEnhancement(EnhancementSO template) : base(template)
    {
        var config = template as PreservationTetrahedronEnhancementSO;
        // The template must be a PreservationTetrahedronEnhancementSO. The float is copied once,
        // so later edits to the asset do not change an instance that already exists.
        this.receiveShieldBonus = config.receiveShieldBonus;
    }

    public override void Activate()
    {
        // 我方获得护盾量提高（加算）
        Singleton<AttributeManager>.Instance.AddFloatModifier(
            "ShieldReceiveMultiplier_Plant",
            receiveShieldBonus,
            this.uniqueId
        );

        Debug.Log($"[星间构筑•四棱锥体] 激活 - 提供护盾量+{provideShieldBonus}%, 获得护盾量+{receiveShieldBonus}%");
    }

    public override void Deactivate()
    {
        // 移除属性修改
        Singleton<AttributeManager>.Instance.RemoveFloatModifier(
            "ShieldReceiveMultiplier_Plant",
            this.uniqueId
        );

        Debug.Log($"[星间构筑•四棱锥体] 停用");
    }
}
