/*
 * Plays a gain or loss presentation for a list of curios while running caller-supplied actions.
 * Start runs the batch action first, then None completes at once, Unified loads the CurioEffect
 * prefab once for all curios, and Sequential loads, animates and unloads it per curio, advancing
 * from the unload callback. Outside the empty and None cases, the event completes only from those
 * callbacks.
 */
using UnityEngine;
using System.Collections.Generic;

public class CurioEffectEvent : BaseQueuedEvent
{
    public enum EffectMode
    {
        None,       // 无动画 + 同步执行
        Sequential, // 逐一动画 + 异步执行
        Unified     // 统一动画 + 同步执行
    }

    private List<CurioSO> curios;
    private CurioEffectUIManager uiManager;
    private EffectMode effectMode;
    private System.Action<CurioSO> singleEffectAction;  // 单个奇物执行函数
    private System.Action<List<CurioSO>> batchEffectAction; // 批量奇物执行函数
    private int currentIndex;

    public override int Priority => 100; // 高优先级，需要立即展示
    public override string EventName => IsLoss ? "失去奇物" : "获得奇物";
    public bool IsLoss { get; private set; }
    
    public CurioEffectEvent(CurioSO curio, bool isLoss, System.Action<CurioSO> action = null)
        : this(new List<CurioSO> { curio }, isLoss, EffectMode.Unified, action, list => action?.Invoke(list[0]))
    {
    }
    
    /// <summary>
    /// A null list becomes an empty one, so Start warns and completes. The single-curio constructor
    /// forwards here in Unified mode and wraps its action as the batch action, so it runs once on
    /// list[0].
    /// </summary>
    public CurioEffectEvent(List<CurioSO> curioList, bool isLoss, 
        EffectMode mode = EffectMode.Unified,
        System.Action<CurioSO> singleAction = null, 
        System.Action<List<CurioSO>> batchAction = null)
    {
        curios = curioList ?? new List<CurioSO>();
        IsLoss = isLoss;
        effectMode = mode;
        singleEffectAction = singleAction;
        batchEffectAction = batchAction;

        // 设置前置参数
        SetProperty("CurioCount", curios.Count);
        SetProperty("IsLoss", isLoss);
        SetProperty("EffectMode", mode);
        SetProperty("StartTime", Time.time);
    }

    protected override void OnEventStart()
    {
        if (curios == null || curios.Count == 0)
        {
            Debug.LogWarning("CurioEffectEvent: 奇物列表为空");
            Complete();
            return;
        }

        Debug.Log($"开始{(IsLoss ? "失去" : "获得")}奇物事件: {curios.Count}个奇物 (模式: {effectMode})");

        // 先执行批量执行函数（如添加到槽位）
        batchEffectAction?.Invoke(curios);

        // 再根据 effectMode 决定动画与执行时序
        switch (effectMode)
        {
            // Completes synchronously inside Start, while the state is already Running.
            case EffectMode.None:
                // 无动画 + 同步执行（上面已执行批量函数）
                Complete();
                break;
                
            case EffectMode.Sequential:
                // 逐一动画 + 异步执行
                currentIndex = 0;
                ShowNextCurio();
                break;
                
            case EffectMode.Unified:
                // 统一动画 + 同步执行（上面已执行批量函数）
                EventHandler.CallPrefabSceneLoadEvent(PrefabSceneType.CurioEffect, OnUnifiedPrefabLoaded);
                break;
        }
    }

    // 逐一动画 + 异步执行
    private void ShowNextCurio()
    {
        // With 2 curios, indices 0 and 1 are shown, and the call with index 2 completes the event.
        if (currentIndex >= curios.Count)
        {
            Complete();
            return;
        }

        // The single action for this index runs right after this log and before the prefab load is
        // requested.
        Debug.Log($"显示第 {currentIndex + 1}/{curios.Count} 个奇物: {curios[currentIndex].CurioName}");
        
        // 执行单个奇物的异步操作（动画完成后）
        singleEffectAction?.Invoke(curios[currentIndex]);

        EventHandler.CallPrefabSceneLoadEvent(PrefabSceneType.CurioEffect, OnSequentialPrefabLoaded);
    }

    private void OnSequentialPrefabLoaded()
    {
        var prefabObj = PrefabTransitionManager.Instance.GetLoadedPrefab(PrefabSceneType.CurioEffect);
        // If the prefab or its component is missing, the curio is treated as shown and the
        // unload-and-advance path still runs.
        if (prefabObj != null)
        {
            uiManager = prefabObj.GetComponent<CurioEffectUIManager>();
            if (uiManager != null)
            {
                uiManager.Initialize(curios[currentIndex], OnSequentialAnimationComplete, IsLoss);
            }
            else
            {
                Debug.LogError("CurioEffectUIManager component not found!");
                OnSequentialAnimationComplete();
            }
        }
        else
        {
            Debug.LogError("Failed to load CurioEffect prefab!");
            OnSequentialAnimationComplete();
        }
    }

    private void OnSequentialAnimationComplete()
    {
        Debug.Log($"奇物 {curios[currentIndex].CurioName} 展示完成");
        
        // 卸载当前预制体并显示下一个
        EventHandler.CallPrefabSceneUnloadEvent(PrefabSceneType.CurioEffect, () =>
        {
            // The next curio is started from inside the unload callback.
            currentIndex++;
            ShowNextCurio();
        });
    }

    // 统一动画 + 同步执行
    private void OnUnifiedPrefabLoaded()
    {
        var prefabObj = PrefabTransitionManager.Instance.GetLoadedPrefab(PrefabSceneType.CurioEffect);
        // A missing prefab or component here completes the event directly, without an unload
        // request.
        if (prefabObj != null)
        {
            uiManager = prefabObj.GetComponent<CurioEffectUIManager>();
            if (uiManager != null)
            {
                uiManager.Initialize(curios, OnUnifiedAnimationComplete, IsLoss);
            }
            else
            {
                Debug.LogError("CurioEffectUIManager component not found!");
                Complete();
            }
        }
        else
        {
            Debug.LogError("Failed to load CurioEffect prefab!");
            Complete();
        }
    }

    private void OnUnifiedAnimationComplete()
    {
        Debug.Log($"{curios.Count}个奇物统一展示完成");

        // The event stays Running until the unload callback calls Complete.
        EventHandler.CallPrefabSceneUnloadEvent(PrefabSceneType.CurioEffect, () =>
        {
            Complete();
        });
    }

    protected override void OnEventComplete()
    {
        // StartTime is captured at construction, so the duration includes time spent waiting in
        // the queue.
        float duration = Time.time - GetProperty<float>("StartTime", 0f);
        Debug.Log($"奇物事件结束，共{curios.Count}个奇物，耗时: {duration:F1}秒");
    }

    protected override void OnEventCancel()
    {
        // uiManager is set only in the loaded callbacks. The unload is requested either way, with
        // no callback.
        if (uiManager != null)
        {
            uiManager.ForceComplete();
        }

        EventHandler.CallPrefabSceneUnloadEvent(PrefabSceneType.CurioEffect, null);
    }
}
