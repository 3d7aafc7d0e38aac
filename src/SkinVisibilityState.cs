/*
 * Forwards animator state changes to a HealthSkinController as skin visibility overrides. On enter
 * it passes the skins list and the visible flag under a key; on exit it clears that key. Because
 * the key combines the animator instance ID, state short name hash and layer, enter and exit of
 * the same state compute the same key.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 状态机行为脚本：当动画进入该状态时，强制让挂载骨骼的 Skeleton 显示或隐藏指定皮肤。
/// - 需要挂在有 Animator 的对象上（请确保目标 Skeleton 挂载了 HealthSkinController）
/// - 进入时强制可见/隐藏，退出时恢复常规逻辑（由 HealthSkinController 在退出时重新合成）
/// </summary>
public class SkinVisibilityState : StateMachineBehaviour
{
    [Tooltip("希望被控制的 skin 名称列表（填写 Spine 的 skin 名称）")]
    public List<string> skins = new List<string>();

    [Tooltip("true = 进入状态时将这些 skin 强制显示；false = 进入状态时将这些 skin 强制隐藏")]
    public bool visible = true;

    [Tooltip("如果找不到 HealthSkinController，是否在子对象或父对象中继续查找")]
    public bool searchInChildrenAndParents = false;

    private int ComputeSourceKey(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // XOR of the three values; enter and exit for one state and layer give equal keys.
        return animator.GetInstanceID() ^ stateInfo.shortNameHash ^ layerIndex;
    }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (animator == null)
        {
            return;
        }

        HealthSkinController controller = FindHealthSkinController(animator);
        if (controller == null)
        {
            Debug.LogWarning($"[SkinVisibilityState] 未找到 HealthSkinController（GameObject: {animator.gameObject.name}）。");
            return;
        }

        int key = ComputeSourceKey(animator, stateInfo, layerIndex);
        // The controller copies the names, so edits to skins after entry do not change the active
        // override.
        controller.SetStateSkinVisibilityOverride(key, skins, visible);
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (animator == null)
        {
            return;
        }

        HealthSkinController controller = FindHealthSkinController(animator);
        if (controller == null)
        {
            // A missing controller on exit is ignored without a warning.
            return;
        }

        int key = ComputeSourceKey(animator, stateInfo, layerIndex);
        controller.ClearStateOverride(key);
    }

    private HealthSkinController FindHealthSkinController(Animator animator)
    {
        if (animator == null)
        {
            return null;
        }

        HealthSkinController c = animator.GetComponent<HealthSkinController>();
        if (c != null)
        {
            return c;
        }

        if (!searchInChildrenAndParents)
        {
            return null;
        }

        // Children are searched before parents, and only when searchInChildrenAndParents is on.
        c = animator.GetComponentInChildren<HealthSkinController>();
        if (c != null)
        {
            return c;
        }

        c = animator.GetComponentInParent<HealthSkinController>();
        return c;
    }
}
