/*
 * Keeps a list of SunConfigSO assets and looks them up by type, name or pool name with linear
 * scans that skip null entries. The static Instance is borrowed lazily from the database assigned
 * on SunManager.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 阳光数据库，负责统一管理 SunConfigSO。
/// </summary>
[CreateAssetMenu(fileName = "SunDatabase", menuName = "Sun/SunDatabase")]
public class SunDatabaseSO : ScriptableObject
{
    private static SunDatabaseSO _instance;

    public static SunDatabaseSO Instance
    {
        get
        {
            if (_instance == null)
            {
                // While the cached field is null, each access reads
                // SunManager.Instance.sunDatabase again, so the cache fills once the manager has a
                // database assigned.
                _instance = SunManager.Instance.sunDatabase;
            }
            return _instance;
        }
    }

    public List<SunConfigSO> suns = new List<SunConfigSO>();

    public void AddIfMissing(SunConfigSO so)
    {
        if (so == null)
        {
            return;
        }

        // Rejects duplicates, so a config appears at most once when added through this method.
        if (!suns.Contains(so))
        {
            suns.Add(so);
        }
    }

    public void Remove(SunConfigSO so)
    {
        if (so == null)
        {
            return;
        }

        if (suns.Contains(so))
        {
            suns.Remove(so);
        }
    }

    /// <summary>
    /// Returns the first match in list order, so when several configs share a type, only the
    /// earliest is ever found here.
    /// </summary>
    public SunConfigSO FindBySunType(SunType sunType)
    {
        if (suns == null || suns.Count == 0)
        {
            return null;
        }

        foreach (var sun in suns)
        {
            if (sun != null && sun.sunType == sunType)
            {
                return sun;
            }
        }

        return null;
    }

    public List<SunConfigSO> FindAllBySunType(SunType sunType)
    {
        // Always returns a new list, empty when nothing matches, so callers never need a null
        // check.
        List<SunConfigSO> results = new List<SunConfigSO>();
        
        if (suns == null || suns.Count == 0)
        {
            return results;
        }

        foreach (var sun in suns)
        {
            if (sun != null && sun.sunType == sunType)
            {
                results.Add(sun);
            }
        }

        return results;
    }

    public SunConfigSO FindByName(string sunName)
    {
        // A null or empty name returns null without scanning, even if a config has an empty
        // sunName.
        if (string.IsNullOrEmpty(sunName) || suns == null || suns.Count == 0)
        {
            return null;
        }

        foreach (var sun in suns)
        {
            if (sun != null && sun.sunName == sunName)
            {
                return sun;
            }
        }

        return null;
    }

    public SunConfigSO FindByPoolName(string poolName)
    {
        if (string.IsNullOrEmpty(poolName) || suns == null || suns.Count == 0)
        {
            return null;
        }

        foreach (var sun in suns)
        {
            if (sun != null && sun.poolName == poolName)
            {
                return sun;
            }
        }

        return null;
    }
}
