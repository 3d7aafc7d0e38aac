/*
 * Inspector-edited asset that lists prefab-based scenes. Each PrefabSceneInfo bundles the prefab,
 * its spawn transform, layer and sort order, open mode, UI dimming, overlay, pause and transition
 * options. The lookups scan the list in order by scene name, prefab type or layer. The Has methods
 * reduce those lookups to a yes or no.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Prefab场景配置
/// </summary>
[CreateAssetMenu(fileName = "PrefabSceneConfig", menuName = "场景/Prefab Scene Config", order = 2)]
public class PrefabSceneConfig : ScriptableObject
{
    /// <summary>
    /// Entries are matched in list order by the lookup methods below, so list order decides which
    /// entry wins between duplicates.
    /// </summary>
    [Header("预制体场景配置列表")]
    public List<PrefabSceneInfo> sceneInfos = new List<PrefabSceneInfo>();
    
    [Header("全局设置")]
    [Tooltip("Above模式下，相对当前层级的偏移量")]
    public int aboveModeLayerOffset = 50;
    
    /// <summary>
    /// 通过场景名称获取场景信息
    /// </summary>
    public PrefabSceneInfo GetSceneInfo(string sceneName)
    {
        // List.Find returns the first match or null, so when two entries share a scene name the
        // earlier one is always returned.
        return sceneInfos.Find(info => info.sceneName == sceneName);
    }

    /// <summary>
    /// 通过Prefab类型获取场景信息
    /// </summary>
    public PrefabSceneInfo GetSceneInfo(PrefabSceneType prefabType)
    {
        // Same first-match rule: two entries sharing a prefab type resolve to whichever comes
        // first in the list, and no match gives null.
        return sceneInfos.Find(info => info.prefabSceneType == prefabType);
    }

    /// <summary>
    /// 获取指定层级的所有场景
    /// </summary>
    public List<PrefabSceneInfo> GetScenesByLayer(SceneLayer layer)
    {
        // FindAll builds a new list, which is empty rather than null when no entry sits on the
        // layer.
        return sceneInfos.FindAll(info => info.layer == layer);
    }

    /// <summary>
    /// 验证场景是否存在
    /// </summary>
    public bool HasScene(string sceneName)
    {
        return GetSceneInfo(sceneName) != null;
    }

    /// <summary>
    /// 验证Prefab类型是否存在
    /// </summary>
    public bool HasPrefabType(PrefabSceneType prefabType)
    {
        return GetSceneInfo(prefabType) != null;
    }
}

/// <summary>
/// 单个场景信息
/// </summary>
[Serializable]
public class PrefabSceneInfo
{
    [Header("基本信息")]
    public string sceneName;                          // 场景名称
    public PrefabSceneType prefabSceneType;           // Prefab场景类型
    public GameObject prefab;                         // 预制体引用
    
    [Header("实例化设置")]
    public Transform parentTransform;                 // 父物体（null表示自动创建）
    public Vector3 spawnPosition = Vector3.zero;      // 生成位置
    public Vector3 spawnRotation = Vector3.zero;      // 生成旋转（欧拉角）
    public Vector3 spawnScale = Vector3.one;          // 生成缩放
    public bool setActiveOnLoad = true;               // 加载后自动激活
    
    /// <summary>
    /// GetActualLayer adds layer and sortOrder to form the sort value; for example, a layer whose
    /// enum value is 100 with sortOrder 5 gives 105.
    /// </summary>
    [Header("层级设置")]
    public SceneLayer layer = SceneLayer.Menu;        // 层级
    public int sortOrder;                             // 同层级内的排序偏移
    
    [Header("打开行为")]
    public SceneOpenMode openMode = SceneOpenMode.Additive;  // 打开方式
    public List<string> autoCloseScenes = new List<string>(); // 自动关闭的场景列表
    public bool closeOnOpen;

    [Header("UI设置")]
    public bool blockRaycast = true;                  // 是否阻挡射线
    public float dimAmount = 0.5f;                    // 背景遮罩透明度
    public bool dimBackground = false;                // 是否启用背景渐黑
    public int baseCanvasSortOrder;                   // Canvas基础排序值
    
    [Header("遮盖设置")]
    [Tooltip("是否为遮盖型场景 - 会禁用下层所有场景的交互和移动")]
    public bool isOverlayScene = true;               // 是否为遮盖型场景
    
    [Header("时间缩放设置")]
    [Tooltip("打开此场景时是否暂停游戏时间")]
    public bool pauseGameOnOpen = true;               // 打开时暂停游戏时间
    
    [Header("Canvas管理")]
    public bool autoManageCanvas = true;              // 自动管理父物体的Canvas
    
    [Header("过渡动画")]
    public bool useTransition = true;                 // 是否启用过渡动画
    public PrefabTransitionType transitionType = PrefabTransitionType.Fade;  // 过渡类型
    public float customFadeDuration = -1f;            // 自定义淡入时长（-1表示使用默认）

    [Header("关闭行为")]
    public string nextSceneOnClose;                   // 关闭后默认跳转到的场景名称（空表示保持当前场景）

    public float GetTransitionDuration()
    {
        // Only a value above zero overrides the default, so 0 and the -1 default both fall through
        // to the Settings.Fade duration chosen by transition type.
        if (customFadeDuration > 0)
        {
            return customFadeDuration;
        }
        // BlackScreen reads its own fade setting, and every other transition type shares the
        // prefab transition duration.
        return transitionType switch
        {
            PrefabTransitionType.BlackScreen => Settings.Fade.BlackScreenFadeDuration,
            _ => Settings.Fade.PrefabTransitionFadeDuration
        };
    }

    /// <summary>
    /// 获取实际层级值（用于排序计算）
    /// </summary>
    public int GetActualLayer() => (int)layer + sortOrder;
}
