/*
 * Holds a serialized list of ShieldSO assets and answers lookups by shield type and by pool name
 * through two dictionaries built from that list. OnEnable builds them, and each lookup first
 * rebuilds them if they are still null, so queries also work before OnEnable has run.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 护盾配置数据库：管理可用护盾配置，供掉落/拾取匹配
/// </summary>
[CreateAssetMenu(fileName = "ShieldSODatabase", menuName = "护盾/ShieldSODatabase")]
public class ShieldSODatabase : ScriptableObject
{
    [Tooltip("把项目中所有的 ShieldSO 放到这里（编辑器中维护）")]
    [SerializeField] private List<ShieldSO> shieldSOs = new List<ShieldSO>();

    // 运行时缓存：加速查询
    private Dictionary<ShieldType, ShieldSO> typeIndex;
    /// <summary>
    /// Pool-name keys are trimmed and compared ignoring case, so " Fire " and "fire" find the same
    /// entry.
    /// </summary>
    private Dictionary<string, ShieldSO> poolNameIndex;

    private void OnEnable()
    {
        RebuildIndexes();
    }

    private void RebuildIndexes()
    {
        typeIndex = new Dictionary<ShieldType, ShieldSO>();
        poolNameIndex = new Dictionary<string, ShieldSO>(System.StringComparer.OrdinalIgnoreCase);

        if (shieldSOs == null) return;

        for (int i = 0; i < shieldSOs.Count; i++)
        {
            var so = shieldSOs[i];
            if (so == null) continue;

            // 按类型建立索引（如果重复则优先选择优先级高的）
            if (typeIndex.TryGetValue(so.shieldType, out var existing))
            {
                // A strictly higher priority replaces the stored entry, so priorities 1 then 3
                // keep the later asset, while 2 then 2 keep the earlier one.
                if (so.priority > existing.priority)
                {
                    typeIndex[so.shieldType] = so;
                }
            }
            else
            {
                typeIndex[so.shieldType] = so;
            }

            // 按池名建立索引（忽略大小写）
            var poolKey = (so.poolName ?? "").Trim();
            // Blank names are skipped, and for a repeated pool name the first entry in the list
            // wins whatever its priority.
            if (!string.IsNullOrEmpty(poolKey) && !poolNameIndex.ContainsKey(poolKey))
            {
                poolNameIndex[poolKey] = so;
            }
        }
    }

    public ShieldSO GetByType(ShieldType type)
    {
        if (typeIndex == null) RebuildIndexes();
        return typeIndex != null && typeIndex.TryGetValue(type, out var so) ? so : null;
    }

    public ShieldSO GetByPoolName(string poolName)
    {
        if (poolNameIndex == null) RebuildIndexes();
        if (string.IsNullOrWhiteSpace(poolName)) return null;

        return poolNameIndex != null && poolNameIndex.TryGetValue(poolName.Trim(), out var so) ? so : null;
    }

    public bool ContainsType(ShieldType type)
    {
        if (typeIndex == null) RebuildIndexes();
        return typeIndex != null && typeIndex.ContainsKey(type);
    }

    public IReadOnlyList<ShieldSO> GetAll()
    {
        // Returns the serialized list itself, null slots included, so callers see later edits to
        // it.
        return shieldSOs;
    }

    public Dictionary<ShieldType, ShieldSO> GetTypeIndexSnapshot()
    {
        if (typeIndex == null) RebuildIndexes();
        // Returns a new dictionary, so callers can change it without touching the index.
        return new Dictionary<ShieldType, ShieldSO>(typeIndex ?? new Dictionary<ShieldType, ShieldSO>());
    }
}
