using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;
using System.Collections;

/// <summary>
/// Runs a slot-machine style draw: it fades in a panel, spawns a row of cards showing random
/// events, scrolls them so the chosen event stops at the centre, plays a reveal, reports the
/// result, then fades out and destroys the cards.
/// </summary>
public class EventDrawUIManager : MonoBehaviour
{
    [Header("UI引用")]
    [SerializeField] private CanvasGroup drawCanvasGroup;
    [SerializeField] private RectTransform cardContainer;
    [SerializeField] private GameObject eventCardPrefab;
    
    [Header("抽取设置")]
    [SerializeField] private int visibleCardCount = 7;
    [SerializeField] private float cardSpacing = 500f;
    [SerializeField] private float scrollSpeed = 2000f;
    [SerializeField] private float slowDownDuration = 2.5f;
    
    [Header("动画设置")]
    [SerializeField] private float fadeInDuration = 0.3f;
    [SerializeField] private float fadeOutDuration = 0.3f;
    [SerializeField] private float cardPopDuration = 0.5f;
    
    // 滚动曲线
    [SerializeField] private Ease scrollEase = Ease.OutQuart;
    
    /// <summary>
    /// Parallel lists sharing one index per spawned card, so index i in each refers to the same
    /// card; the RectTransform and CanvasGroup entries may be null.
    /// </summary>
    private List<EventCardUI> eventCards = new();
    private List<RectTransform> eventCardRTs = new();
    private List<CanvasGroup> eventCardCGs = new();
    private List<EventSO> eventCardSOs = new();
    /// <summary>
    /// Snapshot taken from the database at the start of each draw; random card faces are picked
    /// from it.
    /// </summary>
    private List<EventDatabase.EventEntry> availableEvents;
    private EventSO selectedEvent;
    /// <summary>
    /// Index into the card lists of the card that must stop at the centre; -1 means there is none,
    /// and the scroll and reveal are then skipped.
    /// </summary>
    private int targetCardIndex = -1;
    private bool isDrawing = false;
    
    private void Awake()
    {
        // Initialises DOTween with recycling off and safe mode on, before any tween in this class
        // is created.
        DOTween.Init(false, true, null);
        InitializeUI();
        // Unsubscribing first means the handler is registered at most once, even if this runs
        // again.
        EventHandler.RequestDrawEvent -= OnRequestDraw;
        EventHandler.RequestDrawEvent += OnRequestDraw;
    }
    
    private void OnDestroy()
    {
        EventHandler.RequestDrawEvent -= OnRequestDraw;
    }
    
    private void InitializeUI()
    {
        if (drawCanvasGroup != null)
        {
            drawCanvasGroup.alpha = 0;
            drawCanvasGroup.interactable = false;
            drawCanvasGroup.blocksRaycasts = false;
        }
    }
    
    private void OnRequestDraw(EventSO eventSO)
    {
        Debug.Log("收到加载信号，EventSO: " + (eventSO != null ? eventSO.name : "null"));
        // The draw result is passed back to other listeners through the shared event hub, not
        // returned to the caller.
        StartDrawEvent(eventSO, (EventSO outSO) => {
            Debug.Log("抽卡完成，触发回调");
            EventHandler.CallDrawCompletedEvent(outSO);
        });
    }
    
    public void StartDrawEvent(EventSO selectedEvent, System.Action<EventSO> onComplete = null)
    {
        Debug.Log($"StartDrawEvent 被调用，isDrawing: {isDrawing}");
        if (isDrawing) 
        {
            Debug.LogWarning("已在抽卡中，忽略请求");
            return;
        }
        
        isDrawing = true;
        this.selectedEvent = selectedEvent;
        
        // When no database instance exists, availableEvents becomes null and the empty-list branch
        // below handles it.
        availableEvents = EventDatabase.Instance?.GetAvailableEvents();
        Debug.Log($"可用事件数量: {availableEvents?.Count ?? 0}");
        
        if (availableEvents == null || availableEvents.Count == 0)
        {
            Debug.LogWarning("没有可用的事件，直接返回");
            isDrawing = false;
            // With nothing to show, the requested event is reported at once, with no UI.
            onComplete?.Invoke(selectedEvent);
            return;
        }
        
        Debug.Log("确认开始 - 准备显示UI");
        // Steps run strictly in sequence: fade in, spawn cards over several frames, scroll,
        // reveal, report, then fade out after a 0.5 s pause.
        ShowDrawUI(() =>
        {
            Debug.Log("UI显示完成，开始创建卡片");
            StartCoroutine(CreateEventCardsCoroutine(() =>
            {
                Debug.Log("卡片创建完成，开始滚动动画");
                StartScrollAnimation(() =>
                {
                    Debug.Log("滚动动画完成");
                    // The busy flag stays set until the fade-out has finished and the cards are
                    // cleared, so a new request cannot overlap the reveal or fade-out.
                    
                    RevealSelectedCard(() =>
                    {
                        Debug.Log("卡片揭示完成");
                        // The result is reported before the fade-out starts, so listeners react
                        // while the revealed card is still on screen.
                        onComplete?.Invoke(this.selectedEvent);
                        DOVirtual.DelayedCall(0.5f, () => {
                            HideDrawUI(() => isDrawing = false);
                        }).SetUpdate(true);
                    });
                });
            }));
        });
    }
    
    private void ShowDrawUI(System.Action onComplete = null)
    {
        if (drawCanvasGroup != null)
        {
            // Stops any fade still running on the panel so the two tweens do not fight over alpha.
            drawCanvasGroup.DOKill();
            
            // 如果淡入时间为0，直接显示，跳过动画
            if (fadeInDuration <= 0f)
            {
                drawCanvasGroup.alpha = 1;
                drawCanvasGroup.interactable = true;
                drawCanvasGroup.blocksRaycasts = true;
                onComplete?.Invoke();
                return;
            }
            
            // SetUpdate(true) makes the tween ignore Time.timeScale, so the draw still plays while
            // the game is paused.
            drawCanvasGroup.DOFade(1, fadeInDuration)
                .SetUpdate(true)
                .OnComplete(() => 
                {
                    drawCanvasGroup.interactable = true;
                    drawCanvasGroup.blocksRaycasts = true;
                    onComplete?.Invoke();
                });
        }
        else
        {
            onComplete?.Invoke();
        }
    }
    
    private void HideDrawUI(System.Action onComplete = null)
    {
        if (drawCanvasGroup != null)
        {
            // Input is blocked right away, before the fade-out begins, so the cards cannot be
            // clicked while they fade.
            drawCanvasGroup.interactable = false;
            drawCanvasGroup.blocksRaycasts = false;
            
            drawCanvasGroup.DOKill();
            drawCanvasGroup.DOFade(0, fadeOutDuration)
                .SetUpdate(true)
                .OnComplete(() => 
                {
                    // Cards are destroyed only after the panel is invisible, so they do not vanish
                    // in view.
                    ClearEventCards();
                    onComplete?.Invoke();
                });
        }
        else
        {
            ClearEventCards();
            onComplete?.Invoke();
        }
    }
    
    private IEnumerator CreateEventCardsCoroutine(System.Action onComplete)
    {
        // Clears any cards left over from an earlier draw and resets the target before new ones
        // are spawned.
        ClearEventCards();
        targetCardIndex = -1;
        
        if (cardContainer == null || eventCardPrefab == null)
        {
            onComplete?.Invoke();
            yield break;
        }
        
        int totalCards = visibleCardCount;
        // Spreads instantiation across frames; 7 cards gives 7/6 = 1 per frame, while 12 cards
        // would give 2.
        int maxPerFrame = Mathf.Max(1, totalCards / 6);
        int createdThisFrame = 0;
        
        // Centres the row on x = 0: with 7 cards and spacing 500, the start is -1500, so the cards
        // sit at -1500, -1000, …, 1500.
        float startOffset = -(totalCards - 1) * 0.5f * cardSpacing;
        
        for (int i = 0; i < totalCards; i++)
        {
            GameObject cardObj = Instantiate(eventCardPrefab, cardContainer);
            EventCardUI cardUI = cardObj.GetComponent<EventCardUI>();
            var rt = cardObj.GetComponent<RectTransform>();
            var cg = cardObj.GetComponent<CanvasGroup>();
            
            // Cards without an EventCardUI component are not added to the lists, so the list count
            // can be lower than visibleCardCount.
            if (cardUI != null)
            {
                EventSO eventSO = GetRandomEventSOFromDatabase();
                
                cardUI.Init(eventSO);
                
                if (rt != null)
                {
                    float x = startOffset + i * cardSpacing;
                    rt.anchoredPosition = new Vector2(x, 0);
                    rt.localScale = Vector3.zero;
                    rt.DOScale(1, 0.3f).SetDelay(i * 0.03f).SetEase(Ease.OutBack).SetUpdate(true);
                }
                
                eventCards.Add(cardUI);
                eventCardRTs.Add(rt);
                eventCardCGs.Add(cg);
                eventCardSOs.Add(eventSO);
                
                UpdateCardVisuals(rt, cg);
            }
            
            createdThisFrame++;
            if (createdThisFrame >= maxPerFrame)
            {
                createdThisFrame = 0;
                yield return null;
            }
        }
        
        if (selectedEvent != null)
        {
            // If the chosen event already appears among the random faces, the copy nearest the
            // middle becomes the target; with matches at 0 and 5 and centre 3, the distances are 3
            // and 2, so index 5 wins.
            int centerIndex = totalCards / 2;
            int closestDist = int.MaxValue;
            
            for (int i = 0; i < eventCardSOs.Count; i++)
            {
                if (eventCardSOs[i] == selectedEvent)
                {
                    int dist = Mathf.Abs(i - centerIndex);
                    if (dist < closestDist)
                    {
                        closestDist = dist;
                        targetCardIndex = i;
                    }
                }
            }
            
            // If no card matched, the middle card is overwritten to show the chosen event. This
            // keeps the outcome fixed no matter which faces were rolled.
            if (targetCardIndex == -1 && eventCards.Count > centerIndex)
            {
                targetCardIndex = centerIndex;
                eventCards[targetCardIndex].Init(selectedEvent);
                eventCardSOs[targetCardIndex] = selectedEvent;
            }
        }
        
        // Waits one more frame before the scroll starts, after the last card has been created.
        yield return null;
        onComplete?.Invoke();
    }
    
    private EventSO GetRandomEventSOFromDatabase()
    {
        if (availableEvents == null || availableEvents.Count == 0)
        {
            return null;
        }
        
        // The integer overload's upper bound is exclusive, so every entry can be picked, and
        // repeats across cards are allowed.
        int randomIndex = UnityEngine.Random.Range(0, availableEvents.Count);
        return availableEvents[randomIndex].eventSO;
    }
    
    private void MoveCards(float deltaX)
    {
        if (eventCardRTs.Count == 0) return;
        
        // Cards wrap inside a window one row wide. With 7 cards and spacing 500, totalWidth is
        // 3500 and wrapMinX is -2500, so x stays within [-2500, 1000]. A card at 1500 jumps to
        // -2000 on the first move.
        float totalWidth = eventCardRTs.Count * cardSpacing;
        float wrapMinX = -(totalWidth * 0.5f) - (cardSpacing * 1.5f);
        
        for (int i = 0; i < eventCardRTs.Count; i++)
        {
            RectTransform rt = eventCardRTs[i];
            // Null entries are skipped, so they are neither moved nor wrapped.
            if (rt == null) continue;
            
            Vector2 pos = rt.anchoredPosition;
            pos.x -= deltaX;
            
            if (pos.x < wrapMinX) 
            {
                pos.x += totalWidth;
            }
            else if (pos.x > wrapMinX + totalWidth)
            {
                pos.x -= totalWidth;
            }
            
            rt.anchoredPosition = pos;
            
            CanvasGroup cg = (i < eventCardCGs.Count) ? eventCardCGs[i] : null;
            // Scale and alpha are recomputed after every step, so the cards shrink and fade as
            // they leave the centre.
            UpdateCardVisuals(rt, cg);
        }
    }
    
    private void StartScrollAnimation(System.Action onComplete = null)
    {
        // Without cards or a target, there is nothing to aim at, so the scroll is skipped and the
        // chain carries on.
        if (cardContainer == null || eventCards.Count == 0 || targetCardIndex == -1)
        {
            onComplete?.Invoke();
            return;
        }
        
        // 延迟 0.25秒 再开始滚动
        DOVirtual.DelayedCall(0.25f, () =>
        {
            RectTransform targetRT = eventCardRTs[targetCardIndex];
            float currentTargetX = targetRT.anchoredPosition.x;
            float totalWidth = eventCardRTs.Count * cardSpacing;
            
            // 滚动3圈
            // 距离越长，匀速过程越长，看起来越不像插值补间
            float fullRounds = 3f; 
            // Moving left by the target's own x plus whole row widths brings it back to x = 0
            // after wrapping; a target at 1000 with width 3500 gives 1000 + 10500 = 11500.
            float targetX = currentTargetX + (totalWidth * fullRounds);
            
            if (targetX < totalWidth * 2) targetX += totalWidth; // 向前滚

            float currentScroll = 0;
            // With the default slowDownDuration of 2.5 s, the scroll lasts 4 s.
            float slowTime = slowDownDuration + 1.5f; // 总时长
            
            // 用缓动曲线控制位置，实现匀速+缓停
            
            DOTween.To(() => currentScroll, x => {
                // 这里只管位置，完全不管速度
                float delta = x - currentScroll;
                currentScroll = x;
                // The tween drives a running total, and only the change since the last update is
                // applied, so the wrapping in MoveCards acts on small steps.
                MoveCards(delta);
            }, targetX, slowTime)
            .SetEase(scrollEase)
            .OnComplete(() => {
                // Corrects any leftover offset so the target ends exactly centred.
                SnapToTarget();
                onComplete?.Invoke();
            })
            .SetUpdate(true);
            
        }).SetUpdate(true);
    }
    
    private void SnapToTarget()
    {
        if (targetCardIndex == -1) return;
        
        RectTransform targetRT = eventCardRTs[targetCardIndex];
        float currentTargetX = targetRT.anchoredPosition.x;
        
        // Moving every card by the target's x puts the target at 0 while the spacing between cards
        // stays the same.
        float overshoot = Mathf.Abs(currentTargetX);
        if (overshoot > 0.01f)
        {
            MoveCards(currentTargetX);
        }
    }
    
    private void UpdateCardVisuals(RectTransform cardRT, CanvasGroup cg)
    {
        if (cardRT == null) return;
        
        float distanceToCenter = Mathf.Abs(cardRT.anchoredPosition.x);
        // Falloff reaches its limit at 1.5 spacings (750 by default): a card at x = 375 gets scale
        // 0.85 and alpha 0.7; at 750 or beyond, 0.7 and 0.4.
        float maxDist = cardSpacing * 1.5f;
        
        float scale = Mathf.Lerp(1f, 0.7f, Mathf.Clamp01(distanceToCenter / maxDist));
        cardRT.localScale = Vector3.one * scale;
        
        if (cg != null)
        {
            float alpha = Mathf.Lerp(1f, 0.4f, Mathf.Clamp01(distanceToCenter / maxDist));
            cg.alpha = alpha;
        }
    }
    
    private void RevealSelectedCard(System.Action onComplete = null)
    {
        if (targetCardIndex == -1)
        {
            onComplete?.Invoke();
            return;
        }
        
        EventCardUI selectedCard = eventCards[targetCardIndex];
        
        // Every other card shrinks to half size and fades out over 0.3 s, leaving the target
        // alone.
        for (int i = 0; i < eventCards.Count; i++)
        {
            if (eventCards[i] != selectedCard && eventCards[i] != null)
            {
                var rt = eventCardRTs[i];
                var cg = eventCardCGs[i];
                
                if (rt != null) rt.DOScale(0.5f, 0.3f).SetUpdate(true);
                if (cg != null) cg.DOFade(0, 0.3f).SetUpdate(true);
            }
        }
        
        RectTransform centerRT = eventCardRTs[targetCardIndex];
        if (centerRT != null)
        {
            // The target dips slightly first, then pops to 1.3× with an overshooting ease.
            centerRT.DOScale(0.95f, 0.1f).SetUpdate(true).OnComplete(() => {
                centerRT.DOScale(1.3f, cardPopDuration).SetEase(Ease.OutBack).SetUpdate(true);
            });
            
            // Two yoyo loops tilt the card to 5 degrees and back over 0.4 s in total.
            centerRT.DORotate(new Vector3(0, 0, 5f), 0.2f).SetLoops(2, LoopType.Yoyo).SetUpdate(true);
        }
        
        // The chain continues after a fixed delay, 1 s by default, and does not wait for the
        // tweens to finish.
        DOVirtual.DelayedCall(cardPopDuration + 0.5f, () => 
        {
            onComplete?.Invoke();
        }).SetUpdate(true);
    }
    
    private void ClearEventCards()
    {
        foreach (var card in eventCards)
        {
            if (card != null)
            {
                // Destroy takes effect at the end of the frame, but the lists are emptied at once
                // so no stale indices remain.
                Destroy(card.gameObject);
            }
        }
        eventCards.Clear();
        eventCardRTs.Clear();
        eventCardCGs.Clear();
        eventCardSOs.Clear();
    }
}
