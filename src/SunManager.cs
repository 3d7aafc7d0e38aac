/*
 * Spawns suns from object pools. A SunType is resolved to its first matching config, and an
 * instance is taken from the pool named by the config. The instance is then positioned, bound to
 * the config, given its pop animation and activated. Every failure logs an error and returns null
 * instead of throwing.
 */
using UnityEngine;

/// <summary>
/// 阳光管理器，统一管理所有阳光的生成和配置
/// </summary>
public class SunManager : Singleton<SunManager>
{
    [SerializeField] private string sunLayerName = "Sun";
    
    [Header("引用")]
    public SunDatabaseSO sunDatabase;
    
    /// <summary>
    /// 通过 SunType 生成阳光（仅需要传入 SunType 和位置）
    /// </summary>
    public GameObject CreateSun(SunType sunType, Vector3 position)
    {
        if (sunDatabase == null)
        {
            Debug.LogError("[SunManager] sunDatabase 未设置！");
            return null;
        }

        // FindBySunType returns the first config of the type, so only that one is spawned when
        // several share a type.
        SunConfigSO config = sunDatabase.FindBySunType(sunType);
        
        if (config == null)
        {
            Debug.LogError($"[SunManager] 未找到类型为 {sunType} 的阳光配置！");
            return null;
        }

        return CreateSun(config, position);
    }

    /// <summary>
    /// 通过 SunConfigSO 生成阳光
    /// </summary>
    public GameObject CreateSun(SunConfigSO config, Vector3 position)
    {
        if (config == null)
        {
            Debug.LogError("[SunManager] 阳光配置为 null！");
            return null;
        }

        if (string.IsNullOrEmpty(config.poolName))
        {
            Debug.LogError($"[SunManager] 阳光配置 {config.sunName} 的对象池名称为空！");
            return null;
        }

        GameObject sunObj = PoolHelper.Get(config.poolName);
        if (sunObj == null)
        {
            Debug.LogError($"[SunManager] 无法从对象池 {config.poolName} 获取阳光对象！");
            return null;
        }

        // The position must be set before PlayPopAnimation, which starts its arc from
        // transform.position.
        sunObj.transform.position = position;

        Sun sun = sunObj.GetComponent<Sun>();
        if (sun != null)
        {
            sun.Initialize(config);
        }
        else
        {
            Debug.LogWarning($"[SunManager] 阳光对象 {sunObj.name} 没有 Sun 组件！");
        }

        // 播放生成动画
        if (sun != null)
        {
            // Starts the pop only when a Sun component exists; an object without one is still
            // activated and returned.
            sun.PlayPopAnimation(position);
        }

        // Activation comes last, after the config is bound and the pop sequence is built.
        sunObj.SetActive(true);
        return sunObj;
    }

    /// <summary>
    /// 设置阳光层名称
    /// </summary>
    public void SetSunLayerName(string layerName)
    {
        sunLayerName = layerName;
    }

    /// <summary>
    /// 调试：生成指定类型的阳光
    /// </summary>
    [DebugCommand("sun/spawn", "在指定位置生成阳光。用法: sun/spawn <SunType> <x> <y> <z>")]
    public void DebugSpawnSun(string sunTypeStr, float x, float y, float z)
    {
        // Parsing ignores case, so "normal" matches SunType.Normal; Enum.TryParse also accepts
        // numeric strings such as "0".
        if (System.Enum.TryParse<SunType>(sunTypeStr, true, out SunType sunType))
        {
            Vector3 pos = new Vector3(x, y, z);
            var sun = CreateSun(sunType, pos);
            if (sun != null)
            {
                Singleton<DebugConsole>.Instance.Log($"已在 {pos} 生成 {sunType} 类型的阳光");
            }
        }
        else
        {
            Singleton<DebugConsole>.Instance.Log($"无效的 SunType: {sunTypeStr}");
        }
    }
}
