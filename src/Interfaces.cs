/*
 * Declares the contracts that game objects and managers implement so separate systems can work
 * through them. They cover damage and attack checks, sun creation, card costs, and initialization
 * by grid, position or coroutine. They also cover queued events, save validation, scene lifecycle,
 * and the product and selection UI. No behaviour lives here; each type only fixes the method and
 * event signatures that callers and implementers must agree on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public interface ICanAttacked
{
    bool CanAttacked();
}

public interface ICardAttributes
{
    float cooldownTime { get; set; }
    float sunCost { get; set; }
}

public interface ICollectionProduct
{
    string GetProductID();
    string GetProductName();
    string GetProductDescription();
    string GetProductBackstory();
    Sprite GetProductIcon();
    ItemRarity GetDisplayRarity();
    ItemRarity GetStarRarity();
    bool IsDiscovered();
    string GetCategoryTag();
}

public interface ICreateSun
{
    void CreateSun();
}

/// <summary>
/// Callers get the outcome back as a DamageResult from a single call.
/// </summary>
public interface IDamageable
{
    DamageResult TakeDamage(DamageInfo info);
}

/// <summary>
/// Pairs a one-off Evaluate on an Entity with Subscribe and Unsubscribe for a parameterless
/// callback.
/// </summary>
public interface IEnhancementCondition
{
    bool Evaluate(Entity entity);
    void Subscribe(Action callback);
    void Unsubscribe(Action callback);
}

public interface IGridInitializable
{
    void InitializeGrid(int row, int col);
}

/// <summary>
/// Returning IEnumerator lets the method run as a Unity coroutine and spread its setup over several
/// frames.
/// </summary>
public interface IManagerInitializable
{
    IEnumerator InitializeAsync();
}

public interface IPositionInitializable
{
    void Initialize(Vector2 worldPosition, float groundYValue);
}

/// <summary>
/// Exposes a Priority, a UniqueId and an EventState alongside Start, Complete and Cancel, each with
/// a matching event, so a queue can order entries and react to their lifecycle.
/// </summary>
public interface IQueuedEvent
{
    int Priority { get; }
    string EventName { get; }
    EventState State { get; }
    void Start();
    void Complete();
    void Cancel();
    event Action OnStarted;
    event Action OnCompleted;
    event Action OnCancelled;
    string UniqueId { get; }
}

public interface ISaveValidate
{
    void ValidateAndRepair();
}

public interface ISaveable
{
    string GetDataID();
}

public interface ISceneInteractableHandler
{
    void OnInteractableChanged(bool interactable);
}

public interface ISceneLifecycle
{
    void OnSceneLoaded();
    void OnSceneReady();
    void OnSceneUnloading();
    void OnSceneResumed();
    void OnScenePaused();
}

public interface ISelectableItem
{
    string ItemId { get; }
    string DisplayName { get; }
    object GetItemData();
}

public interface ISelectionCard
{
    void Initialize(ISelectableItem item);
    void BeSelected();
    void CancelSelected();
    void TriggerHighlight();
    ISelectableItem GetCurrentItem();
    GameObject GetGameObject();
}

public interface ISelectionConfig
{
    string GetDescription();
    int GetItemCount();
}

public interface ISelectionProvider
{
    /// <summary>
    /// Takes a config and a confirm flag and returns the items to show; ConfirmSelection then
    /// receives the single item chosen.
    /// </summary>
    List<ISelectableItem> GenerateItems(ISelectionConfig config, bool confirm);
    void ConfirmSelection(ISelectableItem item);
}

public interface ISelectionUIEvents
{
    event Action OnResetRequested;
    event Action OnConfirmRequested;
    event Action OnCancelRequested;
    event Action<ISelectionCard> OnCardClicked;
    void TriggerResetUIChanged(bool interactable, string text);
    void TriggerConfirmUIChanged(bool interactable);
    void TriggerRoundsRemainingChanged(int remaining);
    void TriggerNoMoreItems(bool show);
    void TriggerClearCards();
    void TriggerCreateCards(List<ISelectableItem> items);
}

public interface IShopProduct
{
    string GetProductID();
    string GetProductName();
    string GetProductDescription();
    Sprite GetProductIcon();
    ItemRarity GetDisplayRarity();
    ItemRarity GetStarRarity();
    int GetCost();
    bool IsAvailable();
    bool Purchase();
}
