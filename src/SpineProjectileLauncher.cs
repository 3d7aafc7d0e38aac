/*
 * Fires pooled bullets from the LaunchPoint entries on a Spine-animated plant. LaunchFromPoint
 * resolves a point's bone position, snaps the launch height to the plant's grid row and plays the
 * shot sound. It then takes a bullet from the pool named in the point's asset, initializes it with
 * the plant as source, applies any custom speed and the launcher's faction, and activates it. The
 * name-based and all-points variants route through the index overload. currentFaction follows the
 * plant through OnFactionChanged, subscribed in Awake and removed in OnDestroy, and OnDrawGizmos
 * previews each enabled point.
 */
using System.Collections.Generic;
using UnityEngine;
using Spine;
using Spine.Unity;

[RequireComponent(typeof(SkeletonMecanim))]
public class SpineProjectileLauncher : MonoBehaviour {
    [Header("组件引用")]
    [Tooltip("Skeleton Mecanim组件（自动获取）")]
    public SkeletonMecanim skeletonMecanim;

    [Tooltip("植物组件引用")]
    public Plant plant;

    [Header("发射点列表")]
    [Tooltip("所有发射点配置")]
    public List<LaunchPoint> launchPoints = new List<LaunchPoint>();

    [Header("阵营设置")]
    [Tooltip("当前发射阵营")]
    public Faction currentFaction;

    [Header("音效设置")]
    public AudioClip shootAudioClip;

    [Header("预览设置")]
    [Tooltip("在Scene视图中显示发射点")]
    public bool showGizmos = true;

    [Tooltip("显示Slot位置")]
    public bool showSlotPosition = true;

    [Tooltip("发射点球体大小")]
    public float gizmoSphereSize = 0.1f;

    private void Awake() {
        // Fills references left empty in the inspector from the same GameObject.
        if (skeletonMecanim == null) {
            skeletonMecanim = GetComponent<SkeletonMecanim>();
        }

        if (plant == null) {
            plant = GetComponent<Plant>();
        }

        if (plant != null) {
            // Copies the faction now, and the event keeps it current afterwards.
            currentFaction = plant.CurrentFaction;
            plant.OnFactionChanged += OnPlantFactionChanged;
        }
    }

    private void OnDestroy() {
        if (plant != null) {
            plant.OnFactionChanged -= OnPlantFactionChanged;
        }
    }

    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor.
    /// </summary>
    private void Reset() {
        skeletonMecanim = GetComponent<SkeletonMecanim>();
        plant = GetComponent<Plant>();
    }

    private void OnPlantFactionChanged(Faction newFaction) {
        currentFaction = newFaction;
        Debug.Log($"SpineProjectileLauncher 阵营更改为: {currentFaction}");
    }

    /// <summary>
    /// 根据索引获取发射点
    /// </summary>
    public LaunchPoint GetLaunchPoint(int index)
    {
        // An out-of-range index logs a warning and yields null.
        if (index < 0 || index >= launchPoints.Count)
        {
            Debug.LogWarning($"发射点索引 {index} 越界！");
            return null;
        }
        return launchPoints[index];
    }

    /// <summary>
    /// 根据名称获取发射点
    /// </summary>
    public LaunchPoint GetLaunchPoint(string pointName)
    {
        // Returns the first point with that name, or null when none matches.
        return launchPoints.Find(p => p.name == pointName);
    }

    /// <summary>
    /// 获取所有启用的发射点
    /// </summary>
    public List<LaunchPoint> GetEnabledLaunchPoints()
    {
        // Builds a new list on every call.
        return launchPoints.FindAll(p => p.enabled);
    }

    /// <summary>
    /// 从指定发射点发射子弹
    /// </summary>
    public void LaunchFromPoint(int index)
    {
        LaunchPoint point = GetLaunchPoint(index);
        // Missing or disabled points are skipped silently.
        if (point == null || !point.enabled) return;

        if (point.bulletData == null)
        {
            Debug.LogWarning($"发射点 {point.name} 没有配置子弹数据！");
            return;
        }

        Vector3 worldPosition = point.GetWorldPosition(skeletonMecanim);
        Vector2 launchPosition = worldPosition;

        // 发射高度对齐到植物所在行
        if (plant != null && PlantingManager.Instance != null)
        {
            // Uses column 0 of the plant's row for its y only; x comes from the bone. Bone
            // (2.3,1.8) with cell y 1.5 launches from (2.3,1.5), while (2.3,1.8) is still passed
            // as the last argument. If the lookup fails, the bone's y is kept.
            int row = plant.GridRow;
            if (PlantingManager.Instance.sceneConfig != null &&
                PlantingManager.Instance.sceneConfig.TryGetCellPositionWithOutOffset(row, 0, out Vector2 cellPosition))
            {
                launchPosition.y = cellPosition.y;
            }
        }

        Vector2 direction = point.GetDirection();

        if (shootAudioClip != null)
        {
            AudioManager.Instance.PlaySoundByClip(shootAudioClip);
        }

        GameObject bulletObj = PoolHelper.Get(point.bulletData.attributes.poolName);

        if (bulletObj == null)
        {
            Debug.LogError($"无法从对象池获取子弹: {point.bulletData.attributes.poolName}");
            return;
        }

        Bullet bullet = bulletObj.GetComponent<Bullet>();
        if (bullet != null)
        {
            // Speed and faction are written after Initialize, so they are the last values set on
            // the bullet.
            bullet.Initialize(point.bulletData, plant, direction, launchPosition, (Vector2)worldPosition);

            // Only positive speeds apply, so the default -1 and also 0 keep the asset speed.
            if (point.launchSpeed > 0)
            {
                bullet.SetCustomSpeed(point.launchSpeed);
            }

            // 设置子弹的阵营
            bullet.ChangeFaction(currentFaction);

        }
        else
        {
            Debug.LogError($"子弹对象缺少 Bullet 组件: {bulletObj.name}");
            // An object without Bullet goes back to its pool without ever being activated.
            PoolHelper.Return(point.bulletData.attributes.poolName, bulletObj);
            return;
        }

        // The bullet is activated only after it is fully set up.
        bulletObj.SetActive(true);
    }

    /// <summary>
    /// 根据名称发射子弹
    /// </summary>
    public void LaunchFromPoint(string pointName)
    {
        LaunchPoint point = GetLaunchPoint(pointName);
        if (point == null || !point.enabled) return;

        // The index overload checks enabled again; IndexOf cannot return -1 here because point was
        // found in the list.
        int index = launchPoints.IndexOf(point);
        LaunchFromPoint(index);
    }

    /// <summary>
    /// 发射所有启用的发射点的子弹
    /// </summary>
    public void LaunchFromAllPoints()
    {
        // Enabled points fire in list order, each through the index overload.
        for (int i = 0; i < launchPoints.Count; i++)
        {
            if (launchPoints[i].enabled)
            {
                LaunchFromPoint(i);
            }
        }
    }

    /// <summary>
    /// Scene视图中绘制发射点
    /// </summary>
    private void OnDrawGizmos()
    {
        // Nothing is drawn without a skeleton, since every position depends on it.
        if (!showGizmos || skeletonMecanim == null) return;

        foreach (LaunchPoint point in launchPoints)
        {
            if (!point.enabled) continue;

            Vector3 worldPos = point.GetWorldPosition(skeletonMecanim);
            Vector3 direction = point.GetDirection3D();

            // 绘制发射点球体
            Gizmos.color = point.gizmoColor;
            Gizmos.DrawWireSphere(worldPos, gizmoSphereSize);
            Gizmos.DrawSphere(worldPos, gizmoSphereSize * 0.5f);

            // 绘制方向箭头
            Vector3 arrowEnd = worldPos + direction * point.arrowLength;
            Gizmos.DrawLine(worldPos, arrowEnd);

            // 绘制箭头头部
            Vector3 right = Quaternion.Euler(0, 0, 150) * direction * point.arrowLength * 0.3f;
            Vector3 left = Quaternion.Euler(0, 0, -150) * direction * point.arrowLength * 0.3f;
            Gizmos.DrawLine(arrowEnd, arrowEnd + right);
            Gizmos.DrawLine(arrowEnd, arrowEnd + left);

            // 绘制Slot位置（如果有）
            if (showSlotPosition && !string.IsNullOrEmpty(point.slotName))
            {
                // Looks the slot up on every draw instead of using the point's cache, and converts
                // through this object's transform.
                Slot slot = skeletonMecanim.Skeleton.FindSlot(point.slotName);
                if (slot != null)
                {
                    Bone bone = slot.Bone;
                    Vector3 slotWorldPos = new Vector3(bone.WorldX, bone.WorldY, transform.position.z);
                    slotWorldPos = transform.TransformPoint(slotWorldPos);

                    // A faded marker at the slot, joined to the launch position, shows the
                    // configured offset.
                    Gizmos.color = new Color(point.gizmoColor.r, point.gizmoColor.g, point.gizmoColor.b, 0.3f);
                    Gizmos.DrawWireCube(slotWorldPos, Vector3.one * gizmoSphereSize * 0.8f);

                    // 绘制连接线
                    Gizmos.DrawLine(slotWorldPos, worldPos);
                }
            }
        }
    }
}
