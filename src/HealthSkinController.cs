/*
 * Switches the Spine skins on a SkeletonMecanim object according to the health percent and feeds
 * the resulting skin names through a dedupe, merge and cache pipeline. UpdateHealth turns health
 * into a clamped percent, asks the config for crossed drop items and spawns each from a pool, then
 * rebuilds the active skin list. That list is the config's skins for the percent, plus names
 * forced visible by animation sources, minus names forced hidden, sorted ordinally. The list is
 * applied only when it differs from the last applied one. Multi-skin lists become a combined Skin
 * kept in an LRU cache, while bones and single skins are looked up through per-name caches.
 */
using UnityEngine;
using Spine.Unity;
using Spine;
using System.Collections.Generic;
using Unity.Collections;

/// <summary>
/// 根据怪物生命值百分比自动切换Skin组合的控制器
/// 使用前确保已安装Spine运行时（com.spine.runtime.unity）
/// </summary>
[RequireComponent(typeof(SkeletonMecanim))]
public class HealthSkinController : MonoBehaviour, IPoolable
{
    [Header("配置文件")]
    [SerializeField]
    private HealthSkinConfigSO configSO;

    /// <summary>
    /// Percent from the latest accepted UpdateHealth call, in the range 0 to 1; 1 until health is
    /// reported.
    /// </summary>
    [Header("调试信息")]
    [SerializeField][ReadOnly]
    private float currentHealthPercent = 1f;

    /// <summary>
    /// Percent before the latest UpdateHealth call, passed with currentHealthPercent to the
    /// config's drop lookup.
    /// </summary>
    [SerializeField][ReadOnly]
    private float previousHealthPercent = 1f;

    /// <summary>
    /// Inspector mirror of the last applied skin list, filled only while updateInspectorDebug is
    /// on.
    /// </summary>
    [ReadOnly]
    [SerializeField]
    private List<string> currentActiveSkins = new List<string>();
    /// <summary>
    /// Last sorted skin list passed to ApplySkinsInternal; UpdateSkinsByHealth compares against it
    /// to skip reapplying, and clearing it forces the next rebuild to apply.
    /// </summary>
    private readonly List<string> previousActiveSkins = new List<string>(8);

    [SerializeField]
    private bool updateInspectorDebug = true;

    /// <summary>
    /// -1 means no health has been recorded: ApplyCurrentSkinsWithOverrides then uses 100%, and
    /// RefreshSkinDisplay falls back to 100/100.
    /// </summary>
    [SerializeField]
    private int lastMaxHealth = -1;

    [SerializeField]
    private int lastCurrentHealth = -1;

    // 可复用的 HashSet 缓存，避免每次更新都分配新集合
    private readonly HashSet<string> reusableFinalSet = new HashSet<string>(16, System.StringComparer.Ordinal);
    /// <summary>
    /// Base plus forced-visible names collected before hidden names are removed; both sets use
    /// ordinal comparison, so names differing only in case stay distinct.
    /// </summary>
    private readonly HashSet<string> reusableTempSet = new HashSet<string>(8, System.StringComparer.Ordinal);
    // 预分配可复用的列表，避免每次 new List
    private readonly List<string> reusableFinalList = new List<string>(8);

    // 缓存 skin 查找结果（字符串 -> Spine.Skin 或 null）
    private readonly Dictionary<string, Spine.Skin> skinLookupCache = new Dictionary<string, Spine.Skin>(16, System.StringComparer.Ordinal);
    // 缓存骨骼查找结果
    private readonly Dictionary<string, Spine.Bone> boneLookupCache = new Dictionary<string, Spine.Bone>(16, System.StringComparer.Ordinal);
    // 缓存已构建的合并 Skin（key 为按字母序排列的合并键）
    private readonly Dictionary<string, Spine.Skin> combinedSkinCache = new Dictionary<string, Spine.Skin>(16, System.StringComparer.Ordinal);

    // Combined skin LRU 管理（双向链表 + 字典）
    private readonly LinkedList<string> combinedSkinLRUList = new LinkedList<string>();
    /// <summary>
    /// Maps each combined-skin key to its node in combinedSkinLRUList, whose head is the most
    /// recently used key and whose tail is evicted first.
    /// </summary>
    private readonly Dictionary<string, LinkedListNode<string>> combinedSkinLRUNodes = new Dictionary<string, LinkedListNode<string>>(16, System.StringComparer.Ordinal);
    [Header("对象池缓存保留设置")]
    [Tooltip("是否在对象回收时保留 skin 查找缓存和合并皮肤缓存（可提升复用性能，可能占用内存）")]
    [SerializeField]
    private bool preserveCachesOnPoolReturn = true;
    /// <summary>
    /// With the default 64, inserting a 65th distinct combination evicts the least recently used
    /// one; 0 or a negative value keeps every entry.
    /// </summary>
    [Tooltip("合并皮肤缓存的最大条目数（超过则按照 LRU 策略淘汰）。设为 0 则不限制。")]
    [SerializeField]
    private int maxCombinedSkinCacheEntries = 64;

    private SkeletonMecanim skeletonMecanim;
    private Spine.Skeleton skeleton;
    private Spine.Skin defaultSkin;

    // 将皮肤名称强制显示或强制隐藏的集合，key 为来源（例如动画状态的 instanceId ^ stateHash ^ layer）
    private readonly Dictionary<int, HashSet<string>> forcedVisibleBySource = new Dictionary<int, HashSet<string>>();
    /// <summary>
    /// Hidden names per source are removed after all visible names are merged, so hiding wins over
    /// showing even when another source shows the same name.
    /// </summary>
    private readonly Dictionary<int, HashSet<string>> forcedHiddenBySource = new Dictionary<int, HashSet<string>>();

    /// <summary>
    /// Set when an apply was requested before a skeleton existed; Update retries it each frame
    /// until EnsureSkeletonReady succeeds.
    /// </summary>
    private bool pendingApplyOverrides = false;

    /// <summary>
    /// Caches the SkeletonMecanim and its Skeleton and then applies skins once; without
    /// SkeletonMecanim the component disables itself, so Update never runs.
    /// </summary>
    private void Awake()
    {
        skeletonMecanim = GetComponent<SkeletonMecanim>();

        if (skeletonMecanim == null)
        {
            Debug.LogError($"[HealthSkinController] {gameObject.name} 未找到 SkeletonMecanim！");
            enabled = false;
            return;
        }

        // 先确保 skeleton 已初始化，再获取引用与 defaultSkin。
        if (skeletonMecanim.Skeleton == null)
        {
            // Builds the skeleton now so skeleton and defaultSkin below can be read in the same
            // call.
            skeletonMecanim.Initialize(true, false);
        }

        skeleton = skeletonMecanim.Skeleton;
        defaultSkin = skeleton?.Data?.DefaultSkin;

        if (configSO == null)
        {
            Debug.LogWarning($"[HealthSkinController] {gameObject.name} 未设置配置文件！");
        }

        // Applies the skins for full health (no health recorded yet) together with any overrides
        // that arrived earlier.
        ApplyCurrentSkinsWithOverrides();
    }

    /// <summary>
    /// Only does work for a deferred apply; health-driven updates come through UpdateHealth
    /// instead.
    /// </summary>
    private void Update()
    {
        if (pendingApplyOverrides && EnsureSkeletonReady())
        {
            pendingApplyOverrides = false;
            ApplyCurrentSkinsWithOverrides();
        }
    }

    /// <summary>
    /// Returns true once a skeleton exists, resolving the component and initializing it lazily;
    /// defaultSkin is refreshed together with skeleton so the empty-list path in ApplySkinsInternal
    /// sees a matching default.
    /// </summary>
    private bool EnsureSkeletonReady()
    {
        if (skeleton != null)
        {
            return true;
        }

        if (skeletonMecanim == null)
        {
            skeletonMecanim = GetComponent<SkeletonMecanim>();
        }

        if (skeletonMecanim == null)
        {
            return false;
        }

        if (skeletonMecanim.Skeleton == null)
        {
            skeletonMecanim.Initialize(true, false);
        }

        skeleton = skeletonMecanim.Skeleton;
        // 只有在 skeleton 初始化成功后才获取 defaultSkin
        defaultSkin = skeleton?.Data?.DefaultSkin;
        return skeleton != null;
    }

    /// <summary>
    /// ========== 实现 IPoolable 接口 ==========
    /// </summary>
    public void ResetForPoolReturn()
    {
        // Clears per-use state so a pooled object starts at full health with no animation
        // overrides and no remembered skin list.
        StopAllCoroutines();

        // 清空状态
        forcedVisibleBySource.Clear();
        forcedHiddenBySource.Clear();
        pendingApplyOverrides = false;

        previousActiveSkins.Clear();

        // 清空可复用的集合（避免内存泄漏）
        reusableFinalSet.Clear();
        reusableTempSet.Clear();
        reusableFinalList.Clear();

        currentActiveSkins.Clear();

        // 清理缓存（根据配置决定是否保留）
        if (!preserveCachesOnPoolReturn)
        {
            // Skin lookups and combined skins are dropped only when preserveCachesOnPoolReturn is
            // off; boneLookupCache below is always cleared.
            combinedSkinCache.Clear();
            combinedSkinLRUList.Clear();
            combinedSkinLRUNodes.Clear();
            skinLookupCache.Clear();
        }

        // 骨骼查找缓存一直清理
        boneLookupCache.Clear();

        // 重置血量
        lastMaxHealth = -1;
        // With both values at -1 the next UpdateHealth never matches the dedupe check, and
        // ApplyCurrentSkinsWithOverrides treats health as full.
        lastCurrentHealth = -1;
        previousHealthPercent = 1f;
        currentHealthPercent = 1f;
    }

    /// <summary>
    /// Clearing previousActiveSkins makes the following apply run even if the list equals the one
    /// shown before the object was pooled.
    /// </summary>
    public void InitAfterPoolGet()
    {
        pendingApplyOverrides = false;
        EnsureSkeletonReady();
        previousActiveSkins.Clear();
        ApplyCurrentSkinsWithOverrides();
    }

    public void OnPoolGet()
    {
        InitAfterPoolGet();
    }

    public void OnPoolReturn()
    {
        ResetForPoolReturn();
    }

    /// <summary>
    /// Empties every cache, including the ones ResetForPoolReturn may keep.
    /// </summary>
    public void OnPoolDestroy()
    {
        combinedSkinCache.Clear();
        combinedSkinLRUList.Clear();
        combinedSkinLRUNodes.Clear();
        skinLookupCache.Clear();
        boneLookupCache.Clear();
    }

    /// <summary>
    /// Returns true unconditionally, so the pool can take this component back at any time.
    /// </summary>
    public bool CanReturn()
    {
        return true;
    }

    /// <summary>
    /// 公开方法：外部系统更新生命值
    /// </summary>
    public void UpdateHealth(int currentHealth, int maxHealth)
    {
        // A zero or negative maximum is rejected before any state changes, which also keeps the
        // division below from dividing by zero.
        if (maxHealth <= 0)
        {
            Debug.LogWarning($"[HealthSkinController] {gameObject.name} 最大生命值无效: {maxHealth}");
            return;
        }

        // 避免重复计算，减少不必要的更新
        if (currentHealth == lastCurrentHealth && maxHealth == lastMaxHealth)
        {
            return;
        }
        // Identical (current, max) pairs return early above, so repeated calls with unchanged
        // values spawn no drops and rebuild no skins.
        lastCurrentHealth = currentHealth;
        lastMaxHealth = maxHealth;

        // 保存上一次的生命值百分比（用于判断是否中途跳过）
        previousHealthPercent = currentHealthPercent;

        // Example: 30 of 120 gives 0.25; overkill such as -10 of 120 clamps to 0, and 150 of 120
        // clamps to 1.
        float healthPercent = Mathf.Clamp01((float)currentHealth / maxHealth);
        currentHealthPercent = healthPercent;

        // 检查是否需要生成掉落物（中途跳过也会触发）
        CheckAndTriggerDropItems(previousHealthPercent, currentHealthPercent);

        // 应用皮肤
        UpdateSkinsByHealth(healthPercent);
    }

    /// <summary>
    /// 检查并触发掉落物生成（检查过去的阈值，支持中途跳过）
    /// </summary>
    private void CheckAndTriggerDropItems(float previousPercent, float currentPercent)
    {
        // Without configured drop items the config is not queried at all.
        if (configSO == null || configSO.dropItems == null || configSO.dropItems.Count == 0)
        {
            return;
        }

        // The config receives both the previous and current percent, and every item it returns is
        // spawned once in list order.
        List<DropItemConfig> triggeredDrops = configSO.GetTriggeredDropItems(previousPercent, currentPercent);

        if (triggeredDrops == null)
        {
            return;
        }

        foreach (DropItemConfig dropConfig in triggeredDrops)
        {
            SpawnDropItem(dropConfig);
        }
    }

    /// <summary>
    /// 生成掉落物（路径1：从对象池获取）
    /// </summary>
    private void SpawnDropItem(DropItemConfig dropConfig)
    {
        // Takes the instance from the named pool, places it at the bone linked to targetSkinName
        // (or the monster position) plus offset, and passes the monster's y for the ground height.
        if (dropConfig == null || string.IsNullOrEmpty(dropConfig.dropItemPoolName))
        {
            return;
        }

        // 获取掉落位置
        Vector2 dropPos = GetDropPosition(dropConfig.targetSkinName, dropConfig.positionOffset);

        // 获取怪物的y轴（用于计算地面）
        float monsterY = transform.position.y;

        // 从对象池获取掉落物对象
        GameObject dropObject = PoolHelper.Get(dropConfig.dropItemPoolName);

        // An empty pool or unknown pool name spawns nothing.
        if (dropObject == null)
        {
            return;
        }

        // 初始化掉落物
        ParticleDropItem dropItem = dropObject.GetComponent<ParticleDropItem>();
        if (dropItem != null)
        {
            dropItem.Initialize(dropPos, monsterY, dropConfig.dropSprite);
        }

        // Activated after Initialize so the item starts with its position and sprite already set;
        // objects without ParticleDropItem are still activated.
        dropObject.SetActive(true);
    }

    /// <summary>
    /// 获取掉落位置（根据骨骼名称和偏移）
    /// </summary>
    private Vector2 GetDropPosition(string skinName, Vector2 offset)
    {
        // Falls back to the transform position plus offset when there is no skeleton, no name, or
        // no matching bone.
        if (skeleton == null)
        {
            return (Vector2)transform.position + offset;
        }

        if (string.IsNullOrEmpty(skinName))
        {
            return (Vector2)transform.position + offset;
        }

        // 缓存查找结果以减少骨骼/槽位查找开销
        if (boneLookupCache.TryGetValue(skinName, out Spine.Bone cachedBone))
        {
            if (cachedBone != null)
            {
                return GetBoneWorldPosition(cachedBone) + offset;
            }
            else
            {
                return (Vector2)transform.position + offset;
            }
        }

        Spine.Bone bone = null;

        // 先尝试按 Slot 名称查找，再尝试按 Bone 名称查找；若仍然未找到，尝试通过 Skin 的第一个附件映射到 slot
        Spine.Slot slot = skeleton.FindSlot(skinName);
        if (slot != null)
        {
            bone = slot.Bone;
        }
        else
        {
            Spine.Bone foundBone = skeleton.FindBone(skinName);
            if (foundBone != null)
            {
                bone = foundBone;
            }
            else
            {
                Spine.Skin skin = skeleton.Data.FindSkin(skinName);
                if (skin != null)
                {
                    // Takes the bone of the slot used by the first attachment entry whose slot
                    // index is inside the skeleton's slot range.
                    foreach (Spine.Skin.SkinEntry entry in skin.Attachments)
                    {
                        int slotIndex = entry.SlotIndex;
                        // Entries whose slot index is outside the current skeleton's slots are
                        // skipped.
                        if (slotIndex >= 0 && slotIndex < skeleton.Slots.Count)
                        {
                            bone = skeleton.Slots.Items[slotIndex].Bone;
                            break;
                        }
                    }
                }
            }
        }

        // 缓存查找结果（包含 null）以避免重复查找
        boneLookupCache[skinName] = bone;

        // A cached null makes later calls with this name fall back to the transform position
        // without repeating the lookups, until boneLookupCache is cleared.
        if (bone != null)
        {
            return GetBoneWorldPosition(bone) + offset;
        }

        // 如果找不到骨骼，则返回怪物位置加偏移
        return (Vector2)transform.position + offset;
    }

    /// <summary>
    /// 获取骨骼在世界空间中的位置
    /// </summary>
    private Vector2 GetBoneWorldPosition(Spine.Bone bone)
    {
        // Returns the origin rather than the monster position for a null bone.
        if (bone == null)
        {
            return Vector2.zero;
        }

        // 将骨骼的本地坐标转换到世界坐标
        Vector3 localPos = new Vector3(bone.WorldX, bone.WorldY, 0);
        // Bone.WorldX and WorldY are relative to the skeleton's component, so TransformPoint maps
        // them into scene space, applying its position, rotation and scale; z is dropped.
        Vector3 worldPos = skeletonMecanim.transform.TransformPoint(localPos);
        return new Vector2(worldPos.x, worldPos.y);
    }

    /// <summary>
    /// 强制刷新当前的 Skin 显示
    /// </summary>
    [ContextMenu("刷新Skin显示")]
    public void RefreshSkinDisplay()
    {
        // 清除 previous 状态以触发完整应用
        previousActiveSkins.Clear();

        // 可选清空缓存
        if (!preserveCachesOnPoolReturn)
        {
            combinedSkinCache.Clear();
            combinedSkinLRUList.Clear();
            combinedSkinLRUNodes.Clear();
            skinLookupCache.Clear();
        }

        // 若已记录最后一次血量，则基于此血量重新计算
        if (lastMaxHealth > 0)
        {
            // Setting lastCurrentHealth to -1 defeats the dedupe check in UpdateHealth, so the
            // recorded health is recomputed and the skins rebuilt.
            int health = lastCurrentHealth;
            lastCurrentHealth = -1;
            UpdateHealth(health, lastMaxHealth);
        }
        else
        {
            // With no recorded health, 100 of 100 gives percent 1 and records those values as the
            // last health.
            UpdateHealth(100, 100);
        }
    }

    /// <summary>
    /// 重新初始化掉落状态（追踪器状态重置）
    /// </summary>
    [ContextMenu("重置掉落状态")]
    public void ResetDropStates()
    {
        // Resetting both percents to 1 makes the next UpdateHealth compare its percent against
        // full health.
        previousHealthPercent = 1f;
        currentHealthPercent = 1f;

        // 清理缓存以避免残留引用
        skinLookupCache.Clear();
        boneLookupCache.Clear();
    }

    /// <summary>
    /// 设置来自动画状态的强制可见或强制隐藏的皮肤集合
    /// sourceKey 用于区分来源（例如 animator instanceid ^ stateHash ^ layer）
    /// </summary>
    public void SetStateSkinVisibilityOverride(int sourceKey, IEnumerable<string> skins, bool visible)
    {
        // A null list removes this source's override from both dictionaries, then applies now or
        // defers until a skeleton exists.
        if (skins == null)
        {
            forcedVisibleBySource.Remove(sourceKey);
            forcedHiddenBySource.Remove(sourceKey);
            if (EnsureSkeletonReady())
            {
                ApplyCurrentSkinsWithOverrides();
                return;
            }
            pendingApplyOverrides = true;
            return;
        }

        // The names are copied into a new set, so later changes to the caller's list do not affect
        // the stored override; null and empty names are dropped.
        HashSet<string> skinSet = new HashSet<string>(System.StringComparer.Ordinal);
        foreach (string s in skins)
        {
            if (string.IsNullOrEmpty(s))
            {
                continue;
            }
            skinSet.Add(s);
        }

        // A list with no usable names acts like null and removes the source's override.
        if (skinSet.Count == 0)
        {
            forcedVisibleBySource.Remove(sourceKey);
            forcedHiddenBySource.Remove(sourceKey);
        }
        else
        {
            // A source is kept in only one dictionary, so a second call with the other visibility
            // replaces the first.
            if (visible)
            {
                forcedVisibleBySource[sourceKey] = skinSet;
                forcedHiddenBySource.Remove(sourceKey);
            }
            else
            {
                forcedHiddenBySource[sourceKey] = skinSet;
                forcedVisibleBySource.Remove(sourceKey);
            }
        }

        // Reapplies immediately when possible; otherwise Update applies once the skeleton is
        // ready.
        if (EnsureSkeletonReady())
        {
            ApplyCurrentSkinsWithOverrides();
            return;
        }
        pendingApplyOverrides = true;
    }

    /// <summary>
    /// 清除来自某个 source 的覆盖（当动画状态退出时调用）
    /// </summary>
    public void ClearStateOverride(int sourceKey)
    {
        // Removes this source's override from either dictionary; unknown keys cause no apply.
        bool removed = false;
        if (forcedVisibleBySource.Remove(sourceKey))
        {
            removed = true;
        }
        if (forcedHiddenBySource.Remove(sourceKey))
        {
            removed = true;
        }

        // Reapplies only if an override was actually removed.
        if (removed)
        {
            if (EnsureSkeletonReady())
            {
                ApplyCurrentSkinsWithOverrides();
                return;
            }
            pendingApplyOverrides = true;
        }
    }

    private void ApplyCurrentSkinsWithOverrides()
    {
        if (!EnsureSkeletonReady())
        {
            pendingApplyOverrides = true;
            return;
        }

        // Recomputes the skins from the stored percent so overrides are merged in without a health
        // change.
        float percent = currentHealthPercent;

        // No recorded health (such as -1 after pool return) means full health is used.
        if (lastMaxHealth <= 0)
        {
            percent = 1f;
        }

        UpdateSkinsByHealth(percent);
    }

    /// <summary>
    /// 根据当前健康的百分比更新应激活的Skin列表（合并来自配置与动画覆盖）
    /// </summary>
    private void UpdateSkinsByHealth(float healthPercent)
    {
        // Without configs nothing is applied, not even the animation overrides.
        if (configSO == null || configSO.configs == null || configSO.configs.Count == 0)
        {
            return;
        }

        // 重用为合并集合避免分配
        reusableFinalSet.Clear();
        reusableTempSet.Clear();
        reusableFinalList.Clear();

        // 先加上配置中的 skins（直接遍历返回的列表，避免复制）
        List<string> baseList = configSO.GetActiveSkins(healthPercent);
        // Null and empty names from the config are ignored.
        if (baseList != null)
        {
            foreach (string s in baseList)
            {
                if (string.IsNullOrEmpty(s))
                {
                    continue;
                }
                reusableTempSet.Add(s);
            }
        }

        // 合并所有来源的强制可见集合
        foreach (KeyValuePair<int, HashSet<string>> kv in forcedVisibleBySource)
        {
            foreach (string s in kv.Value)
            {
                if (string.IsNullOrEmpty(s))
                {
                    continue;
                }
                reusableTempSet.Add(s);
            }
        }

        // 将 reusableTempSet（基础 + 动画强制可见）转入 reusableFinalSet
        foreach (string s in reusableTempSet)
        {
            reusableFinalSet.Add(s);
        }

        // 移除所有强制隐藏集合中的项（无论来自何种来源）
        foreach (KeyValuePair<int, HashSet<string>> kv in forcedHiddenBySource)
        {
            // Example: config gives {body, crack}, one source forces {helmet} visible and another
            // hides {crack}, so the final set is {body, helmet}.
            foreach (string s in kv.Value)
            {
                reusableFinalSet.Remove(s);
            }
        }

        // reusableFinalSet 已经为去重的最终集合，填充到 reusableFinalList 并排序
        reusableFinalList.AddRange(reusableFinalSet);

        // Ordinal sorting makes the list, the comparison below and the combined-skin key
        // independent of set iteration order.
        reusableFinalList.Sort(System.StringComparer.Ordinal);

        // 比较是否与上一次一致（基于最终 reusableFinalList）
        bool same = false;
        // An empty previous list never counts as the same, so an empty result is applied every
        // time, and so is the first list after previousActiveSkins is cleared.
        if (reusableFinalList.Count == previousActiveSkins.Count && previousActiveSkins.Count > 0)
        {
            same = true;
            for (int i = 0; i < reusableFinalList.Count; i++)
            {
                if (!string.Equals(reusableFinalList[i], previousActiveSkins[i], System.StringComparison.Ordinal))
                {
                    same = false;
                    break;
                }
            }
        }

        if (same)
        {
            return;
        }

        // 保存 previousActiveSkins 的拷贝以便进行下一次比较
        previousActiveSkins.Clear();
        // previousActiveSkins now holds a copy of the sorted list; the reusable list is cleared
        // and refilled on the next call.
        previousActiveSkins.AddRange(reusableFinalList);

        // The stored copy is passed rather than reusableFinalList, so a later rebuild does not
        // change the list being applied.
        ApplySkinsInternal(previousActiveSkins);
    }

    /// <summary>
    /// 内部：应用Skin到Skeleton（支持单或多skin）
    /// </summary>
    private void ApplySkinsInternal(IList<string> skinNames)
    {
        // Sets the skeleton's skin from a name list: none gives the default skin, one gives that
        // skin directly, and several give a combined skin from combinedSkinCache.
        if (skeleton == null)
        {
            return;
        }

        // Inspector debug 列表仅在启用时填充
        if (updateInspectorDebug)
        {
            // The inspector list is rewritten only when its count or an element differs from the
            // new names.
            bool changed = currentActiveSkins.Count != skinNames.Count;
            if (!changed)
            {
                for (int i = 0; i < skinNames.Count; i++)
                {
                    if (currentActiveSkins[i] != skinNames[i])
                    {
                        changed = true;
                        break;
                    }
                }
            }

            if (changed)
            {
                currentActiveSkins.Clear();
                foreach (string n in skinNames)
                {
                    currentActiveSkins.Add(n);
                }
            }
        }

        // 若没有任何skin
        if (skinNames == null || skinNames.Count == 0)
        {
            // With no names the data's default skin is restored, or no skin when the data has
            // none.
            if (defaultSkin != null)
            {
                skeleton.SetSkin(defaultSkin);
            }
            else
            {
                skeleton.SetSkin((Spine.Skin)null);
            }

            // Resets slots to setup pose so attachments come from the newly set skin.
            skeleton.SetSlotsToSetupPose();
            return;
        }

        // 仅有1个直接设置（带缓存）
        if (skinNames.Count == 1)
        {
            // A missing single skin logs a warning and leaves the current skin unchanged.
            Spine.Skin skin = GetSkinByNameCached(skinNames[0]);
            if (skin != null)
            {
                skeleton.SetSkin(skin);
                skeleton.SetSlotsToSetupPose();
            }
            else
            {
                Debug.LogWarning($"[HealthSkinController] 未找到Skin: {skinNames[0]}");
            }

            return;
        }

        // 多个skin组合 -> 构建合并Skin（构建一次后缓存以提升性能）
        string combinedKey = string.Join("|", skinNames);

        // Attempt cache lookup
        if (!combinedSkinCache.TryGetValue(combinedKey, out Spine.Skin combinedSkin))
        {
            // Create a concise, deterministic skin name to reduce path length impact
            string combinedSkinName = $"health-combined-{ComputeShortHash(combinedKey)}";
            // The cache key is the names joined by "|", for example [arm, helmet] gives
            // "arm|helmet"; only the new Skin's name uses the hash, so lookups rely on the full
            // key.
            combinedSkin = new Spine.Skin(combinedSkinName);

            // Skins are added in list order; missing names are logged and skipped, and the partial
            // result is still cached under the full key.
            foreach (string name in skinNames)
            {
                Spine.Skin s = GetSkinByNameCached(name);
                if (s != null)
                {
                    combinedSkin.AddSkin(s);
                }
                else
                {
                    Debug.LogWarning($"[HealthSkinController] 未找到Skin: {name}");
                }
            }

            // 使用带 LRU 逻辑的方法将合并结果存入缓存（按需淘汰旧项）
            AddCombinedSkinToCache(combinedKey, combinedSkin);
        }
        else
        {
            // 触碰缓存项以将其标记为为最近使用（LRU 管理）
            TouchCombinedSkinKey(combinedKey);
        }

        // A cached combined skin is set again as the same Skin instance.
        skeleton.SetSkin(combinedSkin);
        skeleton.SetSlotsToSetupPose();
    }

    /// <summary>
    /// 将合并的 Skin 添加到缓存并做 LRU 管理（超过最大条目数时淘汰最久未使用的条目）
    /// </summary>
    private void AddCombinedSkinToCache(string key, Spine.Skin skin)
    {
        // Stores the skin, moves its key to the LRU head and evicts at most one tail entry per
        // call.
        if (string.IsNullOrEmpty(key) || skin == null)
        {
            return;
        }

        // 如果已经存在相同 key，替换并更新 LRU
        combinedSkinCache[key] = skin;

        if (combinedSkinLRUNodes.TryGetValue(key, out LinkedListNode<string> oldNode))
        {
            combinedSkinLRUList.Remove(oldNode);
            combinedSkinLRUNodes.Remove(key);
        }

        // The head of the list is the most recently used key.
        LinkedListNode<string> node = combinedSkinLRUList.AddFirst(key);
        combinedSkinLRUNodes[key] = node;

        // 如果超出上限，淘汰旧项
        if (maxCombinedSkinCacheEntries > 0 && combinedSkinCache.Count > maxCombinedSkinCacheEntries)
        {
            // The tail is the least recently used key; only one entry is removed per insert.
            LinkedListNode<string> last = combinedSkinLRUList.Last;
            if (last != null)
            {
                string evictKey = last.Value;
                combinedSkinLRUList.RemoveLast();
                combinedSkinLRUNodes.Remove(evictKey);

                // Keeps combinedSkinCache in step with the LRU list and node map.
                if (combinedSkinCache.TryGetValue(evictKey, out _))
                {
                    combinedSkinCache.Remove(evictKey);
                }
            }
        }
    }

    /// <summary>
    /// 当使用缓存项时将其标记为最近使用（若存在）
    /// </summary>
    private void TouchCombinedSkinKey(string key)
    {
        // Moves an existing key to the LRU head; keys not tracked in combinedSkinLRUNodes are
        // ignored.
        if (string.IsNullOrEmpty(key))
        {
            return;
        }

        // LinkedListNode instances are not reused after removal, so a new node is stored for the
        // key.
        if (combinedSkinLRUNodes.TryGetValue(key, out LinkedListNode<string> node))
        {
            combinedSkinLRUList.Remove(node);
            LinkedListNode<string> newNode = combinedSkinLRUList.AddFirst(key);
            combinedSkinLRUNodes[key] = newNode;
        }
    }

    /// <summary>
    /// 使用缓存查找 skin（减少每帧的字典查找成本）
    /// </summary>
    private Spine.Skin GetSkinByNameCached(string name)
    {
        // Null and empty names return null without touching the cache.
        if (string.IsNullOrEmpty(name))
        {
            return null;
        }

        if (skinLookupCache.TryGetValue(name, out Spine.Skin cached))
        {
            return cached;
        }

        // The result is stored even when null, so a name that was missing is not searched again
        // until skinLookupCache is cleared.
        Spine.Skin found = skeleton?.Data?.FindSkin(name);
        skinLookupCache[name] = found; // 可能为 null（这和 FindSkin 的行为相同）
        return found;
    }

    /// <summary>
    /// 编辑器用：直接应用指定skin组合（不进入play模式也可预览）
    /// </summary>
    public void EditorApplySkins(List<string> skinNames)
    {
        // Applies a list without the health or override pipeline; combined skins are rebuilt, but
        // skinLookupCache is kept.
        if (skeletonMecanim == null)
        {
            skeletonMecanim = GetComponent<SkeletonMecanim>();
        }

        // 确保有 skeleton，避免因为 skeleton 未初始化导致 early return
        if (skeletonMecanim != null && skeletonMecanim.Skeleton == null)
        {
            skeletonMecanim.Initialize(true, false);
        }

        skeleton = skeletonMecanim?.Skeleton;

        if (skeleton != null)
        {
            // 清除 previous 状态以允许显示立即应用
            previousActiveSkins.Clear();
            combinedSkinCache.Clear();
            combinedSkinLRUList.Clear();
            combinedSkinLRUNodes.Clear();

            // The list is used as given, without sorting, so its order decides the combined key
            // and the order in which skins are added.
            ApplySkinsInternal(skinNames);
        }
    }

    /// <summary>
    /// 编辑器用：应用>单个<皮肤（直接设置为Skin实例，避免创建合并Skin）
    /// </summary>
    public void EditorApplySingleSkin(string skinName)
    {
        // Sets one skin by name straight from the skeleton data, bypassing every cache; an unknown
        // name changes nothing.
        if (skeletonMecanim == null)
        {
            skeletonMecanim = GetComponent<SkeletonMecanim>();
        }

        if (skeletonMecanim != null && skeletonMecanim.Skeleton == null)
        {
            skeletonMecanim.Initialize(true, false);
        }

        skeleton = skeletonMecanim?.Skeleton;

        if (skeleton != null)
        {
            // Uses FindSkin directly, so skinLookupCache stays unchanged.
            Spine.Skin skin = skeleton.Data.FindSkin(skinName);
            if (skin != null)
            {
                skeleton.SetSkin(skin);
                skeleton.SetSlotsToSetupPose();

                if (updateInspectorDebug)
                {
                    currentActiveSkins.Clear();
                    currentActiveSkins.Add(skinName);
                }
            }
        }
    }

    /// <summary>
    /// 运行时改变配置
    /// </summary>
    public void SetConfigSO(HealthSkinConfigSO config)
    {
        // Swaps the config, clears every lookup and combined-skin cache, resets drop tracking and
        // recomputes the skins from the last recorded health.
        configSO = config;
        // 清除 previous 状态和缓存以强制重新应用
        previousActiveSkins.Clear();
        skinLookupCache.Clear();
        combinedSkinCache.Clear();
        combinedSkinLRUList.Clear();
        combinedSkinLRUNodes.Clear();
        boneLookupCache.Clear();

        // 重置掉落状态
        ResetDropStates();

        // Because ResetDropStates set the previous percent to 1, this recomputation treats the
        // recorded health as a move from full health.
        RefreshSkinDisplay();
    }

    public HealthSkinConfigSO GetConfigSO()
    {
        return configSO;
    }

    /// <summary>
    /// Resolves SkeletonMecanim lazily, so it can be called before Awake.
    /// </summary>
    public SkeletonMecanim GetSkeletonMecanim()
    {
        if (skeletonMecanim == null)
        {
            skeletonMecanim = GetComponent<SkeletonMecanim>();
        }

        return skeletonMecanim;
    }

    /// <summary>
    /// 计算输入字符串的短 FNV-1a 哈希（返回 16 进制字符串）。
    /// 用于生成合并皮肤的短且确定性的名称
    /// </summary>
    private static string ComputeShortHash(string input)
    {
        // An empty input returns "0" instead of hashing.
        if (string.IsNullOrEmpty(input))
        {
            return "0";
        }

        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(input);
        // 64-bit FNV-1a offset basis and prime; each UTF-8 byte is XORed in and then multiplied,
        // wrapping on overflow.
        ulong hash = 14695981039346656037UL;
        const ulong prime = 1099511628211UL;

        foreach (byte b in bytes)
        {
            hash ^= b;
            hash *= prime;
        }

        // Always 16 uppercase hex digits, zero-padded.
        return hash.ToString("X16");
    }
}
