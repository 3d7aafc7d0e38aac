using System;
using System.Collections.Generic;

/// <summary>
/// 场景/预制体过渡时传递的通用数据结构.
/// </summary>
public class SceneTransitionData
{
    /// <summary>
    /// 目标场景名称（如果是场景跳转）.
    /// </summary>
    public string targetScene;
    
    /// <summary>
    /// 生成预设（如果是预制体加载）.
    /// </summary>
    public PrefabSpawnPreset spawnPreset;
    
    /// <summary>
    /// 加载完成后的回调.
    /// </summary>
    public Action onSceneLoaded;
    
    /// <summary>
    /// 自定义数据（用于传递额外信息）.
    /// </summary>
    public Dictionary<string, object> customData = new Dictionary<string, object>();
}
