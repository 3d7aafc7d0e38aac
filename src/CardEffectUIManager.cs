/*
 * Drives a full-screen overlay that shows a set of cards under a themed title and waits for a
 * click. Subclasses call Show with their items and a card factory; BlsEffectUIManager's factory
 * uses SpawnCard. Show resets the completion state, replaces any earlier cards and starts the
 * entry tween. A click on clickableImage itself, or ForceComplete, runs PlayComplete, which turns
 * off further clicks and invokes the stored callback at most once per Show.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 卡片获得/失去/强化的全屏展示（祝福与奇物共用）：Show 生成卡片并播放入场，
/// 点击 clickableImage（或 ForceComplete）后只触发一次完成回调。
/// </summary>
public abstract class CardEffectUIManager<TCard> : MonoBehaviour, IPointerClickHandler where TCard : MonoBehaviour
{
    [Header("UI引用")]
    [SerializeField] private Image clickableImage;
    [SerializeField] protected TCard cardPrefab;
    [SerializeField] private RectTransform cardContainer;
    [SerializeField] private TMP_Text effectTitleText;
    [SerializeField] private Image imgIconBox;
    [SerializeField] private GameObject imgPatterns;
    [SerializeField] private GameObject gainParticular1;
    [SerializeField] private GameObject gainParticular2;
    [SerializeField] private Image imgBG;

    protected readonly List<TCard> spawnedCards = new List<TCard>();
    private Action onCompleteCallback;
    private bool isCompleted = false;

    protected Color gainColor;
    protected Color lossColor;
    protected Color enhanceColor;

    private void Awake()
    {
        // Falls back to an Image on the same object; raycastTarget must be on for OnPointerClick
        // to receive clicks on it.
        if (clickableImage == null)
        {
            clickableImage = GetComponent<Image>();
        }

        if (clickableImage != null)
        {
            clickableImage.raycastTarget = true;
        }

        // The colors are only read here, so subclasses can rely on them only after Awake has run.
        gainColor = Settings.ColorSettings.goldenColor;
        lossColor = Settings.ColorSettings.redColor;
        enhanceColor = Settings.ColorSettings.blueColor;
    }

    /// <summary>
    /// 设置标题与配色，用 createCard 为每一项生成卡片，并播放入场动画
    /// </summary>
    protected void Show<TItem>(List<TItem> items, Action onComplete, string title, Color color, bool isLoss, Func<TItem, TCard> createCard)
    {
        onCompleteCallback = onComplete;
        // Resetting the flag and turning the raycast back on undoes PlayComplete, so one overlay
        // can be shown again.
        isCompleted = false;

        if (clickableImage != null)
        {
            clickableImage.raycastTarget = true;
        }

        if (effectTitleText != null)
        {
            effectTitleText.text = title;
            effectTitleText.color = color;
        }

        SetImageColor(imgIconBox, color);
        // SetImageColor keeps each image's own alpha; the background gets lossColor only for
        // losses and white otherwise.
        SetImageColor(imgBG, isLoss ? lossColor : Color.white);

        SetObjectActive(imgPatterns, !isLoss);
        SetObjectActive(gainParticular1, !isLoss);
        SetObjectActive(gainParticular2, !isLoss);

        // Previous cards are destroyed first, so repeated Show calls do not stack cards.
        ClearCards();
        if (cardPrefab != null && cardContainer != null)
        {
            foreach (var item in items ?? new List<TItem>())
            {
                TCard card = createCard(item);
                if (card != null) spawnedCards.Add(card);
            }
        }

        StartCardEntryAnimation(isLoss);

        Debug.Log($"[{GetType().Name}] 初始化完成: {spawnedCards.Count}张卡片 ({title})");
    }

    /// <summary>
    /// 在卡片容器中生成一张卡片
    /// </summary>
    protected TCard SpawnCard()
    {
        return Instantiate(cardPrefab, cardContainer);
    }

    private void SetImageColor(Image img, Color color)
    {
        if (img != null)
        {
            // Only RGB is replaced; e.g. an image at alpha 0.5 stays at 0.5.
            float a = img.color.a;
            img.color = new Color(color.r, color.g, color.b, a);
        }
    }

    private void SetObjectActive(GameObject obj, bool active)
    {
        if (obj != null)
        {
            obj.SetActive(active);
        }
    }

    private void ClearCards()
    {
        foreach (var card in spawnedCards)
        {
            if (card != null)
            {
                Destroy(card.gameObject);
            }
        }
        spawnedCards.Clear();
    }

    /// <summary>
    /// 卡片进入动画：失去从上方落下，获得/强化从下方升起
    /// </summary>
    private void StartCardEntryAnimation(bool isLoss)
    {
        if (cardContainer == null)
        {
            return;
        }

        float startY = isLoss ? 500f : -500f;
        // Killing a running tween first keeps a re-show from fighting the previous entry;
        // SetUpdate(true) uses unscaled time, so it also plays while Time.timeScale is 0.
        cardContainer.DOKill();
        cardContainer.localPosition = new Vector3(0, startY, 0);
        cardContainer.DOAnchorPos(Vector2.zero, 0.5f)
            .SetEase(Ease.OutBack)
            .SetUpdate(true);
    }

    /// <summary>
    /// 点击背景关闭
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (isCompleted)
        {
            return;
        }

        // Only a raycast hit on clickableImage completes the view, so clicks that land on cards do
        // not close it.
        if (eventData.pointerCurrentRaycast.gameObject != null &&
            eventData.pointerCurrentRaycast.gameObject.GetComponent<Image>() == clickableImage)
        {
            if (cardContainer != null)
            {
                // Click feedback: a 0.1 s shrink to 0.9 and back, made of two yoyo loops, that
                // plays alongside completion.
                cardContainer.DOScale(0.9f, 0.1f)
                    .SetLoops(2, LoopType.Yoyo)
                    .SetUpdate(true);
            }

            PlayComplete();
        }
    }

    private void PlayComplete()
    {
        isCompleted = true;
        if (clickableImage != null)
        {
            clickableImage.raycastTarget = false;
        }
        // The field is cleared before the call, so a callback that calls Show again keeps its new
        // callback, and the old one cannot run twice.
        var callback = onCompleteCallback;
        onCompleteCallback = null;
        callback?.Invoke();
    }

    /// <summary>
    /// 强制完成（外部调用，跳过展示）
    /// </summary>
    public void ForceComplete()
    {
        if (isCompleted)
        {
            return;
        }

        PlayComplete();
    }

    private void OnDestroy()
    {
        if (cardContainer != null)
        {
            cardContainer.DOKill();
        }
    }
}
