/*
 * Asset listing prefabs to instantiate after a scene load, each with an optional parent path, an
 * optional custom name, and local position, rotation and scale; SceneDataReceiver walks spawnList
 * in order.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 预设生成配置 - 用于场景 additive 加载时在指定路径生成预制体
/// </summary>
[CreateAssetMenu(fileName = "PrefabSpawnPreset", menuName = "场景/Prefab Spawn Preset")]
public class PrefabSpawnPreset : ScriptableObject
{
    [System.Serializable]
    public class SpawnData
    {
        public GameObject prefab;
        public Vector3 position;
        [Tooltip("可选：父物体的路径（例如 'Canvas/Panel'）")]
        public string parentPath;
        [Tooltip("可选：生成后的自定义名称")]
        public string customName;
        /// <summary>
        /// These defaults give an unrotated, unscaled instance when an entry leaves them untouched.
        /// </summary>
        public Quaternion rotation = Quaternion.identity;
        public Vector3 scale = Vector3.one;
    }

    public List<SpawnData> spawnList = new List<SpawnData>();
    
    [Header("Preview Settings")]
    [Tooltip("预览时使用的颜色")]
    public Color previewColor = Color.green;
    [Tooltip("预览图标大小")]
    public float previewIconSize = 0.5f;
}
