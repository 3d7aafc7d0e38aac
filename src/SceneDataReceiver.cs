/*
 * On Start, waits one frame, then asks TransitionManager for pending transition data. When data is
 * present, it instantiates every prefab of the attached spawn preset and then invokes the
 * onSceneLoaded callback. Spawning happens before the callback, so callback code can already find
 * the new objects.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 场景数据接收器
/// 用于目标场景加载后接收 TransitionManager 传递的数据，
/// 并执行 PrefabSpawnPreset 生成、回调等操作
/// 
/// 使用方式：
/// 将此脚本挂载到场景中的任意 GameObject 上
/// </summary>
public class SceneDataReceiver : MonoBehaviour
{
    [SerializeField]
    [Header("Debug")]
    private bool logDebugInfo = true;

    private void Start()
    {
        StartCoroutine(ProcessSceneData());
    }

    /// <summary>
    /// 处理场景数据
    /// </summary>
    private IEnumerator ProcessSceneData()
    {
        // 等待一帧，确保所有 Awake 已完成
        yield return null;

        // The null-conditional call treats a missing TransitionManager like absent data, so in
        // that case nothing is spawned or invoked.
        var pendingData = TransitionManager.Instance?.GetPendingData();

        if (pendingData != null)
        {
            if (logDebugInfo)
            {
                Debug.Log($"[SceneDataReceiver] 接收到场景数据，目标场景: {pendingData.targetScene}");
            }

            // 生成预制体
            if (pendingData.spawnPreset != null)
            {
                SpawnPrefabsFromPreset(pendingData.spawnPreset);
            }

            // 调用回调
            pendingData.onSceneLoaded?.Invoke();

            if (logDebugInfo)
            {
                Debug.Log($"[SceneDataReceiver] 场景数据已处理完成");
            }
        }
        else if (logDebugInfo)
        {
            Debug.Log("[SceneDataReceiver] 无待处理的场景数据");
        }
    }

    /// <summary>
    /// 根据预设生成预制体
    /// </summary>
    private void SpawnPrefabsFromPreset(PrefabSpawnPreset preset)
    {
        // A null preset or spawn list ends quietly; null prefabs inside the list are skipped one
        // at a time with a warning.
        if (preset == null || preset.spawnList == null)
        {
            return;
        }

        foreach (var data in preset.spawnList)
        {
            if (data.prefab == null)
            {
                Debug.LogWarning("[SceneDataReceiver] SpawnData 中的 prefab 为 null，跳过");
                continue;
            }

            Transform parent = null;
            
            // 如果指定了父物体路径，尝试查找
            if (!string.IsNullOrEmpty(data.parentPath))
            {
                // GameObject.Find matches only active objects, and a path with slashes walks the
                // hierarchy; when nothing is found the instance is created at the scene root.
                var parentGO = GameObject.Find(data.parentPath);
                if (parentGO != null)
                {
                    parent = parentGO.transform;
                }
                else
                {
                    Debug.LogWarning($"[SceneDataReceiver] 未找到父物体路径: {data.parentPath}");
                }
            }

            // 生成预制体
            var instance = Object.Instantiate(data.prefab, parent);
            // Values are applied as local ones after instantiation, overriding the prefab's own
            // transform; with no parent they equal world values.
            instance.transform.localPosition = data.position;
            instance.transform.localRotation = data.rotation;
            instance.transform.localScale = data.scale;

            // 设置自定义名称
            if (!string.IsNullOrEmpty(data.customName))
            {
                instance.name = data.customName;
            }

            if (logDebugInfo)
            {
                Debug.Log($"[SceneDataReceiver] 已生成预制体: {data.prefab.name} at {data.position}");
            }
        }
    }
}
