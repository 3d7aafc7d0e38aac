/*
 * Tracks the interaction points whose trigger area the player is inside and shows the first few of
 * them as a vertical stack of tab buttons. Enter and exit events add or remove points; RefreshUI
 * then creates missing buttons, hides and destroys surplus ones, and UpdateLayout tweens each
 * shown button into its slot. Each frame, Update polls whether an overlay scene blocks input,
 * fades the whole stack to match, lets F trigger the point at index 0, and periodically re-sorts
 * the points nearest-first. The order of activeInteractionPoints decides both where a button sits
 * and which point F fires, and buttonDictionary holds one button per displayed point.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class InteractionManager : Singleton<InteractionManager>
{
    [Header("UI设置")]
    [SerializeField] private Transform tabButtonsTransform;
    [SerializeField] private GameObject tabButtonPrefab;
    [SerializeField] private CanvasGroup canvasGroup;

    [Header("布局设置")]
    [SerializeField] private float buttonSpacing = 100f;
    /// <summary>
    /// Points at this index or beyond stay in the list but get no button until nearer slots free
    /// up.
    /// </summary>
    [SerializeField] private int maxDisplayButtons = 5;

    [Header("动画设置")]
    [SerializeField] private float layoutAnimDuration = 0.3f;
    [SerializeField] private Ease layoutEase = Ease.OutQuad;
    [SerializeField] private float fadeAnimDuration = 0.2f;

    [Header("遮盖场景设置")]
    [SerializeField] private bool checkOverlayScenes = true;

    [Header("距离排序设置")]
    [SerializeField] private bool enableDistanceSorting = true;
    /// <summary>
    /// Seconds between timed re-sorts. SetSortUpdateInterval clamps this to at least 0.05, but the
    /// Inspector value is not clamped.
    /// </summary>
    [SerializeField] private float sortUpdateInterval = 0.2f;

    /// <summary>
    /// Ordered list of points in range. The first maxDisplayButtons entries are displayed, and
    /// index 0 is the one F triggers.
    /// </summary>
    private List<InteractionPoint> activeInteractionPoints = new List<InteractionPoint>();
    /// <summary>
    /// A point's entry is removed before its button's hide animation ends, so a point that
    /// re-enters gets a new button.
    /// </summary>
    private Dictionary<InteractionPoint, InteractionTabButton> buttonDictionary = new Dictionary<InteractionPoint, InteractionTabButton>();

    private bool isBlocked = false;
    private Tweener canvasGroupFadeTween;
    /// <summary>
    /// Running position tween per button, so a new layout target or a removal can kill the old
    /// tween before the two fight over the same position.
    /// </summary>
    private Dictionary<RectTransform, Tweener> layoutTweens = new Dictionary<RectTransform, Tweener>();

    private Transform playerTransform;
    private float sortTimer = 0f;
    /// <summary>
    /// Reused scratch list, so a timed sort can be compared with the live order before the live
    /// order is replaced.
    /// </summary>
    private List<InteractionPoint> sortedPoints = new List<InteractionPoint>();
    /// <summary>
    /// Set by the timed sort so the refresh runs once, at the end of that Update.
    /// </summary>
    private bool needsUIRefresh = false;

    protected override void Awake()
    {
        base.Awake();

        // Only runs when no CanvasGroup was assigned; fading needs one on the button parent.
        if (canvasGroup == null && tabButtonsTransform != null)
        {
            canvasGroup = tabButtonsTransform.GetComponent<CanvasGroup>();
            if (canvasGroup == null)
            {
                canvasGroup = tabButtonsTransform.gameObject.AddComponent<CanvasGroup>();
            }
        }

        // These static subscriptions are removed in OnDestroy; otherwise the events would keep
        // calling into a destroyed manager.
        InteractionEventHandler.PlayerEnterInteractionRange += OnPlayerEnterInteractionRange;
        InteractionEventHandler.PlayerExitInteractionRange += OnPlayerExitInteractionRange;
        InteractionEventHandler.InteractionStateChanged += OnInteractionStateChanged;
    }

    private void Start()
    {
        // Runs in Start, after every scene object's Awake. If the player is still missing, sorting
        // retries the lookup later.
        CachePlayerTransform();
    }

    protected override void OnDestroy()
    {
        // Tweens are killed before the buttons are destroyed, so no tween callback runs against a
        // destroyed object.
        if (canvasGroupFadeTween != null) canvasGroupFadeTween.Kill();
        KillAllLayoutTweens();

        // Buttons are destroyed at once, without their hide animation.
        foreach (var kvp in buttonDictionary)
        {
            if (kvp.Value != null) Destroy(kvp.Value.gameObject);
        }
        buttonDictionary.Clear();

        InteractionEventHandler.PlayerEnterInteractionRange -= OnPlayerEnterInteractionRange;
        InteractionEventHandler.PlayerExitInteractionRange -= OnPlayerExitInteractionRange;
        InteractionEventHandler.InteractionStateChanged -= OnInteractionStateChanged;

        // Kills any remaining tweens whose id or target is this component.
        DOTween.Kill(this);

        base.OnDestroy();
    }

    private void Update()
    {
        if (checkOverlayScenes)
        {
            UpdateBlockState();
        }

        // Input is ignored while an overlay scene blocks movement.
        if (!isBlocked && Input.GetKeyDown(KeyCode.F))
        {
            TriggerFirstInteraction();
        }

        // With zero or one point there is no order to change.
        if (enableDistanceSorting && activeInteractionPoints.Count > 1)
        {
            UpdateDistanceSorting();
        }

        if (needsUIRefresh)
        {
            // The flag is cleared before RefreshUI runs, so the refresh happens once per sort that
            // changed the order.
            needsUIRefresh = false;
            RefreshUI();
        }
    }

    #region 距离排序

    private void CachePlayerTransform()
    {
        if (PlayerMovement.Instance != null)
        {
            playerTransform = PlayerMovement.Instance.transform;
        }

        // UpdateDistanceSorting calls this on every interval while the player is missing, so this
        // warning repeats at that rate.
        if (playerTransform == null)
        {
            Debug.LogWarning("[InteractionManager] 未找到玩家对象，距离排序将在找到玩家后自动启用");
        }
    }

    private void UpdateDistanceSorting()
    {
        // With the default 0.2 s interval at 60 fps, a sort runs about every 12 frames.
        sortTimer += Time.deltaTime;
        if (sortTimer < sortUpdateInterval) return;
        sortTimer = 0f;

        if (playerTransform == null)
        {
            CachePlayerTransform();
            if (playerTransform == null) return;
        }

        Vector3 playerPos = playerTransform.position;

        // A copy is sorted so that the live list, and the UI, change only when the nearest-first
        // order differs from the current one.
        bool orderChanged = false;
        sortedPoints.Clear();
        sortedPoints.AddRange(activeInteractionPoints);

        sortedPoints.Sort((a, b) =>
        {
            if (a == null || b == null) return 0;
            float distA = Vector3.Distance(playerPos, a.transform.position);
            float distB = Vector3.Distance(playerPos, b.transform.position);
            return distA.CompareTo(distB);
        });

        // Stops at the first mismatch. For example, with A at 3 units and B at 1, sorted [B, A]
        // differs from active [A, B] at i = 0, so the list is replaced and a refresh is flagged.
        for (int i = 0; i < Mathf.Min(sortedPoints.Count, activeInteractionPoints.Count); i++)
        {
            if (i >= activeInteractionPoints.Count ||
                sortedPoints[i] != activeInteractionPoints[i])
            {
                orderChanged = true;
                break;
            }
        }

        if (orderChanged)
        {
            activeInteractionPoints.Clear();
            activeInteractionPoints.AddRange(sortedPoints);
            needsUIRefresh = true;
        }
    }

    /// <summary>
    /// Sorts the live list in place without comparing orders. Callers run RefreshUI afterwards
    /// themselves.
    /// </summary>
    private void SortByDistanceImmediate()
    {
        if (!enableDistanceSorting || activeInteractionPoints.Count <= 1) return;

        if (playerTransform == null)
        {
            CachePlayerTransform();
            if (playerTransform == null) return;
        }

        Vector3 playerPos = playerTransform.position;

        activeInteractionPoints.Sort((a, b) =>
        {
            if (a == null || b == null) return 0;
            float distA = Vector3.Distance(playerPos, a.transform.position);
            float distB = Vector3.Distance(playerPos, b.transform.position);
            return distA.CompareTo(distB);
        });
    }

    #endregion

    private void UpdateBlockState()
    {
        bool wasBlocked = isBlocked;

        // Without a SceneLayerManager instance, interaction is never blocked.
        if (SceneLayerManager.Instance != null)
        {
            isBlocked = SceneLayerManager.Instance.IsMovementBlocked();
        }
        else
        {
            isBlocked = false;
        }

        // Visibility is only touched on a change, so the fade is not restarted every frame.
        if (wasBlocked != isBlocked)
        {
            UpdateVisibility();
        }
    }

    private void UpdateVisibility()
    {
        if (canvasGroup == null) return;

        // Killing the running fade lets the opposite fade start from the current alpha.
        if (canvasGroupFadeTween != null) canvasGroupFadeTween.Kill();

        if (isBlocked)
        {
            // SetUpdate(true) runs the fade on unscaled time, so it still plays when
            // Time.timeScale is 0. Raycasts and interactivity are switched off only after the
            // fade-out finishes.
            canvasGroupFadeTween = canvasGroup.DOFade(0f, fadeAnimDuration)
                .SetEase(Ease.OutQuad)
                .SetUpdate(true)
                .OnComplete(() => {
                    if (canvasGroup != null)
                    {
                        canvasGroup.blocksRaycasts = false;
                        canvasGroup.interactable = false;
                    }
                });
        }
        else
        {
            // On unblock, raycasts and interactivity come back before the fade-in starts.
            canvasGroup.blocksRaycasts = true;
            canvasGroup.interactable = true;

            canvasGroupFadeTween = canvasGroup.DOFade(1f, fadeAnimDuration)
                .SetEase(Ease.OutQuad)
                .SetUpdate(true);
        }
    }

    private void OnPlayerEnterInteractionRange(InteractionPoint point)
    {
        // A point already in the list is ignored, so repeated enter events create no second
        // button.
        if (point == null || activeInteractionPoints.Contains(point)) return;

        activeInteractionPoints.Add(point);

        // Sorting before RefreshUI puts the new point's button straight into its nearest-first
        // slot. This path does not look up the player itself.
        if (enableDistanceSorting && playerTransform != null)
        {
            SortByDistanceImmediate();
        }

        RefreshUI();
    }

    private void OnPlayerExitInteractionRange(InteractionPoint point)
    {
        if (point == null || !activeInteractionPoints.Contains(point)) return;
        activeInteractionPoints.Remove(point);
        // The dictionary entry goes at once, but the button is destroyed only when Hide reports
        // completion. Its layout tween is killed so it does not keep moving while hiding.
        if (buttonDictionary.ContainsKey(point))
        {
            InteractionTabButton button = buttonDictionary[point];
            buttonDictionary.Remove(point);

            if (button != null)
            {
                RectTransform buttonRt = button.GetComponent<RectTransform>();
                if (buttonRt != null) KillLayoutTween(buttonRt);

                button.Hide(() =>
                {
                    if (button != null) Destroy(button.gameObject);
                });
            }
        }

        // Lets the next point beyond maxDisplayButtons take the freed slot and shifts the
        // remaining buttons.
        RefreshUI();
    }

    private void OnInteractionStateChanged(InteractionPoint point, bool canInteract)
    {
        // Points without a displayed button are ignored.
        if (buttonDictionary.ContainsKey(point))
        {
            buttonDictionary[point]?.UpdateInteractableState(canInteract);
        }
    }

    private void RefreshUI()
    {
        // Drops points whose objects Unity has destroyed, which compare equal to null.
        activeInteractionPoints.RemoveAll(point => point == null);
        // With 7 points and a limit of 5, indices 0–4 get buttons and 5–6 wait.
        int displayCount = Mathf.Min(activeInteractionPoints.Count, maxDisplayButtons);

        for (int i = 0; i < displayCount; i++)
        {
            InteractionPoint point = activeInteractionPoints[i];
            if (!buttonDictionary.ContainsKey(point))
            {
                CreateTabButton(point);
            }
        }

        // Removals are collected first because a dictionary cannot be changed while it is being
        // enumerated.
        List<InteractionPoint> toRemove = new List<InteractionPoint>();
        foreach (var kvp in buttonDictionary)
        {
            // Also catches a point that a sort pushed to index maxDisplayButtons or beyond; it
            // loses its button.
            if (!activeInteractionPoints.Contains(kvp.Key) ||
                activeInteractionPoints.IndexOf(kvp.Key) >= maxDisplayButtons)
            {
                toRemove.Add(kvp.Key);
            }
        }

        foreach (var point in toRemove)
        {
            if (buttonDictionary.ContainsKey(point))
            {
                InteractionTabButton button = buttonDictionary[point];
                RectTransform buttonRt = button.GetComponent<RectTransform>();
                if (buttonRt != null) KillLayoutTween(buttonRt);

                button.Hide(() =>
                {
                    if (button != null) Destroy(button.gameObject);
                });
                buttonDictionary.Remove(point);
            }
        }

        UpdateLayout();
    }

    private void CreateTabButton(InteractionPoint point)
    {
        if (tabButtonPrefab == null || tabButtonsTransform == null)
        {
            Debug.LogError("TabButton Prefab或TabButtonsTransform未设置!");
            return;
        }

        GameObject buttonObj = Instantiate(tabButtonPrefab, tabButtonsTransform);

        RectTransform rectTransform = buttonObj.GetComponent<RectTransform>();
        if (rectTransform != null)
        {
            // New buttons start at the parent's origin, and UpdateLayout then tweens them into
            // their slot.
            rectTransform.anchoredPosition = Vector2.zero;
        }

        InteractionTabButton button = buttonObj.GetComponent<InteractionTabButton>();
        if (button != null)
        {
            button.Initialize(point);
            // The button is registered only when the instance has an InteractionTabButton.
            buttonDictionary[point] = button;
        }
    }

    private void UpdateLayout()
    {
        int visibleIndex = 0;
        int displayCount = Mathf.Min(activeInteractionPoints.Count, maxDisplayButtons);

        // Centres the stack on the parent. For example, 3 buttons with spacing 100 give an offset
        // of 100 and targets 100, 0 and −100, with index 0 on top.
        float centerOffset = (displayCount - 1) * buttonSpacing * 0.5f;

        for (int i = 0; i < displayCount; i++)
        {
            InteractionPoint point = activeInteractionPoints[i];
            // visibleIndex counts only buttons that exist, so a missing one leaves no gap.
            if (!buttonDictionary.ContainsKey(point)) continue;

            InteractionTabButton button = buttonDictionary[point];
            if (button == null) continue;

            RectTransform buttonRect = button.GetComponent<RectTransform>();
            if (buttonRect != null)
            {
                float targetY = centerOffset - (visibleIndex * buttonSpacing);

                KillLayoutTween(buttonRect);

                Tweener tween = buttonRect.DOAnchorPosY(targetY, layoutAnimDuration)
                    .SetEase(layoutEase)
                    .SetUpdate(true)
                    .OnComplete(() => {
                        // The completed tween removes its own entry so the dictionary does not
                        // keep finished tweens.
                        if (layoutTweens.ContainsKey(buttonRect))
                        {
                            layoutTweens.Remove(buttonRect);
                        }
                    });

                layoutTweens[buttonRect] = tween;
            }

            visibleIndex++;
        }
    }

    private void TriggerFirstInteraction()
    {
        if (activeInteractionPoints.Count == 0) return;

        InteractionPoint firstPoint = activeInteractionPoints[0];
        // The trigger goes through the button's TriggerInteraction, and only when the point allows
        // interaction and has a button.
        if (firstPoint != null && firstPoint.CanInteract && buttonDictionary.ContainsKey(firstPoint))
        {
            buttonDictionary[firstPoint]?.TriggerInteraction();
        }
    }

    private void KillLayoutTween(RectTransform rt)
    {
        if (rt != null && layoutTweens.ContainsKey(rt))
        {
            Tweener tween = layoutTweens[rt];
            // The IsActive check skips tweens that already finished or were killed; the entry is
            // removed either way.
            if (tween != null && tween.IsActive())
            {
                tween.Kill();
            }
            layoutTweens.Remove(rt);
        }
    }

    private void KillAllLayoutTweens()
    {
        foreach (var kvp in layoutTweens)
        {
            if (kvp.Value != null && kvp.Value.IsActive())
            {
                kvp.Value.Kill();
            }
        }
        layoutTweens.Clear();
    }

    #region 公共接口

    public bool IsInteractionBlocked()
    {
        return isBlocked;
    }

    public void SetCheckOverlayScenes(bool check)
    {
        checkOverlayScenes = check;
        // Enabling re-evaluates the block state at once. Disabling while blocked forces the stack
        // visible, because Update no longer polls.
        if (check)
        {
            UpdateBlockState();
        }
        else if (isBlocked)
        {
            isBlocked = false;
            UpdateVisibility();
        }
    }

    public void ForceRefreshVisibility()
    {
        // Re-reads the block state even when checkOverlayScenes is false.
        UpdateBlockState();
    }

    public void SetDistanceSorting(bool enabled)
    {
        // Disabling keeps the current order and stops further re-sorts.
        enableDistanceSorting = enabled;

        if (enabled && playerTransform == null)
        {
            CachePlayerTransform();
        }

        if (enabled && activeInteractionPoints.Count > 1)
        {
            SortByDistanceImmediate();
            RefreshUI();
        }
    }

    public void SetSortUpdateInterval(float interval)
    {
        // For example, a request of 0.01 becomes 0.05.
        sortUpdateInterval = Mathf.Max(0.05f, interval);
    }

    public void ForceUpdateSorting()
    {
        if (enableDistanceSorting && activeInteractionPoints.Count > 1)
        {
            SortByDistanceImmediate();
            RefreshUI();
        }
    }

    public InteractionPoint GetClosestInteractionPoint()
    {
        if (activeInteractionPoints.Count <= 0) return null;
        // Index 0 is the nearest only while distance sorting is on and the player has been found;
        // otherwise it is the earliest point to enter.
        return activeInteractionPoints[0];
    }

    #endregion
}
