/*
 * Moves, and optionally rotates, this object by each frame's change in one Spine bone's values, so
 * it tracks that bone's animated motion. Start finds the SkeletonMecanim and the bone and stores a
 * baseline. LateUpdate reads x, y and rotation through reflection, turns the difference into a
 * world offset via the skeleton transform, applies it unless a reset threshold is exceeded, and
 * stores the new baseline. ResetFollowBaseline re-seeds the baseline on demand.
 */
using UnityEngine;
using Spine.Unity;
using Spine;
using System;

[DisallowMultipleComponent]
public class FollowOwnBone : MonoBehaviour
{
    [Header("References")]
    public SkeletonMecanim skeletonMecanim;

    [Tooltip("要跟随的骨骼名（准确匹配 Spine 中的名称）")]
    public string boneName = "_ground";

    [Header("Position Follow")]
    public bool followPosition = true;
    public bool followX = true;
    public bool followY = true;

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

    // 候选名（用于反射尝试找属性/字段）
    private readonly string[] xCandidates = new[] { "WorldX", "worldX", "x" };
    private readonly string[] yCandidates = new[] { "WorldY", "worldY", "y" };
    private readonly string[] rotCandidates = new[] { "WorldRotation", "worldRotation", "rotation" };

    private Bone targetBone;
    private Transform skeletonTransform;

    // 内部缓存的上一帧数值（骨骼局部/世界数值）
    private Vector2 prevBoneLocalPos;
    private float prevBoneRot;

    void Start()
    {
        if (skeletonMecanim == null)
            skeletonMecanim = GetComponent<SkeletonMecanim>();

        if (skeletonMecanim == null)
        {
            Debug.LogError("[FollowOwnBone_Simple] 找不到 SkeletonMecanim，请把脚本挂在带 SkeletonMecanim 的 GameObject 上或在 Inspector 指定。", this);
            enabled = false;
            return;
        }

        skeletonTransform = skeletonMecanim.transform;
        // FindBone needs an exact name match; on no match the component disables itself and
        // LateUpdate no longer runs.
        targetBone = skeletonMecanim.Skeleton.FindBone(boneName);
        if (targetBone == null)
        {
            Debug.LogErrorFormat(this, "[FollowOwnBone_Simple] 找不到骨骼: {0}", boneName);
            enabled = false;
            return;
        }

        try
        {
            // 初始化缓存（设为第一次读到的值，避免第一次 delta 为极大值）
            float lx = GetBoneFloat(targetBone, xCandidates);
            float ly = GetBoneFloat(targetBone, yCandidates);
            float lr = GetBoneFloat(targetBone, rotCandidates);
            prevBoneLocalPos = new Vector2(lx, ly);
            prevBoneRot = lr;
        }
        catch (Exception ex)
        {
            Debug.LogError("[FollowOwnBone_Simple] 读取骨骼初始值失败: " + ex.Message);
            enabled = false;
        }
    }

    void LateUpdate()
    {
        if (!enabled || targetBone == null || skeletonTransform == null)
            return;

        // 读取当前骨骼数值（尽量宽松地取出：World 或 Local）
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

        // 1) 计算骨骼局部（皮肤局部）空间的增量
        Vector2 deltaLocal = new Vector2(curX - prevBoneLocalPos.x, curY - prevBoneLocalPos.y);

        // 翻转
        if (flipXOffset) deltaLocal.x = -deltaLocal.x;
        // With both flips on, a bone step of (0.02, 0.01) becomes (-0.02, -0.01), moving the
        // object opposite to the bone. TransformVector then applies the skeleton's rotation and
        // scale, not its position.
        if (flipYOffset) deltaLocal.y = -deltaLocal.y;

        // 转到世界
        Vector3 deltaWorld = skeletonTransform.TransformVector(new Vector3(deltaLocal.x, deltaLocal.y, 0f));

        // 2) 位置 follow：若增量太大视为归位时忽略
        if (deltaWorld.magnitude <= resetDistanceThreshold && followPosition)
        {
            // The threshold tests the full world delta, including an axis that followX or followY
            // masks out: with 0.1, a delta of (0.03, 0.04) at magnitude 0.05 is applied, while
            // (0.08, 0.08) at about 0.113 is skipped entirely.
            Vector3 applied = new Vector3(followX ? deltaWorld.x : 0f, followY ? deltaWorld.y : 0f, 0f);
            transform.position += applied;
        }

        // 3) 旋转 follow：计算角度差并归一化到 (-180,180)
        float rotDelta = Mathf.DeltaAngle(0f, curRot - prevBoneRot);
        // DeltaAngle wraps into ±180: going from 170 to -170 gives a raw -340 that becomes 20, so
        // crossing the wrap is not taken as a reset. Non-zero results are scaled and applied about
        // world Z.
        if (Mathf.Abs(rotDelta) <= resetRotationThreshold && followRotation && !Mathf.Approximately(rotDelta, 0f))
        {
            float appliedZ = rotDelta * rotationMultiplier;
            transform.Rotate(0f, 0f, appliedZ, Space.World);
        }

        // 4) 保存当前为下一帧基线
        prevBoneLocalPos = new Vector2(curX, curY);
        // The baseline advances even when a delta was ignored, so a jump over a threshold is
        // discarded for good instead of being applied on a later frame.
        prevBoneRot = curRot;
    }

    /// <summary>
    /// 武器复活/重新初始化时调用此方法，重置跟随基线
    /// 防止武器隐藏期间骨骼旋转/位移被错误计算导致武器漂移
    /// </summary>
    public void ResetFollowBaseline()
    {
        // Unlike LateUpdate, a failed read here only logs; the old baseline stays and the
        // component remains enabled.
        if (targetBone == null) return;
        
        try
        {
            // 重新读取当前骨骼状态作为新的基线
            float lx = GetBoneFloat(targetBone, xCandidates);
            float ly = GetBoneFloat(targetBone, yCandidates);
            float lr = GetBoneFloat(targetBone, rotCandidates);
            prevBoneLocalPos = new Vector2(lx, ly);
            prevBoneRot = lr;
        }
        catch (Exception ex)
        {
            Debug.LogError("[FollowOwnBone_Simple] ResetFollowBaseline 失败: " + ex.Message);
        }
    }

    #region 辅助：反射读取 Bone 的浮点属性/字段
    // 尝试用候选名从 Bone 读取一个 float 值（属性优先，然后字段）
    private float GetBoneFloat(Bone bone, string[] candidateNames)
    {
        // For each name a property is tried before a field, public or not, and Convert.ToSingle
        // accepts any numeric member type; the exception at the end is caught by every caller.
        Type t = bone.GetType();
        foreach (var name in candidateNames)
        {
            // property
            var prop = t.GetProperty(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (prop != null)
            {
                object v = prop.GetValue(bone, null);
                if (v != null) return Convert.ToSingle(v);
            }

            // field
            var field = t.GetField(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (field != null)
            {
                object v = field.GetValue(bone);
                if (v != null) return Convert.ToSingle(v);
            }
        }

        throw new MissingMemberException("Bone 没有找到候选字段/属性: " + string.Join(",", candidateNames));
    }
    #endregion
}
