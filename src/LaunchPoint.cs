/*
 * Serializable description of one firing spot on a Spine skeleton: the slot whose bone anchors it,
 * a world-space offset, a direction, a bullet asset, an optional speed, and gizmo settings.
 * GetWorldPosition resolves the bone through a cached slot lookup, and GetDirection normalizes the
 * configured vector.
 */
using UnityEngine;
using Spine;
using Spine.Unity;

/// <summary>
/// 发射点配置（简化版）
/// </summary>
[System.Serializable]
public class LaunchPoint
{
    [Header("基础设置")]
    [Tooltip("发射点名称")]
    public string name = "LaunchPoint";

    [Tooltip("目标Slot名称")]
    public string slotName = "";

    [Header("位置与朝向")]
    [Tooltip("相对于Slot的位置偏移（世界空间，不跟随旋转）")]
    public Vector2 positionOffset = Vector2.zero;

    [Tooltip("发射方向（2D向量，会自动归一化）")]
    public Vector2 direction = Vector2.right;

    [Header("发射类型")]
    [Tooltip("发射类型")]
    public LaunchType launchType;

    [Header("子弹配置")]
    [Tooltip("子弹数据")]
    public BulletSO bulletData;

    [Header("可选属性")]
    [Tooltip("发射速度（会覆盖子弹SO中的速度，-1表示使用子弹SO中的速度）")]
    public float launchSpeed = -1f;

    [Tooltip("是否启用这个发射点")]
    public bool enabled = true;

    [Header("预览设置")]
    [Tooltip("Gizmos颜色")]
    public Color gizmoColor = Color.yellow;

    [Tooltip("方向箭头长度")]
    public float arrowLength = 1f;

    // 缓存的Slot引用
    [System.NonSerialized]
    private Slot cachedSlot;

    /// <summary>
    /// 获取发射点世界坐标
    /// </summary>
    public Vector3 GetWorldPosition(SkeletonMecanim skeleton)
    {
        if (skeleton == null) return Vector3.zero;

        Slot slot = GetSlot(skeleton);
        if (slot == null)
        {
            // A missing or unnamed slot falls back to the skeleton's own position.
            return skeleton.transform.position;
        }

        Bone bone = slot.Bone;
        Vector3 bonePos = new Vector3(bone.WorldX, bone.WorldY, skeleton.transform.position.z);
        // Bone world coordinates are in skeleton space, so they are converted through the
        // skeleton's full transform.
        bonePos = skeleton.transform.TransformPoint(bonePos);

        Vector3 offset = new Vector3(positionOffset.x, positionOffset.y, 0f);
        // The offset is added after conversion, so it is not rotated or scaled: bone (1,0), an
        // unrotated unscaled skeleton at (5,2) and offset (0,0.5) give (6,2.5).
        return bonePos + offset;
    }

    /// <summary>
    /// 获取发射方向
    /// </summary>
    public Vector2 GetDirection()
    {
        // A zero direction stays zero after normalizing.
        return direction.normalized;
    }

    /// <summary>
    /// 获取发射方向（3D向量）
    /// </summary>
    public Vector3 GetDirection3D()
    {
        Vector2 dir = GetDirection();
        return new Vector3(dir.x, dir.y, 0f);
    }

    /// <summary>
    /// 获取Slot引用
    /// </summary>
    private Slot GetSlot(SkeletonMecanim skeleton)
    {
        if (string.IsNullOrEmpty(slotName))
        {
            return null;
        }

        // Looks the slot up again when nothing is cached or slotName has changed; a failed
        // FindSlot leaves null and retries on the next call.
        if (cachedSlot == null || cachedSlot.Data.Name != slotName)
        {
            cachedSlot = skeleton.Skeleton.FindSlot(slotName);
        }

        return cachedSlot;
    }
}
