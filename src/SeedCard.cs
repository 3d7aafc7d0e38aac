/*
 * Drives one seed card: it shows remaining and maximum uses, runs the cooldown animation, tracks
 * hover and selection, and forwards clicks to PlantingManager. Use counts mirror
 * GameProgressManager. Init reads them once, then the static PlantUsageChanged and GameTeamChanged
 * events update them while the card is enabled, and local counters take over when no game is
 * running. The hover, selection and cooldown properties redraw only when their value changes, and
 * UpdateCardAppearance derives the overlay images from those flags plus CanUse. A confirmed
 * planting consumes a use, clears hover and selection, and restarts the cooldown while uses
 * remain.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using TMPro;

public class SeedCard : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerUpHandler
{
    public Image cardBGImage;                // 背景图片
    public Image cooldownFillImage;             // 冷却状态的填充图片
    public Image isSelectedImage;               // 选中状态的高亮/边框图片
    public Image hoverHighlightImage;           // 悬停状态的高亮/边框图片
    public Image coolingOverlayImage;           // 冷却中的遮罩图片
    public Image cantUseImage;                  // 剩余次数为0时的无法使用图片
    public TMP_Text remainingUsageTimesText;     // 剩余使用次数的文本显示
    
    // 冷却状态缓存（避免重复设置相同值）
    private bool _isCoolingDown = true;

    [Header("植物数据")]
    public PlantSO plantData;                   // 关联的植物ScriptableObject

    // ⭐ 使用次数系统（同步自 GameProgressManager）
    private int remainingUsageTimes;            // 剩余使用次数（用于UI显示和快速查询）
    private int maxUsageTimes;                  // 最大使用次数

    // 交互状态
    private bool _isHovered = false;            // 鼠标是否悬停
    private bool _isSelected = false;           // 是否被选中

    private RectTransform cooldownRectTransform;

    /// <summary>
    /// 冷却状态
    /// </summary>
    public bool IsCoolingDown
    {
        get => _isCoolingDown;
        private set
        {
            if (_isCoolingDown != value)
            {
                _isCoolingDown = value;
                UpdateCardAppearance();
            }
        }
    }

    /// <summary>
    /// 鼠标是否悬停
    /// </summary>
    private bool IsHovered
    {
        get => _isHovered;
        set
        {
            if (_isHovered != value)
            {
                _isHovered = value;
                UpdateCardAppearance();
            }
        }
    }

    /// <summary>
    /// 是否被选中
    /// </summary>
    private bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (_isSelected != value)
            {
                _isSelected = value;
                UpdateCardAppearance();
            }
        }
    }

    /// <summary>
    /// 公开的选中状态查询属性（供外部访问，不会触发UI刷新）
    /// </summary>
    public bool IsCardSelected => IsSelected;

    /// <summary>
    /// 检查是否可以使用（剩余次数 > 0）
    /// </summary>
    public bool CanUse => remainingUsageTimes > 0;

    void Awake()
    {
        // Needs cooldownFillImage assigned on the prefab; every cooldown method reuses this cached
        // RectTransform.
        cooldownRectTransform = cooldownFillImage.GetComponent<RectTransform>();
    }

    void OnEnable()
    {
        // 订阅GameProgressManager的事件
        GameProgressManagerHandler.PlantUsageChanged += OnPlantUsageChanged;
        // Subscriptions follow the enabled state. A disabled card misses usage changes until it is
        // synced again, and unsubscribing in OnDisable stops the static events from calling a
        // destroyed card.
        GameProgressManagerHandler.GameTeamChanged += OnGameTeamChanged;
    }
    
    void OnDisable()
    {
        // 取消订阅GameProgressManager的事件
        GameProgressManagerHandler.PlantUsageChanged -= OnPlantUsageChanged;
        GameProgressManagerHandler.GameTeamChanged -= OnGameTeamChanged;
    }

    /// <summary>
    /// 初始化卡片
    /// </summary>
    public void Init(PlantSO plantSO)
    {
        // A null argument logs and returns before any syncing, leaving earlier data and counts
        // untouched.
        if (plantSO != null)
        {
            plantData = plantSO;
            cardBGImage.sprite = plantData.cardBG;
        }
        else
        {
            Debug.LogError("PlantData is null!");
            return;
        }

        // 从GameProgressManager同步使用次数
        SyncUsageTimesFromManager();

        // 更新UI显示
        UpdateUsageTimesText();
        UpdateCardAppearance();

        // 开始冷却计时
        StartCooldown();
    }
    
    /// <summary>
    /// 事件处理：使用次数变化
    /// 参数：植物ID、使用次数数据
    /// </summary>
    private void OnPlantUsageChanged(int plantId, PlantUsageData usageData)
    {
        // The event is raised for any plant, so each card ignores those carrying another plant ID.
        if (plantData == null || plantData.ID != plantId)
        {
            return; // 不是当前卡片的植物
        }
        
        if (usageData != null)
        {
            remainingUsageTimes = usageData.remainingUses;
            maxUsageTimes = usageData.maxUses;
        }
        else
        {
            // 植物不在队伍中
            remainingUsageTimes = 0;
            // Zero over zero makes CanUse false, so the card shows the cannot-use image.
            maxUsageTimes = 0;
        }
        
        // ✅ 直接使用事件中的数据更新UI
        UpdateUsageTimesText();
        UpdateCardAppearance();
    }
    
    /// <summary>
    /// 事件处理：游戏队伍变化
    /// </summary>
    private void OnGameTeamChanged(GameTeamData gameTeam)
    {
        if (plantData == null || gameTeam == null)
        {
            return;
        }
        
        // ✅ GameTeamChanged 不携带使用次数信息，必须从 GameTeamData 中获取（但这是批量事件，不是单个状态查询）
        // 这里是同步整个队伍状态的唯一入口，所以仍然允许直接查询
        PlantUsageData usageData = gameTeam.GetPlantUsageData(plantData.ID);
        if (usageData != null)
        {
            remainingUsageTimes = usageData.remainingUses;
            maxUsageTimes = usageData.maxUses;
        }
        else
        {
            remainingUsageTimes = 0;
            maxUsageTimes = 0;
        }
        
        UpdateUsageTimesText();
        UpdateCardAppearance();
        Debug.Log($"[SeedCard] 植物 {plantData.ID} 使用次数更新: {remainingUsageTimes}/{maxUsageTimes}");
    }
    
    /// <summary>
    /// 从GameProgressManager同步使用次数
    /// </summary>
    private void SyncUsageTimesFromManager()
    {
        if (plantData == null)
        {
            Debug.LogWarning("[SeedCard] plantData 为 null，无法同步使用次数");
            return;
        }

        var gameProgressManager = Singleton<GameProgressManager>.Instance;
        if (gameProgressManager == null || !gameProgressManager.IsGameRunning())
        {
            Debug.LogWarning("[SeedCard] GameProgressManager 未运行，使用默认值");
            // Falls back to 2 of 2 uses when no game is running, so the card stays usable with
            // local counting.
            remainingUsageTimes = 2;
            maxUsageTimes = 2;
            return;
        }

        GameTeamData gameTeam = gameProgressManager.GetCurrentGameTeam();
        if (gameTeam == null)
        {
            Debug.LogWarning("[SeedCard] 游戏队伍数据为 null");
            remainingUsageTimes = 2;
            maxUsageTimes = 2;
            return;
        }

        PlantUsageData usageData = gameTeam.GetPlantUsageData(plantData.ID);
        if (usageData != null)
        {
            remainingUsageTimes = usageData.remainingUses;
            maxUsageTimes = usageData.maxUses;
            Debug.Log($"[SeedCard] 植物 {plantData.ID} 使用次数已同步: {remainingUsageTimes}/{maxUsageTimes}");
        }
        else
        {
            Debug.LogWarning($"[SeedCard] 植物 {plantData.ID} 不在游戏队伍中");
            // A plant missing from the team gets 0/0 and is shown as unusable.
            remainingUsageTimes = 0;
            maxUsageTimes = 0;
        }
    }
    
    /// <summary>
    /// 更新使用次数文本显示
    /// </summary>
    private void UpdateUsageTimesText()
    {
        if (remainingUsageTimesText != null)
        {
            // Shows remaining over maximum, e.g. 1/2 after one of two uses.
            remainingUsageTimesText.text = $"剩余 {remainingUsageTimes}/{maxUsageTimes}";
        }
    }
    
    /// <summary>
    /// 更新卡片外观
    /// </summary>
    private void UpdateCardAppearance()
    {
        // 冷却遮罩：冷却中显示
        coolingOverlayImage.gameObject.SetActive(IsCoolingDown);

        // 无法使用图片：剩余次数为0时显示，且即使在冷却中也显示（不受冷却遮罩影响）
        // 游戏逻辑：无法使用图片的优先级高于冷却遮罩
        cantUseImage.gameObject.SetActive(!CanUse);

        // 悬停高亮：悬停但未选中、可使用且未冷却时显示
        if (IsSelected)
        {
            hoverHighlightImage.gameObject.SetActive(false);
        }
        else
        {
            hoverHighlightImage.gameObject.SetActive(IsHovered && CanUse && !IsCoolingDown);
        }

        // 选中高亮：选中时显示
        isSelectedImage.gameObject.SetActive(IsSelected);

    }

    /// <summary>
    /// 开始冷却
    /// </summary>
    private void StartCooldown()
    {
        if (plantData == null) return;
        
        // On the call from Init the flag is already true, so this setter redraws nothing; Init
        // drew the card just before.
        IsCoolingDown = true;
        cooldownFillImage.gameObject.SetActive(true);

        // 停止之前的 Tween
        cooldownRectTransform.DOKill();

        // 记录原始高度
        float originalHeight = cooldownRectTransform.sizeDelta.y;
        // 设置初始高度
        cooldownRectTransform.sizeDelta = new Vector2(cooldownRectTransform.sizeDelta.x, originalHeight);

        // Shrinks the fill's height linearly to zero over CooldownTime seconds; with height 100
        // and 5 seconds it loses 20 per second. SetUpdate(false) keeps the tween on scaled time,
        // so changing Time.timeScale slows or pauses it. The completion callback restores the
        // captured height for the next cooldown.
        cooldownRectTransform
            .DOSizeDelta(new Vector2(cooldownRectTransform.sizeDelta.x, 0), plantData.CooldownTime)
            .SetEase(Ease.Linear)
            .SetUpdate(false)
            .OnComplete(() =>
            {
                // 动画完成后才设置为false，触发一次UI更新
                IsCoolingDown = false;
                cooldownFillImage.gameObject.SetActive(false);
                
                // 恢复原始高度
                cooldownRectTransform.sizeDelta = new Vector2(cooldownRectTransform.sizeDelta.x, originalHeight);
            });
    }

    /// <summary>
    /// 种植确认 - 由 PlantingManager 调用，消耗使用次数
    /// </summary>
    public void OnPlantingConfirmed()
    {
        if (plantData == null)
        {
            Debug.LogError("[SeedCard] OnPlantingConfirmed: plantData 为 null");
            return;
        }

        // 先尝试通过 GameProgressManager 消耗
        var gameProgressManager = Singleton<GameProgressManager>.Instance;
        if (gameProgressManager != null && gameProgressManager.IsGameRunning())
        {
            // On failure the method returns here, so hover, selection and cooldown stay as they
            // were.
            if (!gameProgressManager.ConsumePlantUsage(plantData.ID))
            {
                Debug.LogWarning($"[SeedCard] 植物 {plantData.ID} 使用次数消耗失败");
                return;
            }
            // ✅ 事件系统会自动触发 OnPlantUsageChanged 来更新UI
        }
        else
        {
            // 回退：当GameProgressManager不可用时（主要用于测试），直接扣减本地计数
            // 注意：这种情况下不会触发事件，需要手动更新
            if (remainingUsageTimes > 0)
            {
                // The local fallback never goes below zero.
                remainingUsageTimes--;
                UpdateUsageTimesText();
                UpdateCardAppearance();
            }
        }

        // 主动补偿：清除悬停/选中状态，避免种植后状态残留导致点击被忽略
        IsHovered = false;
        IsSelected = false;

        // 重新启动冷却（仅在还有剩余次数时）
        if (CanUse)
        {
            // StartCooldown kills any running tween on the fill before starting the new one.
            StartCooldown();
        }
        else
        {
            UpdateCardAppearance();  // 更新UI显示为"无法使用"
        }
    }

    /// <summary>
    /// 恢复使用次数（用于回退时）
    /// </summary>
    public void RestoreUsageTimes(int amount)
    {
        if (plantData == null) return;
        
        var gameProgressManager = Singleton<GameProgressManager>.Instance;
        if (gameProgressManager != null && gameProgressManager.IsGameRunning())
        {
            gameProgressManager.RestorePlantUsage(plantData.ID, amount);
            // ✅ 事件系统会自动更新UI
        }
        else
        {
            // 回退：直接修改本地计数
            remainingUsageTimes = Mathf.Min(remainingUsageTimes + amount, maxUsageTimes);
            // The clamp above caps the fallback at maxUsageTimes: 1 remaining, max 2 and amount 3
            // give min(4, 2) = 2.
            UpdateUsageTimesText();
            UpdateCardAppearance();
        }
    }
    
    /// <summary>
    /// 完全恢复使用次数到上限
    /// </summary>
    public void FullRestoreUsageTimes()
    {
        // Passes the maximum as the amount; in the fallback path the clamp then fills the card to
        // exactly its maximum from any count.
        RestoreUsageTimes(maxUsageTimes);
    }

    /// <summary>
    /// 获取使用次数百分比（用于UI显示）
    /// 返回值：0.0 ~ 1.0
    /// </summary>
    public float GetUsagePercentage()
    {
        // A card with no maximum, such as one outside the team, reports 0 instead of dividing by
        // zero; 1 of 2 gives 0.5.
        if (maxUsageTimes <= 0) return 0f;
        return (float)remainingUsageTimes / maxUsageTimes;
    }

    /// <summary>
    /// 取消选中状态
    /// </summary>
    public void Deselect()
    {
        IsSelected = false;
    }

    /// <summary>
    /// 标记为选中状态
    /// </summary>
    public void OnSelected()
    {
        IsSelected = true;
    }

    /// <summary>
    /// 鼠标进入时调用
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        // Selected or used-up cards never take the hover flag. A cooling card does take it, and
        // its highlight appears once the cooldown's completion sets IsCoolingDown false, because
        // that setter redraws.
        if (!IsSelected && CanUse)
        {
            IsHovered = true;
        }
    }

    /// <summary>
    /// 鼠标离开时调用
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        // Cleared without conditions, since the flag may have been set before the card became
        // selected or used up.
        IsHovered = false;
    }

    /// <summary>
    /// 鼠标松开时调用
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        // 只有在可使用且未冷却时才能响应
        if (CanUse && !IsCoolingDown)
        {
            // Same gate as the number-key path in SeedBankUI, so clicks during cooldown or with no
            // uses left do nothing.
            PlantingManager.Instance.CardClicked(this);
        }
    }
    
    /// <summary>
    /// 强制结束冷却 - 用于测试和调试
    /// </summary>
    public void ForceEndCooldownDebug()
    {
        // Passing true completes the tween before killing it, so its completion callback runs and
        // restores the fill height; the assignments that follow repeat that state.
        cooldownRectTransform.DOKill(true);
        IsCoolingDown = false;
        cooldownFillImage.gameObject.SetActive(false);
        
        // 记录当前高度
        float originalHeight = cooldownRectTransform.sizeDelta.y;
        // 保持当前高度
        cooldownRectTransform.sizeDelta = new Vector2(cooldownRectTransform.sizeDelta.x, originalHeight);
    }
    
    /// <summary>
    /// 手动刷新使用次数 - 用于开发者工具中修改剩余使用次数后刷新卡片
    /// </summary>
    public void RefreshUsageTimesDebug()
    {
        // ⭐ 从GameProgressManager重新同步使用次数
        SyncUsageTimesFromManager();
        UpdateUsageTimesText();
        UpdateCardAppearance();
        // The null-conditional keeps this log from throwing when plantData is null.
        Debug.Log($"[SeedCard] 手动刷新植物 {plantData?.ID} 使用次数: {remainingUsageTimes}/{maxUsageTimes}");
    }
}
