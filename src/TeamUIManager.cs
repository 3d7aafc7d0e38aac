/*
 * Builds a team-selection screen with one seed card for each plant in the plant database and one
 * selected card for each plant in TeamManager's current team. Awake subscribes to
 * TeamManager.OnTeamChanged, builds cards for the saved team, then generates the seed cards. After
 * that, each team addition or removal arrives through that event, which creates or removes a
 * selected card and refreshes every seed card's selection state. Selected cards sit in a
 * horizontal row by index, and dragging one reorders TeamManager's teamPlantIds list in place; the
 * list is saved when the drag ends. The seed panel slides and fades with DOTween sequences that
 * keep running while Time.timeScale is zero.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TeamUIManager : MonoBehaviour, ISceneLifecycle
{
    #region Inspector Fields
    [Header("预制体")]
    [SerializeField] private GameObject teamSeedUIPrefab;
    [SerializeField] private GameObject selectedPlantCardPrefab;

    [Header("容器")]
    [SerializeField] private Transform seedsContainer;
    [SerializeField] private RectTransform selectedCardsContainer;

    [Header("界面控制")]
    [SerializeField] private GameObject seedsPanel;
    [SerializeField] private Button btn_OpenSeeds;
    [SerializeField] private Button btn_CloseSeeds;

    [Header("布局设置")]
    [SerializeField] private float selectedCardSpacing = 150f;
    [SerializeField] private Vector2 selectedCardStartOffset = new Vector2(-300f, 0f);
    #endregion

    #region Private Fields
    /// <summary>
    /// Holds one entry per generated seed card that carries a TeamSeedUI, and is iterated on every
    /// refresh and on unsubscribe.
    /// </summary>
    private List<TeamSeedUI> allSeedUIs = new List<TeamSeedUI>();
    /// <summary>
    /// Keyed by plant ID, so the code can keep at most one selected card per plant.
    /// </summary>
    private Dictionary<int, SelectedPlantCardUI> selectedCardUIs = new Dictionary<int, SelectedPlantCardUI>();
    /// <summary>
    /// Non-null only between the first drag callback of a gesture and its drag end;
    /// draggingOriginalIndex is used only for the completion log.
    /// </summary>
    private SelectedPlantCardUI draggingCard;
    private int draggingOriginalIndex;
    private bool isInit = false;
    #endregion

    #region Unity Lifecycle
    /// <summary>
    /// Subscribing comes first so team changes are caught from the start, and the saved team's
    /// selected cards are built before the seed cards are generated.
    /// </summary>
    private void Awake()
    {
        RegisterEvents();
        LoadTeamData();

        if (!isInit)
        {
            InitializeUI();
            isInit = true;
        }
    }

    /// <summary>
    /// Unregistering runs before cleanup because it walks allSeedUIs, which CleanupUI clears; in
    /// the other order the seed click handlers would stay attached.
    /// </summary>
    private void OnDestroy()
    {
        UnregisterEvents();
        CleanupUI();
    }
    #endregion

    #region ISceneLifecycle Implementation
    /// <summary>
    /// Only Ready and Resumed do work, and both just resync the seed cards' selection state with
    /// the team.
    /// </summary>
    public void OnSceneLoaded() { }
    public void OnSceneReady() { RefreshUI(); }
    public void OnSceneUnloading() { }
    public void OnSceneResumed() { RefreshUI(); }
    public void OnScenePaused() { }
    #endregion

    #region Initialization
    /// <summary>
    /// Each button listener is attached only when its reference is assigned in the inspector, and
    /// the panel starts visible.
    /// </summary>
    private void InitializeUI()
    {
        // 绑定按钮事件
        if (btn_OpenSeeds)
        {
            btn_OpenSeeds.onClick.AddListener(OpenSeedsPanel);
        }

        if (btn_CloseSeeds)
        {
            btn_CloseSeeds.onClick.AddListener(CloseSeedsPanel);
        }

        // 生成所有种子卡片
        GenerateAllSeedCards();

        // 初始化面板状态
        if (seedsPanel)
        {
            seedsPanel.SetActive(true);
        }
    }

    /// <summary>
    /// Null database entries are skipped, and an instantiated object without a TeamSeedUI component
    /// stays in the container but is neither tracked nor subscribed.
    /// </summary>
    private void GenerateAllSeedCards()
    {
        if (PlantManager.Instance == null || PlantManager.Instance.plantDatabase == null)
        {
            Debug.LogError("PlantManager或PlantDatabase未初始化！");
            return;
        }
        Debug.Log("[TeamUIManager] 生成了一次卡片Ud。");
        foreach (var plant in PlantManager.Instance.plantDatabase.plants)
        {
            if (plant == null) continue;

            var seedObj = Instantiate(teamSeedUIPrefab, seedsContainer);
            var seedUI = seedObj.GetComponent<TeamSeedUI>();
            if (seedUI != null)
            {
                seedUI.Initialize(plant);
                allSeedUIs.Add(seedUI);

                // 订阅事件
                seedUI.OnSeedClicked += OnSeedCardClicked;
            }
        }
    }

    /// <summary>
    /// This only asks TeamManager to toggle; the selected-card row changes later, through the
    /// OnTeamChanged callback.
    /// </summary>
    private void OnSeedCardClicked(TeamSeedUI seedUI)
    {
        PlantSO plantData = seedUI.GetPlantData();
        if (plantData == null) return;

        // 切换植物状态
        bool success = TeamManager.Instance.TogglePlant(plantData.ID);

        // 如果添加失败（上阵位置已满）
        if (!success && !seedUI.IsSelected())
        {
            seedUI.PlayShakeAnimation();
        }
    }

    /// <summary>
    /// Plant IDs that PlantManager cannot resolve are skipped, so they get no card.
    /// </summary>
    private void LoadTeamData()
    {
        if (TeamManager.Instance == null) return;

        var currentTeam = TeamManager.Instance.GetCurrentTeam();
        if (currentTeam != null && currentTeam.teamPlantIds.Count > 0)
        {
            // 为已上阵的植物创建卡片
            foreach (int plantId in currentTeam.teamPlantIds)
            {
                var plantData = PlantManager.Instance.GetPlantDataById(plantId);
                if (plantData != null)
                {
                    CreateSelectedCard(plantData);
                }
            }
        }
    }
    #endregion

    #region Event Management
    private void RegisterEvents()
    {
        // 订阅队伍变更事件
        TeamManager.OnTeamChanged += OnTeamChanged;
    }

    private void UnregisterEvents()
    {
        // 取消订阅事件
        TeamManager.OnTeamChanged -= OnTeamChanged;

        // 取消种子卡片的事件订阅
        foreach (var seedUI in allSeedUIs)
        {
            if (seedUI != null)
            {
                seedUI.OnSeedClicked -= OnSeedCardClicked;
            }
        }
    }

    /// <summary>
    /// After the row changes, every seed card is refreshed so its highlight matches the new team.
    /// </summary>
    private void OnTeamChanged(int plantId, bool isAdded)
    {
        if (isAdded)
        {
            // 添加到队伍
            var plantData = PlantManager.Instance.GetPlantDataById(plantId);
            if (plantData != null)
            {
                CreateSelectedCard(plantData);
            }
        }
        else
        {
            // 从队伍移除
            RemoveSelectedCard(plantId);
        }

        RefreshSeedCards();
    }
    #endregion

    #region Selected Cards Management
    /// <summary>
    /// The duplicate guard stops a second card when the saved-team load and an OnTeamChanged event
    /// both report the same ID.
    /// </summary>
    private void CreateSelectedCard(PlantSO plant)
    {
        // 避免重复创建
        if (selectedCardUIs.ContainsKey(plant.ID)) return;

        var cardObj = Instantiate(selectedPlantCardPrefab, selectedCardsContainer);
        var cardUI = cardObj.GetComponent<SelectedPlantCardUI>();

        if (cardUI != null)
        {
            // GetPlantPosition is treated as 1-based: position 1 becomes index 0, which the
            // default layout places at x = -300.
            int positionIndex = TeamManager.Instance.GetPlantPosition(plant.ID) - 1;
            cardUI.Initialize(plant, positionIndex);

            // 计算位置并播放动画
            Vector3 targetPos = CalculateCardPosition(positionIndex);
            cardUI.PlayEnterAnimation(targetPos);

            selectedCardUIs[plant.ID] = cardUI;

            // 订阅拖拽事件
            cardUI.OnCardDragging += OnCardDragging;
            cardUI.OnCardDragEnd += OnCardDragEnd;
        }
    }

    /// <summary>
    /// The dictionary entry and drag handlers are removed before the exit animation, so the
    /// departing card gets no drag callbacks and layout passes skip it. The remaining cards close
    /// the gap only when the animation's completion callback runs.
    /// </summary>
    private void RemoveSelectedCard(int plantId)
    {
        if (selectedCardUIs.TryGetValue(plantId, out var cardUI))
        {
            // 取消事件订阅
            cardUI.OnCardDragging -= OnCardDragging;
            cardUI.OnCardDragEnd -= OnCardDragEnd;
            selectedCardUIs.Remove(plantId);

            // 播放退出动画并销毁
            cardUI.PlayExitAnimation(() =>
            {
                // 重新计算所有卡片位置
                UpdateSelectedCardsLayout();
            });
        }
    }

    /// <summary>
    /// Each card's slot is its index in teamPlantIds. An ID with no card still takes an index, so
    /// it leaves an empty slot.
    /// </summary>
    private void UpdateSelectedCardsLayout()
    {
        var currentTeam = TeamManager.Instance.GetCurrentTeam();

        for (int i = 0; i < currentTeam.teamPlantIds.Count; i++)
        {
            int plantId = currentTeam.teamPlantIds[i];
            if (selectedCardUIs.TryGetValue(plantId, out var cardUI))
            {
                Vector3 targetPos = CalculateCardPosition(i);
                cardUI.UpdatePosition(targetPos, i);
            }
        }
    }

    private Vector3 CalculateCardPosition(int index)
    {
        return new Vector3(
            selectedCardStartOffset.x + index * selectedCardSpacing,
            selectedCardStartOffset.y,
            0f
        );
    }
    #endregion

    #region Drag & Drop Handling
    /// <summary>
    /// This runs on every drag update. A reorder happens only when the pointer enters a different
    /// slot, because InsertCardToPosition updates the card's own index.
    /// </summary>
    private void OnCardDragging(SelectedPlantCardUI card, Vector2 position)
    {
        // 记录原始位置索引（首次拖拽开始时）
        if (draggingCard == null)
        {
            draggingCard = card;
            draggingOriginalIndex = card.GetPositionIndex();
        }

        // 计算目标位置
        int targetIndex = CalculateTargetIndex(position);

        // 如果位置改变，更新顺序
        if (targetIndex != card.GetPositionIndex())
        {
            InsertCardToPosition(card, targetIndex);
        }
    }

    /// <summary>
    /// Exits if no drag start was recorded. Otherwise it saves the reordered list, tweens the card
    /// into its final slot over 0.3 s ignoring time scale, and clears draggingCard so the next drag
    /// records a fresh origin.
    /// </summary>
    private void OnCardDragEnd(SelectedPlantCardUI card)
    {
        if (draggingCard == null) return;

        // 获取当前拖拽的卡片位置
        int finalIndex = card.GetPositionIndex();

        // 保存到 TeamManager
        TeamManager.Instance.SaveTeamData();

        Debug.Log($"拖拽完成：从位置 {draggingOriginalIndex} 移动到 {finalIndex}");

        // 播放最终动画
        Vector3 targetPos = CalculateCardPosition(finalIndex);
        card.GetRectTransform()
            .DOAnchorPos(targetPos, 0.3f)
            .SetEase(Ease.OutCubic)
            .SetUpdate(true);

        draggingCard = null;
    }

    /// <summary>
    /// The drag x is measured from slot 0 and rounded to the nearest slot, so slots switch halfway
    /// between them (75 units by default). For example, x = -140 gives 160 / 150 = 1.07, which
    /// rounds to slot 1.
    /// </summary>
    private int CalculateTargetIndex(Vector2 dragPosition)
    {
        var currentTeam = TeamManager.Instance.GetCurrentTeam();
        int cardCount = currentTeam.teamPlantIds.Count;

        // 计算目标索引
        float relativeX = dragPosition.x - selectedCardStartOffset.x;
        int targetIndex = Mathf.RoundToInt(relativeX / selectedCardSpacing);

        // 限制在有效范围内
        return Mathf.Clamp(targetIndex, 0, cardCount - 1);
    }

    /// <summary>
    /// This edits TeamManager's list directly and nothing here persists the change. Removing then
    /// inserting puts the ID exactly at targetIndex: moving A from 0 to 2 in [A,B,C] gives [B,C]
    /// then [B,C,A].
    /// </summary>
    private void InsertCardToPosition(SelectedPlantCardUI draggingCard, int targetIndex)
    {
        var currentTeam = TeamManager.Instance.GetCurrentTeam();
        int oldIndex = draggingCard.GetPositionIndex();

        if (oldIndex == targetIndex) return;

        // 获取植物ID
        int plantId = draggingCard.GetPlantData().ID;

        // 先移除 - 确保从 TeamManager 的列表中移除
        currentTeam.teamPlantIds.RemoveAt(oldIndex);

        // 再插入到目标位置
        currentTeam.teamPlantIds.Insert(targetIndex, plantId);

        Debug.Log($"插入位置：从 {oldIndex} 移动到 {targetIndex}");

        // 立即更新所有卡片的位置索引和层级
        UpdateAllCardsPosition();

        // 刷新UI显示
        RefreshUI();
    }

    /// <summary>
    /// Every card gets its new index. The dragged card keeps following the pointer and is snapped
    /// into place only at drag end.
    /// </summary>
    private void UpdateAllCardsPosition()
    {
        var currentTeam = TeamManager.Instance.GetCurrentTeam();

        for (int i = 0; i < currentTeam.teamPlantIds.Count; i++)
        {
            int plantId = currentTeam.teamPlantIds[i];
            if (selectedCardUIs.TryGetValue(plantId, out var cardUI))
            {
                // 更新位置索引
                cardUI.SetPositionIndex(i);

                // 如果不是正在拖拽的卡片，更新位置
                if (!cardUI.IsDragging())
                {
                    Vector3 targetPos = CalculateCardPosition(i);
                    cardUI.GetRectTransform()
                        .DOAnchorPos(targetPos, 0.25f)
                        .SetEase(Ease.OutCubic)
                        .SetUpdate(true);
                }
            }
        }
    }
    #endregion

    #region UI Refresh Methods
    /// <summary>
    /// Assumes every entry in allSeedUIs is still alive.
    /// </summary>
    private void RefreshSeedCards()
    {
        foreach (var seedUI in allSeedUIs)
        {
            seedUI.UpdateSelectionState();
        }
    }

    private void RefreshUI()
    {
        RefreshSeedCards();
    }
    #endregion

    #region Panel Control
    /// <summary>
    /// The panel starts one panel-width to the left and fully transparent, then slides to x = 0
    /// over 0.4 s while fading in over 0.3 s. A CanvasGroup is added the first time if the panel
    /// has none.
    /// </summary>
    private void OpenSeedsPanel()
    {
        if (seedsPanel == null) return;

        seedsPanel.SetActive(true);

        // UI动画设为不受Time.timeScale影响
        RectTransform panelRect = seedsPanel.GetComponent<RectTransform>();
        CanvasGroup panelGroup = seedsPanel.GetComponent<CanvasGroup>();
        if (panelGroup == null)
        {
            panelGroup = seedsPanel.AddComponent<CanvasGroup>();
        }

        // 设置初始状态
        panelRect.anchoredPosition = new Vector2(-panelRect.rect.width, panelRect.anchoredPosition.y);
        panelGroup.alpha = 0f;

        // 入场动画：从左侧滑入
        Sequence openSequence = DOTween.Sequence().SetUpdate(true);
        openSequence.Append(panelRect.DOAnchorPosX(0f, 0.4f)
            .SetEase(Ease.OutCubic))
            .SetUpdate(true);
        openSequence.Join(panelGroup.DOFade(1f, 0.3f))
            .SetUpdate(true);

        RefreshUI();
    }

    /// <summary>
    /// The panel is deactivated only in the sequence's completion callback, so the slide-out stays
    /// visible until it finishes.
    /// </summary>
    private void CloseSeedsPanel()
    {
        if (seedsPanel == null) return;

        RectTransform panelRect = seedsPanel.GetComponent<RectTransform>();
        CanvasGroup panelGroup = seedsPanel.GetComponent<CanvasGroup>();
        if (panelGroup == null)
        {
            panelGroup = seedsPanel.AddComponent<CanvasGroup>();
        }

        // 退出动画：向左侧滑出
        Sequence closeSequence = DOTween.Sequence().SetUpdate(true);
        closeSequence.Append(panelRect.DOAnchorPosX(-panelRect.rect.width, 0.4f)
            .SetEase(Ease.InCubic))
            .SetUpdate(true);
        closeSequence.Join(panelGroup.DOFade(0f, 0.3f))
            .SetUpdate(true);
        closeSequence.OnComplete(() => seedsPanel.SetActive(false));
    }
    #endregion

    #region Cleanup
    /// <summary>
    /// The seed and card GameObjects are not destroyed here. DOKill stops only tweens whose target
    /// is this component's own Transform.
    /// </summary>
    private void CleanupUI()
    {
        // 取消所有事件订阅
        foreach (var card in selectedCardUIs.Values)
        {
            if (card != null)
            {
                card.OnCardDragging -= OnCardDragging;
                card.OnCardDragEnd -= OnCardDragEnd;
            }
        }

        allSeedUIs.Clear();
        selectedCardUIs.Clear();
        
        // 清理 DOTween
        transform.DOKill();
    }
    #endregion
}
