/*
 * Moves and optionally rotates this object by the frame-to-frame change of one Spine bone instead
 * of snapping to it. Start finds the SkeletonMecanim and the bone and records a baseline. Each
 * LateUpdate reads WorldX, WorldY and Rotation through reflection, turns the change since the last
 * frame into a world offset and an angle, and skips either one when it passes its reset threshold.
 * It then stores the new values. ResetFollowBaseline restarts that baseline, and a failed read in
 * Start or LateUpdate disables the component.
 */
using UnityEngine;
using Spine;
using Spine.Unity;
using System;
using System.Reflection;
using System.Linq;

[DisallowMultipleComponent]
[RequireComponent(typeof(Transform))]
public class SkeletonBoneFollower : MonoBehaviour
{
    [Tooltip("要跟随的骨骼名（准确匹配 Spine 中的名称）")]
    public string boneName = "_ground";

    [Header("References")]
    public SkeletonMecanim skeletonMecanim;

    [Header("Position Follow")]
    public bool followPosition = true;
    public bool followX = true, followY = true;

    /// <summary>
    /// With a flip on, the object moves opposite to the bone on that axis; both flips default to
    /// true.
    /// </summary>
    [Tooltip("把骨骼在动画中每帧产生的增量反向（翻转偏移）")]
    public bool flipXOffset = true;
    public bool flipYOffset = true;

    [Header("Rotation Follow")]
    public bool followRotation = false;
    [Tooltip("旋转增量的放大系数")]
    public float rotationMultiplier = 1f;

    [Header("Reset Detection（用于忽略动画切换引起的瞬间归位）")]
    [Tooltip("当骨骼在一帧内在世界空间移动超过此值则视为归位并忽略该帧位移（单位：Unity 世界坐标）")]
    public float resetDistanceThreshold = 0.1f;
    [Tooltip("当骨骼在一帧内旋转角度超过此值（度）则视为归位并忽略该帧旋转")]
    public float resetRotationThreshold = 60f;

    // 候选字段名（运行时解析）
    readonly string[] xCandidates = new string[] { "WorldX" };
    readonly string[] yCandidates = new string[] { "WorldY" };
    readonly string[] rotCandidates = new string[] { "Rotation" };

    // 骨骼数值通过反射读取候选字段/属性
    private Bone targetBone;
    private Transform skeletonTransform;

    private Vector2 prevBoneLocalPos;
    private float prevBoneRot;

    void Start()
    {
        if (skeletonMecanim == null) skeletonMecanim = GetComponent<SkeletonMecanim>();

        if (skeletonMecanim == null)
        {
            Debug.LogError("[FollowOwnBone_Simple] 找不到 SkeletonMecanim，请把脚本挂在带 SkeletonMecanim 的 GameObject 上或在 Inspector 指定。", this);
            enabled = false;
            return;
        }

        skeletonTransform = skeletonMecanim.transform;
        // A missing bone disables the component here rather than failing every frame.
        targetBone = skeletonMecanim.Skeleton.FindBone(boneName);

        if (targetBone == null)
        {
            Debug.LogErrorFormat(this, "[FollowOwnBone_Simple] 找不到骨骼: {0}", boneName);
            enabled = false;
            return;
        }

        // 尝试读取初始值（会抛出异常如果没有可用字段/属性）
        try
        {
            float curX = GetBoneFloat(targetBone, xCandidates);
            float curY = GetBoneFloat(targetBone, yCandidates);
            float curRot = GetBoneFloat(targetBone, rotCandidates);

            prevBoneLocalPos = new Vector2(curX, curY);
            prevBoneRot = curRot;
        }
        catch (Exception ex)
        {
            Debug.LogError("[FollowOwnBone_Simple] 读取骨骼初始值失败: " + ex.Message);
            enabled = false;
            return;
        }
    }

    void LateUpdate()
    {
        if (!enabled || targetBone == null || skeletonTransform == null) return;

        float curX, curY, curRot;
        try
        {
            curX = GetBoneFloat(targetBone, xCandidates);
            curY = GetBoneFloat(targetBone, yCandidates);
            curRot = GetBoneFloat(targetBone, rotCandidates);
        }
        catch
        {
            Debug.LogError("[FollowOwnBone_Simple] 运行时读取骨骼值失败，已禁用。");
            enabled = false;
            return;
        }

        // --- 处理位置增量（局部） ---
        Vector2 deltaLocal = new Vector2(curX - prevBoneLocalPos.x, curY - prevBoneLocalPos.y);

        // Example: WorldX going from 1.00 to 1.02 gives a delta of 0.02, which is flipped to -0.02
        // before the world transform.
        if (flipXOffset) deltaLocal.x = -deltaLocal.x;
        if (flipYOffset) deltaLocal.y = -deltaLocal.y;

        // TransformVector applies the skeleton's rotation and scale but not its position, so a
        // skeleton scaled by 2 turns that -0.02 into -0.04 world units.
        Vector3 deltaWorld = skeletonTransform.TransformVector(new Vector3(deltaLocal.x, deltaLocal.y, 0));

        // The reset test uses the whole offset before followX/followY masking, so motion on a
        // masked axis can still cause the frame to be dropped.
        bool treatAsReset = deltaWorld.magnitude > resetDistanceThreshold;
        if (!treatAsReset && followPosition)
        {
            Vector3 applied = new Vector3(followX ? deltaWorld.x : 0f, followY ? deltaWorld.y : 0f, 0f);
            transform.position += applied;
        }

        // --- 处理旋转增量 ---
        float deltaRotAngle = Mathf.DeltaAngle(0f, (curRot - prevBoneRot));
        // DeltaAngle wraps the difference into -180..180: going from 170 to -170 degrees gives
        // -340, wrapped to 20, which is under the 60 degree default, so it is applied times
        // rotationMultiplier.
        bool treatAsRotReset = Mathf.Abs(deltaRotAngle) > resetRotationThreshold;
        if (!treatAsRotReset && followRotation && !Mathf.Approximately(deltaRotAngle, 0f))
        {
            float applyAngle = deltaRotAngle * rotationMultiplier;
            transform.Rotate(0f, 0f, applyAngle, Space.World);
        }

        // 更新上一帧参考（无论是否被视为 reset）
        prevBoneLocalPos = new Vector2(curX, curY);
        // Updating the baseline on reset frames too means a jump is absorbed once and following
        // resumes from the new pose on the next frame.
        prevBoneRot = curRot;
    }

    /// <summary>
    /// 尝试从 bone 中读取 float（依次尝试候选属性/字段名）
    /// 如果全部失败则抛异常（由调用方捕获）
    /// </summary>
    float GetBoneFloat(Bone bone, string[] candidateNames)
    {
        System.Type t = bone.GetType();
        // 尝试字段 / 属性
        foreach (var name in candidateNames)
        {
            // For each name a property is tried before a field, public or not; the first non-null
            // value is converted with Convert.ToSingle.
            var pi = t.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (pi != null)
            {
                var val = pi.GetValue(bone, null);
                if (val != null) return Convert.ToSingle(val);
            }
            var fi = t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (fi != null)
            {
                var val = fi.GetValue(bone);
                if (val != null) return Convert.ToSingle(val);
            }
        }

        // Start, LateUpdate and ResetFollowBaseline each catch this exception.
        throw new MissingMemberException("Bone 没有找到候选字段/属性: " + string.Join(",", candidateNames));
    }
    /// <summary>
    /// 重置跟随基线：把内部的“上一帧”参考值更新为骨骼的当前值。
    /// 在执行可能引起瞬间跳变的产品逻辑（如状态切换、重设 spawn）后调用可以消除突兀位移。
    /// </summary>
    public void ResetFollowBaseline()
    {
        // Returns when Start has not found the bone; a failed read here only logs and leaves the
        // component enabled.
        if (targetBone == null) return;
        try
        {
            float curX = GetBoneFloat(targetBone, xCandidates);
            float curY = GetBoneFloat(targetBone, yCandidates);
            float curRot = GetBoneFloat(targetBone, rotCandidates);

            prevBoneLocalPos = new Vector2(curX, curY);
            prevBoneRot = curRot;
        }
        catch (Exception ex)
        {
            Debug.LogError("[FollowOwnBone_Simple] ResetFollowBaseline 失败: " + ex.Message);
        }
    }
}
