/*
 * Adjusts the step count on SceneNaviManager by a signed amount.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "StepAdjustEffect", menuName = "效果/Step Adjust")]
public class StepAdjustEffectSO : EffectComponentSO
{
    [Header("步数调整")]
    public int stepAmount = 1; // 正数为增加，负数为减少

    public override void ApplyEffect()
    {
        var snm = SceneNaviManager.Instance;
        if (snm == null)
        {
            Debug.LogWarning("[StepAdjustEffectSO] SceneNaviManager not found.");
            return;
        }

        // The sign picks the call: 2 calls AddSteps(2), -3 calls ReduceSteps(3), and 0 calls
        // AddSteps(0).
        if (stepAmount >= 0)
        {
            snm.AddSteps(stepAmount);
        }
        else
        {
            snm.ReduceSteps(-stepAmount);
        }
    }
}
