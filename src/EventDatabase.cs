/*
 * Keeps a list of event entries as a Unity asset and picks events at random by weight, lowering
 * the odds of events that ran recently. Queries first narrow the entries through
 * GetAvailableEvents, which checks the unlock flag, player level, weight and the event's own
 * trigger test. The random methods then pass that list to GetRandomWeightedEventWithHistory, which
 * scales each weight by how far back the event sits in the session history. That history is an
 * in-memory list that only RecordEventToHistory fills, so callers must record each event they run
 * for the repeat penalty to apply. The management methods add, remove and edit entries, checking
 * ids and duplicate assets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "EventDatabase", menuName = "事件/Event Database")]
public class EventDatabase : ScriptableObject
{
    /// <summary>
    /// Cached asset. It stays null until the Instance getter finds one, and the getter tries again
    /// on every access while it is still null.
    /// </summary>
    private static EventDatabase instance;
    public static EventDatabase Instance
    {
        get
        {
            if(instance == null)
            {
                // Taken from the EventManager singleton's reference, so EventManager.Instance must
                // exist the first time this getter runs.
                instance = EventManager.Instance.eventDatabase;
                if(instance == null)
                {
                    Debug.LogWarning("[EventDatabase] EventDatabase not found in Resources folder!");
                }
            }
            return instance;
        }
    }
    
    [Header("事件数据")]
    [SerializeField] private List<EventEntry> events = new List<EventEntry>();
    
    [Header("数据库设置")]
    [SerializeField] private bool autoGenerateIds = true;
    
    [Header("历史追踪设置")]
    [SerializeField] private int maxHistorySize = 10; // 最大历史记录长度
    [SerializeField] private float recentEventWeightMultiplier = 0.1f;
    /// <summary>
    /// Indexed by history position. With these defaults an event one step back keeps 0.3 of its
    /// weight and one four steps back keeps 0.85. Position 0 is handled before the curve is read,
    /// and positions past the end use 1.0.
    /// </summary>
    [SerializeField] private float[] historyWeightCurve = new float[] { 0.15f, 0.3f, 0.5f, 0.7f, 0.85f }; // 历史权重曲线（从最近到久远）
    
    // 游戏会话期间的事件历史
    private List<string> sessionEventHistory = new List<string>();
    
    /// <summary>
    /// One database row: it links an id to its EventSO, plus the filters and weight that
    /// GetAvailableEvents and the random pickers read.
    /// </summary>
    [Serializable]
    public class EventEntry
    {
        [Header("基本信息")]
        public string eventId;
        public EventSO eventSO;
        
        [Header("分类信息")]
        public EventCategory category;
        public EventRarity rarity;
        
        [Header("条件限制")]
        public int minLevel;
        [TextArea(2, 4)]
        [Header("描述")]
        public string description;
        /// <summary>
        /// Inclusive upper bound, paired with minLevel in GetAvailableEvents. A player at level 999
        /// still qualifies; level 1000 does not.
        /// </summary>
        public int maxLevel = 999;
        /// <summary>
        /// Entries with this set to false are dropped by GetAvailableEvents, so they are never
        /// picked.
        /// </summary>
        public bool isUnlocked = true;
        
        [Header("权重和概率")]
        [Range(0f, 100f)]
        public float weight = 1f;
        
        [Header("标签")]
        public List<string> tags = new List<string>();
    }
    
    #region 会话历史追踪
    
    /// <summary>
    /// 记录事件到当前会话历史
    /// </summary>
    /// <param name="eventId">事件ID</param>
    public void RecordEventToHistory(string eventId)
    {
        // Blank ids return early, so they never take up a history slot.
        if(string.IsNullOrEmpty(eventId)) return;
        
        // 添加到历史记录
        sessionEventHistory.Add(eventId);
        
        // 限制历史记录长度
        if(sessionEventHistory.Count > maxHistorySize)
        {
            // Each call adds exactly one id, so removing one here keeps the count at or below
            // maxHistorySize.
            sessionEventHistory.RemoveAt(0); // 移除最旧的记录
        }
        
        Debug.Log($"[EventDatabase] 记录事件: {eventId}，历史长度: {sessionEventHistory.Count}");
    }

    /// <summary>
    /// 清空事件历史（用于重置）
    /// </summary>
    public void ClearEventHistory()
    {
        sessionEventHistory.Clear();
        Debug.Log("[EventDatabase] 事件历史已清空");
    }

    /// <summary>
    /// 获取事件在历史记录中的位置（0=最近，1=次近，以此类推）
    /// </summary>
    private int GetEventPositionInHistory(string eventId)
    {
        // Scans from the newest end so a repeated id reports its most recent occurrence. For
        // history [A, B, A, C], A is found at index 2 and gets position 4 - 1 - 2 = 1.
        for(int i = sessionEventHistory.Count - 1; i >= 0; i--)
        {
            if (sessionEventHistory[i] == eventId)
            {
                return sessionEventHistory.Count - 1 - i; // 0=最近, 1=次近, ...
            }
        }
        return -1; // 不在历史记录中
    }

    /// <summary>
    /// 获取上一个事件的ID（最近的一个）
    /// </summary>
    public string GetLastEventId()
    {
        if(sessionEventHistory.Count > 0)
        {
            // The newest id sits at the end because RecordEventToHistory appends.
            return sessionEventHistory[sessionEventHistory.Count - 1];
        }
        return null;
    }
    
    #endregion
    
    #region 动态权重计算
    
    /// <summary>
    /// 根据事件历史位置计算动态权重
    /// </summary>
    private float CalculateDynamicWeight(EventEntry entry)
    {
        float baseWeight = entry.weight;
        // A non-positive base weight returns 0, so the caller leaves the entry out of the draw.
        if (baseWeight <= 0) return 0;

        int positionInHistory = GetEventPositionInHistory(entry.eventId);
        
        if(positionInHistory < 0)
        {
            // 不在历史记录中，保持原始权重
            return baseWeight;
        }
        
        // 如果是最近的事件（position = 0），权重设为0，禁止连续
        if(positionInHistory == 0)
        {
            Debug.Log($"[EventDatabase] 事件 {entry.eventId} 是上一个事件，权重设为0（禁止连续）");
            // Returning 0 excludes the previous event from the weighted draw. If that leaves
            // nothing, the caller's fallback still excludes it.
            return 0f;
        }
        
        // 根据历史位置应用权重曲线 (从1次前开始使用曲线值)
        float multiplier;
        if(positionInHistory < historyWeightCurve.Length)
        {
            // With the default curve, a base weight of 10 at position 2 gives 10 x 0.5 = 5. At
            // position 6, beyond the five curve entries, it stays 10.
            multiplier = historyWeightCurve[positionInHistory];
        }
        else
        {
            multiplier = 1.0f; // 超出曲线范围的历史记录保持原权重
        }
        
        float dynamicWeight = baseWeight * multiplier;
        
        Debug.Log($"[EventDatabase] 事件 {entry.eventId} 在历史位置 {positionInHistory}，权重: {baseWeight} -> {dynamicWeight} (x{multiplier})");
        
        return dynamicWeight;
    }
    
    #endregion

    #region 事件查询方法

    /// <summary>
    /// 获取历史事件的副本（用于调试）
    /// </summary>
    public List<string> GetEventHistory()
    {
        // Returns a copy, so callers cannot reorder the history that the weighting depends on.
        return new List<string>(sessionEventHistory);
    }
    
    /// <summary>
    /// 根据事件ID获取EventSO
    /// </summary>
    /// <param name="eventId">事件ID</param>
    /// <returns>EventSO，如果没找到则返回null</returns>
    public EventSO GetEventById(string eventId)
    {
        // Find returns the first entry with a matching id. If ids are duplicated, the later
        // entries cannot be reached through this lookup.
        EventEntry entry = events.Find(e => e.eventId == eventId);
        return entry?.eventSO;
    }
    
    /// <summary>
    /// 根据事件ID获取完整的EventEntry
    /// </summary>
    /// <param name="eventId">事件ID</param>
    /// <returns>EventEntry，如果没找到则返回null</returns>
    public EventEntry GetEventEntry(string eventId)
    {
        return events.Find(e => e.eventId == eventId);
    }
    
    /// <summary>
    /// 获取所有事件ID列表
    /// </summary>
    /// <returns>事件ID列表</returns>
    public List<string> GetAllEventIds()
    {
        // Entries with a null or empty id are skipped.
        return events.Where(e => !string.IsNullOrEmpty(e.eventId))
                    .Select(e => e.eventId)
                    .ToList();
    }
    
    /// <summary>
    /// 获取所有事件的列表副本
    /// </summary>
    /// <returns>所有事件的副本列表</returns>
    public List<EventEntry> GetAllEvents()
    {
        // The list is new, but the EventEntry objects are shared, so editing an entry from the
        // result changes the database.
        return new List<EventEntry>(events);
    }
    
    /// <summary>
    /// 获取可用的事件（考虑等级、解锁状态等条件）
    /// </summary>
    public List<EventEntry> GetAvailableEvents()
    {
        // The play-mode branch reads the player level from SaveSystem and calls each event's
        // CanTriggerEvent. The level must lie within minLevel..maxLevel inclusive, and the null
        // check on eventSO runs before CanTriggerEvent.
        if (Application.isPlaying)
        {
            return events.
                Where(e => e.isUnlocked 
                        && e.eventSO != null 
                        && e.weight>0
                        && SaveSystem.Instance.accountData.playerLevel >= e.minLevel
                        && SaveSystem.Instance.accountData.playerLevel <= e.maxLevel
                        && e.eventSO.CanTriggerEvent())
                .ToList();
        }
        else
        {
            // Outside play mode the stored list itself is returned unfiltered, so adding or
            // removing items on the result changes the database.
            return events;
        }
    }

    /// <summary>
    /// 随机获取一个奖励性事件。
    /// 1. 从所有可用事件中筛选出被标记为奖励事件（isRewardEvent）的部分。
    /// 2. 若无可用事件则返回 null。
    /// 3. 使用权重随机算法返回其中一个事件。
    /// </summary>
    /// <returns>符合条件的奖励性 EventSO，若无则 null。</returns>
    public EventSO GetRandomRewardEvent()
    {
        // Adds the isRewardEvent test on top of availability. The eventSO null check matters for
        // the unfiltered edit-mode list.
        var rewardEvents = GetAvailableEvents()
            .Where(e => e.eventSO != null && e.eventSO.isRewardEvent)
            .ToList();

        if (rewardEvents.Count == 0)
        {
            Debug.LogWarning("[EventDatabase] 没有找到可用的奖励性事件");
            return null;
        }

        // No generator is passed, so the draw creates a new System.Random.
        return GetRandomWeightedEventWithHistory(rewardEvents)?.eventSO;
    }

    /// <summary>
    /// 根据分类获取事件
    /// </summary>
    public List<EventEntry> GetEventsByCategory(EventCategory category)
    {
        return GetAvailableEvents().Where(e => e.category == category).ToList();
    }
    
    /// <summary>
    /// 根据稀有度获取事件
    /// </summary>
    public List<EventEntry> GetEventsByRarity(EventRarity rarity)
    {
        return GetAvailableEvents().Where(e => e.rarity == rarity).ToList();
    }
    
    /// <summary>
    /// 根据标签获取事件
    /// </summary>
    public List<EventEntry> GetEventsByTag(string tag)
    {
        // Exact, case-sensitive match against each entry's tag list.
        return GetAvailableEvents().Where(e => e.tags.Contains(tag)).ToList();
    }
    
    /// <summary>
    /// 根据条件筛选事件
    /// </summary>
    /// <param name="category">分类（可为空）</param>
    /// <param name="rarity">稀有度（可为空）</param>
    /// <param name="tags">包含的标签列表（可为空，包含任意一个标签即可）</param>
    /// <returns>符合条件的事件列表</returns>
    public List<EventEntry> GetEventsByConditions(
        EventCategory? category = null, 
        EventRarity? rarity = null, 
        List<string> tags = null)
    {
        // Each non-null argument narrows the list further, so the conditions combine as AND. A
        // null or empty tags list applies no tag filter.
        var filteredEvents = GetAvailableEvents();

        if (category.HasValue)
        {
            filteredEvents = filteredEvents.Where(e => e.category == category.Value).ToList();
        }

        if (rarity.HasValue)
        {
            filteredEvents = filteredEvents.Where(e => e.rarity == rarity.Value).ToList();
        }

        if (tags != null && tags.Count > 0)
        {
            // An entry passes if it carries at least one requested tag. For example, asking for
            // {fire, ice} keeps an entry tagged only ice.
            filteredEvents = filteredEvents.Where(e => tags.Any(tag => e.tags.Contains(tag))).ToList();
        }

        return filteredEvents;
    }
    
    #endregion
    
    #region 随机事件生成
    
    /// <summary>
    /// 根据权重和历史记录随机获取一个事件
    /// </summary>
    /// <param name="random">随机数生成器</param>
    /// <returns>随机事件的EventEntry</returns>
    public EventEntry GetRandomEvent(System.Random random = null)
    {
        var availableEvents = GetAvailableEvents();
        if (availableEvents.Count == 0)
        {
            Debug.LogWarning("[EventDatabase] 没有可用的事件");
            return null;
        }
        
        // The chosen event is not written to the history here; call RecordEventToHistory when it
        // actually runs.
        return GetRandomWeightedEventWithHistory(availableEvents, random);
    }
    
    /// <summary>
    /// 根据分类获取随机事件（带历史感知）
    /// </summary>
    public EventEntry GetRandomEventFromCategory(EventCategory category, System.Random random = null)
    {
        var categoryEvents = GetEventsByCategory(category);
        if (categoryEvents.Count == 0)
        {
            Debug.LogWarning($"[EventDatabase] 分类 {category} 中没有可用的事件");
            return null;
        }
        
        // Same steps as GetRandomEvent, limited to the category's available events; history
        // weighting still applies.
        return GetRandomWeightedEventWithHistory(categoryEvents, random);
    }
    
    /// <summary>
    /// 根据稀有度获取随机事件（带历史感知）
    /// </summary>
    public EventEntry GetRandomEventFromRarity(EventRarity rarity, System.Random random = null)
    {
        var rarityEvents = GetEventsByRarity(rarity);
        if (rarityEvents.Count == 0)
        {
            Debug.LogWarning($"[EventDatabase] 稀有度 {rarity} 中没有可用的事件");
            return null;
        }
        
        return GetRandomWeightedEventWithHistory(rarityEvents, random);
    }
    
    /// <summary>
    /// 根据权重和历史记录随机选择事件（核心方法）
    /// </summary>
    private EventEntry GetRandomWeightedEventWithHistory(List<EventEntry> eventList, System.Random random = null)
    {
        if (eventList == null || eventList.Count == 0)
        {
            Debug.LogWarning("[EventDatabase] 事件列表为空，无法进行权重随机");
            return null;
        }

        // 使用默认随机数生成器（如果没有提供）
        if (random == null)
        {
            // Created per call when none is given; pass a seeded generator to get repeatable
            // picks.
            random = new System.Random();
        }

        // 计算所有事件的动态权重
        var weightedEvents = new List<(EventEntry entry, float dynamicWeight)>();
        float totalDynamicWeight = 0f;
        
        // Entries with a dynamic weight of 0 (the previous event or a non-positive base weight)
        // are left out, so they take no span in the draw.
        foreach (var entry in eventList)
        {
            float dynamicWeight = CalculateDynamicWeight(entry);
            if (dynamicWeight > 0)
            {
                weightedEvents.Add((entry, dynamicWeight));
                totalDynamicWeight += dynamicWeight;
            }
        }
        
        // Reached when no entry has a positive dynamic weight. For example, in a one-entry list
        // whose only event was the last one, that entry is filtered out again and null is
        // returned.
        if (weightedEvents.Count == 0)
        {
            Debug.LogWarning("[EventDatabase] 所有事件动态权重都为0，强制使用原始权重");
            // 在排除最近事件的列表中选择
            var lastEventId = GetLastEventId();
            var filteredList = eventList.Where(e => e.eventId != lastEventId && e.weight > 0).ToList();
            if(filteredList.Count == 0)
            {
                Debug.LogError("[EventDatabase] 无法找到可用事件（所有事件都被过滤）");
                return null;
            }
            // Draws by raw weights, without the history curve.
            return GetRandomWeightedEvent(filteredList, random);
        }

        if (totalDynamicWeight <= 0)
        {
            Debug.LogWarning("[EventDatabase] 总权重为0或负数，使用均匀随机");
            return weightedEvents[random.Next(weightedEvents.Count)].entry;
        }

        // 在总权重范围内生成一个随机数
        float randomValue = (float)random.NextDouble() * totalDynamicWeight;
        float currentWeight = 0f;

        // 遍历事件，找到随机数落入的区间对应的事件
        foreach (var (entry, dynamicWeight) in weightedEvents)
        {
            currentWeight += dynamicWeight;
            if (randomValue <= currentWeight)
            {
                Debug.Log($"[EventDatabase] 随机选中事件: {entry.eventId} (动态权重: {dynamicWeight:F2}/{totalDynamicWeight:F2})");
                return entry;
            }
        }

        // 如果循环结束还没有返回，返回列表中的最后一个加权事件（理论上不应该到这里）
        Debug.LogWarning("[EventDatabase] 权重随机出现异常，返回列表最后一个事件");
        return weightedEvents.LastOrDefault().entry;
    }
    
    /// <summary>
    /// 根据权重随机选择事件（原始方法，用于不需要历史感知的场景）
    /// </summary>
    private EventEntry GetRandomWeightedEvent(List<EventEntry> eventList, System.Random random = null)
    {
        if (eventList == null || eventList.Count == 0)
        {
            Debug.LogWarning("[EventDatabase] 事件列表为空，无法进行权重随机");
            return null;
        }

        // 过滤掉权重为0或负数的事件
        eventList = eventList.Where(e => e.weight > 0).ToList();
        if (eventList.Count == 0)
        {
            Debug.LogWarning("[EventDatabase] 所有事件权重都为0，无法进行权重随机");
            return null;
        }

        if (random == null)
        {
            random = new System.Random();
        }

        // 计算所有权重的总和
        float totalWeight = eventList.Sum(e => e.weight);
        if (totalWeight <= 0)
        {
            Debug.LogWarning("[EventDatabase] 总权重为0或负数，使用均匀随机");
            return eventList[random.Next(eventList.Count)];
        }

        // 在总权重范围内生成一个随机数
        float randomValue = (float)random.NextDouble() * totalWeight;
        float currentWeight = 0f;

        // 遍历事件，找到随机数落入的区间对应的事件
        foreach (var entry in eventList)
        {
            currentWeight += entry.weight;
            if (randomValue <= currentWeight)
            {
                Debug.Log($"[EventDatabase] 随机选中事件: {entry.eventId} (权重: {entry.weight}/{totalWeight})");
                return entry;
            }
        }

        // 如果循环结束还没有返回，返回列表中的最后一个事件（理论上不应该到这里）
        Debug.LogWarning("[EventDatabase] 权重随机出现异常，返回列表最后一个事件");
        return eventList.LastOrDefault();
    }
    
    #endregion
    
    #region 事件管理
    
    /// <summary>
    /// 添加新事件
    /// </summary>
    public bool AddEvent(EventSO eventSO, string eventId = "", EventCategory category = EventCategory.General, 
                        EventRarity rarity = EventRarity.OneStar, string description = "")
    {
        if (eventSO == null)
        {
            Debug.LogWarning("[EventDatabase] 尝试添加空的EventSO");
            return false;
        }
        
        // When no id is given, one is derived from eventSO.eventName if autoGenerateIds is set;
        // otherwise the add fails.
        if (string.IsNullOrEmpty(eventId))
        {
            if (autoGenerateIds)
            {
                eventId = GenerateUniqueId(eventSO.eventName);
            }
            else
            {
                Debug.LogWarning("[EventDatabase] 事件ID为空且未启用自动生成ID");
                return false;
            }
        }
        
        // 检查ID是否已存在
        if (GetEventEntry(eventId) != null)
        {
            Debug.LogWarning($"[EventDatabase] 事件ID {eventId} 已存在");
            return false;
        }

        // 检查是否重复添加了同一个事件
        if (events.Any(e => e.eventSO == eventSO))
        {
            // One EventSO may appear under only one id, so adding the same asset again fails even
            // with a new id.
            Debug.LogWarning($"[EventDatabase] 事件 SO 已存在：{eventSO.eventName}，跳过添加。");
            return false;
        }
        
        // New entries start unlocked with level limits 0..999. Their weight comes from their
        // rarity, not the field default of 1.
        var newEntry = new EventEntry
        {
            eventId = eventId,
            eventSO = eventSO,
            category = category,
            rarity = rarity,
            description = description,
            isUnlocked = true,
            weight = GetDefaultWeight(rarity)
        };
        
        events.Add(newEntry);
        Debug.Log($"[EventDatabase] 添加事件: {eventId} - {eventSO.eventName}");
        return true;
    }
    
    /// <summary>
    /// 移除事件
    /// </summary>
    public bool RemoveEvent(string eventId)
    {
        // Removes every entry with this id, so duplicates go together. Returns true if at least
        // one was removed.
        int removedCount = events.RemoveAll(e => e.eventId == eventId);
        if (removedCount > 0)
        {
            Debug.Log($"[EventDatabase] 移除事件: {eventId}");
            return true;
        }
        
        Debug.LogWarning($"[EventDatabase] 未找到要移除的事件: {eventId}");
        return false;
    }
    
    /// <summary>
    /// 更新事件信息
    /// </summary>
    public bool UpdateEvent(string eventId, Action<EventEntry> updateAction)
    {
        var entry = GetEventEntry(eventId);
        if (entry == null)
        {
            Debug.LogWarning($"[EventDatabase] 未找到要更新的事件: {eventId}");
            return false;
        }
        
        // The entry is edited in place through the callback. A null action still returns true,
        // because only the lookup decides success.
        updateAction?.Invoke(entry);
        return true;
    }
    
    #endregion
    
    #region 工具方法
    
    /// <summary>
    /// 生成唯一ID
    /// </summary>
    private string GenerateUniqueId(string baseName)
    {
        string baseId = baseName;
        string uniqueId = baseId;
        int counter = 1;
        
        // Appends _1, _2 and so on until the id is free. If Chest and Chest_1 exist, the base name
        // Chest yields Chest_2.
        while (GetEventEntry(uniqueId) != null)
        {
            uniqueId = $"{baseId}_{counter}";
            counter++;
        }
        
        return uniqueId;
    }
    
    /// <summary>
    /// 根据稀有度获取默认权重
    /// </summary>
    private float GetDefaultWeight(EventRarity rarity)
    {
        // Rarer events get smaller weights. Between one OneStar event (10) and one FiveStar event
        // (0.5), the FiveStar one is drawn 0.5/10.5 of the time, about 5%.
        switch (rarity)
        {
            case EventRarity.OneStar: return 10f;
            case EventRarity.TwoStar: return 5f;
            case EventRarity.ThreeStar: return 2f;
            case EventRarity.FourStar: return 1f;
            case EventRarity.FiveStar: return 0.5f;
            default: return 1f;
        }
    }
    
    /// <summary>
    /// 验证数据库完整性
    /// </summary>
    public void ValidateDatabase()
    {
        // Only logs what it finds; nothing is removed or changed.
        var invalidEntries = new List<EventEntry>();
        var duplicateIds = new HashSet<string>();
        var seenIds = new HashSet<string>();
        
        foreach (var entry in events)
        {
            // Entries with no asset or an empty id count as invalid and skip the duplicate check.
            if (entry.eventSO == null)
            {
                invalidEntries.Add(entry);
                continue;
            }
            
            if (string.IsNullOrEmpty(entry.eventId))
            {
                invalidEntries.Add(entry);
                continue;
            }
            
            if (seenIds.Contains(entry.eventId))
            {
                // A HashSet, so an id used three times is reported once.
                duplicateIds.Add(entry.eventId);
            }
            else
            {
                seenIds.Add(entry.eventId);
            }
        }
        
        if (invalidEntries.Count > 0)
        {
            Debug.LogWarning($"[EventDatabase] 发现 {invalidEntries.Count} 个无效条目");
        }
        
        if (duplicateIds.Count > 0)
        {
            Debug.LogWarning($"[EventDatabase] 发现重复ID: {string.Join(", ", duplicateIds)}");
        }
        
        if (invalidEntries.Count == 0 && duplicateIds.Count == 0)
        {
            Debug.Log("[EventDatabase] 数据库验证通过");
        }
    }
    
    #endregion
}
