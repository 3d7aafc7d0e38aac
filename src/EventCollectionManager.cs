/*
 * Builds and serves the event collection from EventDatabase. Each entry that has an EventSO
 * becomes an EventCollectionProduct, marked as discovered when its eventId is in the account's
 * discoveredEvents list, and the list is then sorted by rarity and discovery. Data is built lazily
 * by GetCollectionData and the progress getters, and OpenCollection rebuilds it before loading the
 * event collection prefab. The Discover methods record an eventId in the save data, either taken
 * directly or found by scanning the database for a given EventSO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// 事件图鉴子管理器
/// 负责事件图鉴的数据管理和打开
/// </summary>
public class EventCollectionManager : Singleton<EventCollectionManager>
{
    private CollectionData collectionData;

    protected string CollectionID => "EventCollection";
    protected string CollectionName => "事件图鉴";
    protected string CollectionDescription => "记录所有已遇到的事件";

    protected override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// 初始化图鉴数据
    /// </summary>
    public void InitializeCollection()
    {
        // Replaces the whole data object; the RefreshCollection that follows sets isInitialized on
        // every return path.
        collectionData = new CollectionData
        {
            collectionID = CollectionID,
            collectionName = CollectionName,
            collectionDescription = CollectionDescription,
            isInitialized = false
        };

        RefreshCollection();
    }

    /// <summary>
    /// 刷新图鉴
    /// </summary>
    public void RefreshCollection()
    {
        // With no data yet, InitializeCollection creates it and calls back here; the recursion
        // stops because the field is then non-null.
        if (collectionData == null)
        {
            InitializeCollection();
            return;
        }

        collectionData.products.Clear();

        // 获取所有事件
        if (EventDatabase.Instance == null)
        {
            Debug.LogWarning($"[EventCollectionManager] EventDatabase 未找到");
            collectionData.isInitialized = true;
            return;
        }

        List<EventDatabase.EventEntry> allEvents = EventDatabase.Instance.GetAllEvents();

        // 获取已发现的事件列表（从SaveSystem）
        List<string> discoveredEvents = SaveSystem.Instance?.accountData?.discoveredEvents ?? new List<string>();

        // 为每个事件创建产物项
        foreach (EventDatabase.EventEntry eventEntry in allEvents)
        {
            // Entries without an EventSO are skipped, so the logged total can exceed the number of
            // products.
            if (eventEntry?.eventSO == null) continue;

            // Discovery is keyed on eventId, not on the EventSO, which is why DiscoverEvent must
            // first map an EventSO to its entry.
            bool isDiscovered = discoveredEvents.Contains(eventEntry.eventId);
            var product = new EventCollectionProduct(eventEntry.eventSO, eventEntry, isDiscovered);
            collectionData.products.Add(product);
        }

        // 按稀有度和发现状态排序（已发现的在前，稀有度高的在前）
        collectionData.products = collectionData.products
            .OrderByDescending(p => 
            {
                if (p is EventCollectionProduct eventProduct)
                {
                    // Same scoring as the curio collection, rarity times 100 plus 10 when
                    // discovered; a missing entry scores as OneStar through GetEventRarity.
                    return (int)eventProduct.GetEventRarity() * 100 + (eventProduct.IsDiscovered() ? 10 : 0);
                }
                return 0;
            })
            .ToList();

        collectionData.isInitialized = true;

        int totalCount = allEvents.Count;
        int discoveredCount = discoveredEvents.Count;
        Debug.Log($"[EventCollectionManager] 图鉴刷新完成 - 已发现: {discoveredCount}/{totalCount}");
    }

    /// <summary>
    /// 获取图鉴数据
    /// </summary>
    public CollectionData GetCollectionData()
    {
        if (collectionData == null || !collectionData.isInitialized)
        {
            InitializeCollection();
        }
        return collectionData;
    }

    /// <summary>
    /// 打开图鉴界面
    /// </summary>
    [ContextMenu("打开界面")]
    public void OpenCollection()
    {
        // Rebuilds first so newly recorded events appear; GetCollectionData then returns that
        // object without another rebuild.
        RefreshCollection();

        CollectionData data = GetCollectionData();

        EventHandler.CallPrefabSceneLoadEvent(PrefabSceneType.EventCollection, () =>
        {
            EventCollectionUIManager uiManager = PrefabTransitionManager.Instance
                .GetLoadedPrefab(PrefabSceneType.EventCollection)
                .GetComponent<EventCollectionUIManager>();

            if (uiManager != null)
            {
                uiManager.OpenCollection(data);
            }
        });
    }

    /// <summary>
    /// 获取发现进度
    /// </summary>
    public (int discovered, int total) GetCollectionProgress()
    {
        if (collectionData == null)
        {
            InitializeCollection();
        }

        return (collectionData.GetDiscoveredCount(), collectionData.GetTotalCount());
    }

    /// <summary>
    /// 获取进度文本
    /// </summary>
    public string GetProgressText()
    {
        if (collectionData == null)
        {
            InitializeCollection();
        }

        return collectionData.GetProgressText();
    }

    /// <summary>
    /// 将事件添加到图鉴（公开方法，供外部调用）
    /// </summary>
    /// <param name="eventSO">要添加的事件</param>
    public void DiscoverEvent(EventSO eventSO)
    {
        if (eventSO == null || SaveSystem.Instance?.accountData == null)
        {
            return;
        }

        // 从EventDatabase中查找对应的eventId
        EventDatabase.EventEntry eventEntry = EventDatabase.Instance?.GetAllEvents()
            .FirstOrDefault(e => e.eventSO == eventSO);

        // The lookup compares references across all entries; a missing database or an EventSO
        // absent from it leaves eventEntry null, because ?. skips the whole chain, and nothing is
        // recorded.
        if (eventEntry != null)
        {
            // Only in-memory account data changes; no save call follows, unlike DiscoverEvents.
            SaveSystem.Instance.accountData.DiscoverEvent(eventEntry.eventId);
            Debug.Log($"[EventCollectionManager] 事件已添加到图鉴: {eventEntry.eventId}");
        }
    }

    /// <summary>
    /// 将事件添加到图鉴（通过eventId）
    /// </summary>
    /// <param name="eventId">事件ID</param>
    public void DiscoverEvent(string eventId)
    {
        if (string.IsNullOrEmpty(eventId) || SaveSystem.Instance?.accountData == null)
        {
            return;
        }

        // The id is recorded as given, without checking that the database contains it.
        SaveSystem.Instance.accountData.DiscoverEvent(eventId);
        Debug.Log($"[EventCollectionManager] 事件已添加到图鉴: {eventId}");
    }

    /// <summary>
    /// 批量将事件添加到图鉴
    /// </summary>
    /// <param name="events">要添加的事件列表</param>
    public void DiscoverEvents(List<EventSO> events)
    {
        if (events == null || events.Count == 0)
        {
            return;
        }

        if (SaveSystem.Instance?.accountData == null)
        {
            return;
        }

        foreach (var eventSO in events)
        {
            if (eventSO != null)
            {
                // Rescans the database for each event, so n events over m entries take up to n×m
                // comparisons.
                EventDatabase.EventEntry eventEntry = EventDatabase.Instance?.GetAllEvents()
                    .FirstOrDefault(e => e.eventSO == eventSO);

                if (eventEntry != null)
                {
                    SaveSystem.Instance.accountData.DiscoverEvent(eventEntry.eventId);
                }
            }
        }

        // Saves once after the loop; the logged count is events.Count, including nulls and events
        // with no entry.
        SaveSystem.Instance.SaveAccountData();
        Debug.Log($"[EventCollectionManager] 批量添加 {events.Count} 个事件到图鉴");
    }

    /// <summary>
    /// 根据eventId获取发现状态
    /// </summary>
    public bool IsEventDiscovered(string eventId)
    {
        if (SaveSystem.Instance?.accountData == null)
        {
            return false;
        }

        return SaveSystem.Instance.accountData.IsEventDiscovered(eventId);
    }
}
