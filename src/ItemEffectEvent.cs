/*
 * A queued event that applies an optional item gain or loss callback and then shows a full-screen
 * item display. Start runs the callback and requests the display prefab. Once the prefab has
 * loaded, its UI manager animates, and the end of that animation unloads the prefab and completes
 * the event. If the prefab or its UI manager is missing, the event completes at once.
 */
#region

using System;
using UnityEngine;

#endregion

/// <summary>
/// 物品效果展示事件（获得/失去），全屏覆盖UI，展示完成后自动卸载
/// </summary>
public class ItemEffectEvent : BaseQueuedEvent
{
    private string itemID;
    private int itemCount;
    private ItemEffectUIManager uiManager;
    private Action<string, int> effectAction; // 可选的额外效果回调

    private bool isLoss; // 是否为失去
    public override int Priority => 90;
    public override string EventName => isLoss ? "失去物品" : "获得物品";

    public ItemEffectEvent(string itemID, int count, bool isLoss, Action<string, int> action = null)
    {
        this.itemID = itemID;
        this.itemCount = count;
        this.effectAction = action;
        this.isLoss = isLoss;

        // Copies the constructor arguments into the base event's property store under fixed keys.
        SetProperty("ItemID", itemID);
        SetProperty("ItemCount", count);
        SetProperty("IsLoss", isLoss);
    }

    /// <summary>
    /// The callback runs before the display loads, so the item change takes effect even if the
    /// display never appears.
    /// </summary>
    protected override void OnEventStart()
    {
        Debug.Log($"{(isLoss ? "开始失去物品事件" : "开始获得物品事件")}: {itemID} x{itemCount}");

        // 执行额外效果（如添加物品到背包或扣除物品）
        effectAction?.Invoke(itemID, itemCount);

        // 直接加载展示Prefab（不使用过场动画）
        EventHandler.CallPrefabSceneLoadEvent(PrefabSceneType.ItemEffect, OnPrefabLoaded);
    }

    private void OnPrefabLoaded()
    {
        var prefabInstance = PrefabTransitionManager.Instance.GetLoadedPrefab(PrefabSceneType.ItemEffect);
        if (prefabInstance == null)
        {
            Complete();
            return;
        }

        // 获取UI管理器
        uiManager = prefabInstance.GetComponent<ItemEffectUIManager>();
        if (uiManager == null)
        {
            Complete();
            return;
        }

        // 初始化UI并开始动画
        uiManager.Initialize(itemID, itemCount, isLoss, OnUIAnimationComplete);
    }

    private void OnUIAnimationComplete()
    {
        Debug.Log($"物品 {itemID} x{itemCount} 展示完成");

        // 动画完成后卸载Prefab
        EventHandler.CallPrefabSceneUnloadEvent(PrefabSceneType.ItemEffect, Complete);
    }

    protected override void OnEventComplete()
    {
        // 展示完成后事件结束，不再额外做额外处理
    }

    /// <summary>
    /// Unloads without a completion callback, unlike the normal path, which completes only after
    /// unloading.
    /// </summary>
    protected override void OnEventCancel()
    {
        // 取消时确保卸载
        EventHandler.CallPrefabSceneUnloadEvent(PrefabSceneType.ItemEffect);
    }
}
