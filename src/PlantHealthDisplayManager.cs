/*
 * Keeps at most one pooled PlantHealthDisplay per plant, keyed by plant in a dictionary, and turns
 * the whole feature on or off from the player setting. Start and every settings-changed event run
 * ApplyCurrentSetting, which acts only when the setting differs from the current state. When
 * switched on, it adds displays for every active plant PlantingManager reports; when switched off,
 * it returns them all to the pool. While on, newly initialized and revived plants get displays,
 * and a plant returned to its pool loses its display whether the feature is on or not.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlantHealthDisplayManager : Singleton<PlantHealthDisplayManager>
{
    [Header("UI设置")]
    [SerializeField] private Canvas targetCanvas;
    [SerializeField] private Transform displayParent;
    [SerializeField] private Camera uiCamera;

    [Header("对象池")]
    [SerializeField] private string poolName = "PlantHealthDisplay";

    private readonly Dictionary<Plant, PlantHealthDisplay> _activeDisplays
        = new Dictionary<Plant, PlantHealthDisplay>();

    /// <summary>
    /// Starts false, so a setting that is already off at Start changes nothing.
    /// </summary>
    private bool _isEnabled;

    protected override void Awake()
    {
        base.Awake();
        // Camera.main is used when no camera is assigned.
        if (uiCamera == null)
            uiCamera = Camera.main;
    }

    private void OnEnable()
    {
        EventHandler.EntityFullyInitializedEvent += OnEntityFullyInitialized;
        EventHandler.GameSettingsChangedEvent += OnSettingsChanged;
        EventHandler.PlantRevivedEvent += OnPlantRevived;
        EventHandler.PlantReturnedToPoolEvent += OnPlantReturnedToPool;
    }

    private void OnDisable()
    {
        EventHandler.EntityFullyInitializedEvent -= OnEntityFullyInitialized;
        EventHandler.GameSettingsChangedEvent -= OnSettingsChanged;
        EventHandler.PlantRevivedEvent -= OnPlantRevived;
        EventHandler.PlantReturnedToPoolEvent -= OnPlantReturnedToPool;
    }

    private void Start()
    {
        ApplyCurrentSetting();
    }

    private void OnSettingsChanged()
    {
        ApplyCurrentSetting();
    }

    private void ApplyCurrentSetting()
    {
        // A missing SaveSystem or settings object counts as off.
        bool showDisplays = SaveSystem.Instance?.playerSettings?.showPlantHealthDisplay ?? false;
        // Repeated settings events with an unchanged value neither recreate nor hide displays.
        if (showDisplays == _isEnabled)
            return;

        _isEnabled = showDisplays;
        if (_isEnabled)
            ShowAllExistingPlants();
        else
            HideAll();
    }

    // ---- 事件回调 ----

    private void OnEntityFullyInitialized(Entity entity)
    {
        if (!_isEnabled)
            return;
        if (entity is Plant plant)
            ShowDisplay(plant);
    }

    private void OnPlantRevived(Plant plant)
    {
        if (!_isEnabled)
            return;
        // ShowDisplay makes the same check, so this only returns earlier.
        if (_activeDisplays.ContainsKey(plant))
            return; // 已有血条，跳过
        ShowDisplay(plant);
    }

    private void OnPlantReturnedToPool(Plant plant)
    {
        HideDisplay(plant);
    }

    // ---- 内部逻辑 ----

    private void ShowDisplay(Plant plant)
    {
        if (plant == null || _activeDisplays.ContainsKey(plant))
            return;

        GameObject go = PoolHelper.Get(poolName);
        if (go == null)
        {
            Debug.LogWarning($"[PlantHealthDisplayManager] 无法从池 '{poolName}' 获取对象");
            return;
        }

        // worldPositionStays false keeps the prefab's local layout. With no displayParent,
        // targetCanvas must be assigned.
        go.transform.SetParent(displayParent != null ? displayParent : targetCanvas.transform, false);

        var display = go.GetComponent<PlantHealthDisplay>();
        if (display == null)
        {
            Debug.LogError("[PlantHealthDisplayManager] 预制体缺少 PlantHealthDisplay 组件");
            // The object goes straight back to the pool instead of staying under the canvas
            // unused.
            PoolHelper.Return(poolName, go);
            return;
        }

        display.Bind(plant, targetCanvas, uiCamera);
        // Registered only after Bind, so a failed Get or a missing component leaves no entry.
        _activeDisplays[plant] = display;
    }

    private void HideDisplay(Plant plant)
    {
        if (plant == null)
            return;

        if (_activeDisplays.TryGetValue(plant, out PlantHealthDisplay display))
        {
            // Removed from the dictionary before the return, so the entry never points to a pooled
            // object.
            _activeDisplays.Remove(plant);
            PoolHelper.Return(poolName, display.gameObject);
        }
    }

    private void ShowAllExistingPlants()
    {
        var plants = PlantingManager.Instance?.GetAllActivePlants();
        if (plants == null)
            return;
        foreach (var plant in plants)
            ShowDisplay(plant);
    }

    private void HideAll()
    {
        // Keys are copied because HideDisplay removes entries, and changing a Dictionary while
        // enumerating it throws.
        List<Plant> toHide = new List<Plant>(_activeDisplays.Keys);
        foreach (var plant in toHide)
            HideDisplay(plant);
        _activeDisplays.Clear();
    }
}
