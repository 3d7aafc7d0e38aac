/*
 * Plays a gain, loss or enhance presentation for a list of blessings while running caller-supplied
 * actions. Start first runs the batch action on the whole list, and then the mode picks the path.
 * None completes at once; Unified loads the BlsEffect prefab once for the whole list; Sequential
 * loads, animates and unloads it once per blessing, advancing currentIndex from the unload
 * callback. Outside the empty and None cases, the event completes only from those callbacks, which
 * keeps it Running and the queue waiting until the presentation ends.
 */
using UnityEngine;
using System.Collections.Generic;

public class BlessingEffectEvent : BaseQueuedEvent
{
    public enum EffectMode
    {
        None,       // 无动画 + 同步执行
        Sequential, // 逐一动画 + 异步执行
        Unified     // 统一动画 + 同步执行
    }

    private List<BlessingSelectableItem> blessingItems;
    private BlsEffectUIManager uiManager;
    private EffectMode effectMode;
    private System.Action<BlessingSO> singleEffectAction;  // 单个祝福执行函数
    private System.Action<List<BlessingSO>> batchEffectAction; // 批量祝福执行函数
    private int currentIndex;

    public override int Priority => 100; // 高优先级，需要立即展示
    public override string EventName => GetEventName();
    public BlessingUIEffectType EffectType { get; private set; }
    
    // 提供一个不带enhanced的构造函数
    public BlessingEffectEvent(BlessingSO blessing, BlessingUIEffectType effectType, System.Action<BlessingSO> action = null)
        : this(new List<BlessingSO> { blessing }, effectType, EffectMode.Unified, action, list => action?.Invoke(list[0]))
    {
    }
    
    /// <summary>
    /// The single-blessing constructor forwards here in Unified mode and wraps its action as the
    /// batch action, so that action runs once on list[0]. A null list leaves blessingItems empty,
    /// and Start then only warns and completes. StartTime is captured here rather than in Start.
    /// </summary>
    public BlessingEffectEvent(List<BlessingSO> blessingList, BlessingUIEffectType effectType, 
        EffectMode mode = EffectMode.Unified,
        System.Action<BlessingSO> singleAction = null, 
        System.Action<List<BlessingSO>> batchAction = null)
    {
        blessingItems = new List<BlessingSelectableItem>();
        if (blessingList != null)
        {
            foreach (var blessing in blessingList)
            {
                // Every item gets the same flag, which is true only when the effect type is
                // Enhance.
                bool instantEnhance = effectType == BlessingUIEffectType.Enhance;
                blessingItems.Add(new BlessingSelectableItem(blessing, instantEnhance));
            }
        }
        EffectType = effectType;
        effectMode = mode;
        singleEffectAction = singleAction;
        batchEffectAction = batchAction;

        // 设置前置参数
        SetProperty("BlessingCount", blessingItems.Count);
        SetProperty("EffectType", effectType);
        SetProperty("EffectMode", mode);
        SetProperty("StartTime", Time.time);
    }

    private string GetEventName()
    {
        return EffectType switch
        {
            BlessingUIEffectType.Gain => "获得祝福",
            BlessingUIEffectType.Loss => "失去祝福",
            BlessingUIEffectType.Enhance => "强化祝福",
            _ => "祝福事件"
        };
    }

    protected override void OnEventStart()
    {
        if (blessingItems == null || blessingItems.Count == 0)
        {
            Debug.LogWarning("BlessingEffectEvent: 祝福列表为空");
            Complete();
            return;
        }

        Debug.Log($"开始{GetEventName()}事件: {blessingItems.Count}个祝福 (模式: {effectMode})");

        // 先执行批量执行函数（如添加到槽位）
        if (batchEffectAction != null)
        {
            var blessingDataList = new List<BlessingSO>();
            foreach (var item in blessingItems)
            {
                blessingDataList.Add(item.GetBlessing());
            }
            // Receives a new list of the items' BlessingSO values in order. In Sequential mode
            // this still runs once up front, before any per-item action.
            batchEffectAction(blessingDataList);
        }

        // 再根据 effectMode 决定动画与执行时序
        switch (effectMode)
        {
            // Completes synchronously inside Start. State is already Running at this point, so the
            // queue sees Completed without waiting a frame.
            case EffectMode.None:
                // 无动画 + 同步执行（上面已执行批量函数）
                Complete();
                break;
                
            case EffectMode.Sequential:
                // 逐一动画 + 异步执行
                currentIndex = 0;
                ShowNextBlessing();
                break;
                
            case EffectMode.Unified:
                // 统一动画 + 同步执行（上面已执行批量函数）
                EventHandler.CallPrefabSceneLoadEvent(PrefabSceneType.BlsEffect, OnUnifiedPrefabLoaded);
                break;
        }
    }

    // 逐一动画 + 异步执行
    private void ShowNextBlessing()
    {
        // Ends the chain once currentIndex passes the last item. For example, with 3 items indices
        // 0, 1 and 2 are shown, and the call with index 3 completes the event.
        if (currentIndex >= blessingItems.Count)
        {
            Complete();
            return;
        }

        // The single action for this index runs just after this log and before its prefab load is
        // requested.
        Debug.Log($"显示第 {currentIndex + 1}/{blessingItems.Count} 个祝福: {blessingItems[currentIndex].GetBlessing().BlessingName}");
        
        // 执行单个祝福的异步操作（动画完成后）
        singleEffectAction?.Invoke(blessingItems[currentIndex].GetBlessing());

        EventHandler.CallPrefabSceneLoadEvent(PrefabSceneType.BlsEffect, OnSequentialPrefabLoaded);
    }

    private void OnSequentialPrefabLoaded()
    {
        var prefabObj = PrefabTransitionManager.Instance.GetLoadedPrefab(PrefabSceneType.BlsEffect);
        // If the prefab or its BlsEffectUIManager is missing, the item is treated as shown and the
        // unload-and-advance path still runs, so the remaining items are still tried.
        if (prefabObj != null)
        {
            uiManager = prefabObj.GetComponent<BlsEffectUIManager>();
            if (uiManager != null)
            {
                uiManager.Initialize(blessingItems[currentIndex], OnSequentialAnimationComplete, EffectType);
            }
            else
            {
                Debug.LogError("BlsEffectUIManager component not found!");
                OnSequentialAnimationComplete();
            }
        }
        else
        {
            Debug.LogError("Failed to load BlsEffect prefab!");
            OnSequentialAnimationComplete();
        }
    }

    private void OnSequentialAnimationComplete()
    {
        Debug.Log($"祝福 {blessingItems[currentIndex].GetBlessing().BlessingName} 展示完成");
        
        // 卸载当前预制体并显示下一个
        EventHandler.CallPrefabSceneUnloadEvent(PrefabSceneType.BlsEffect, () =>
        {
            // The next ShowNextBlessing call is made from inside the unload callback, after
            // currentIndex moves forward.
            currentIndex++;
            ShowNextBlessing();
        });
    }

    // 统一动画 + 同步执行
    private void OnUnifiedPrefabLoaded()
    {
        var prefabObj = PrefabTransitionManager.Instance.GetLoadedPrefab(PrefabSceneType.BlsEffect);
        // A missing prefab or component here completes the event directly instead of going through
        // the unload callback.
        if (prefabObj != null)
        {
            uiManager = prefabObj.GetComponent<BlsEffectUIManager>();
            if (uiManager != null)
            {
                uiManager.Initialize(blessingItems, OnUnifiedAnimationComplete, EffectType);
            }
            else
            {
                Debug.LogError("BlsEffectUIManager component not found!");
                Complete();
            }
        }
        else
        {
            Debug.LogError("Failed to load BlsEffect prefab!");
            Complete();
        }
    }

    private void OnUnifiedAnimationComplete()
    {
        Debug.Log($"{blessingItems.Count}个祝福统一展示完成");

        // Complete is called from the unload callback, so the event stays Running until that
        // callback is invoked.
        EventHandler.CallPrefabSceneUnloadEvent(PrefabSceneType.BlsEffect, () =>
        {
            Complete();
        });
    }

    protected override void OnEventComplete()
    {
        // StartTime comes from the constructor, so the duration includes queue waiting time. For
        // example, created at 10.0s, started at 12.0s and finished at 15.5s logs 5.5.
        float duration = Time.time - GetProperty<float>("StartTime", 0f);
        Debug.Log($"祝福事件结束，共{blessingItems.Count}个祝福，耗时: {duration:F1}秒");
    }

    protected override void OnEventCancel()
    {
        // uiManager is assigned only in the prefab-loaded callbacks, so a cancel before any load
        // skips ForceComplete. The unload request is sent either way, with no callback.
        if (uiManager != null)
        {
            uiManager.ForceComplete();
        }
        EventHandler.CallPrefabSceneUnloadEvent(PrefabSceneType.BlsEffect, null);
    }
}
