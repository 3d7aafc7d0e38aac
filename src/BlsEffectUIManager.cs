using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 祝福获得/失去/强化的全屏展示：Initialize 生成并播放卡片入场，
/// 点击 clickableImage（或 ForceComplete）后只触发一次完成回调。
/// </summary>
public class BlsEffectUIManager : MonoBehaviour, IPointerClickHandler
{
    [Header("UI引用")]
    [SerializeField] private Image clickableImage;
    [SerializeField] private BlessingCard blessingCardPrefab;
    [SerializeField] private RectTransform cardContainer;
    [SerializeField] private TMP_Text effectTitleText;
    [SerializeField] private Image imgIconBox;
    [SerializeField] private GameObject imgPatterns;
    [SerializeField] private GameObject gainParticular1;
    [SerializeField] private GameObject gainParticular2;
    [SerializeField] private Image imgBG;

    private readonly List<BlessingCard> spawnedCards = new List<BlessingCard>();
    private Action onCompleteCallback;
    private BlessingUIEffectType effectType;
    private bool isCompleted = false;

    private Color gainColor;
    private Color lossColor;
    private Color enhanceColor;

    private void Awake()
    {
        if (clickableImage == null)
        {
            clickableImage = GetComponent<Image>();
        }

        if (clickableImage != null)
        {
            clickableImage.raycastTarget = true;
        }

        gainColor = Settings.ColorSettings.goldenColor;
        lossColor = Settings.ColorSettings.redColor;
        enhanceColor = Settings.ColorSettings.blueColor;
    }

    /// <summary>
    /// 展示单个祝福（逐一模式）
    /// </summary>
    public void Initialize(BlessingSelectableItem item, Action onComplete, BlessingUIEffectType type)
    {
        Initialize(item != null ? new List<BlessingSelectableItem> { item } : new List<BlessingSelectableItem>(), onComplete, type);
    }

    /// <summary>
    /// 同时展示多个祝福（统一模式）
    /// </summary>
    public void Initialize(List<BlessingSelectableItem> items, Action onComplete, BlessingUIEffectType type)
    {
        onCompleteCallback = onComplete;
        effectType = type;
        isCompleted = false;

        if (clickableImage != null)
        {
            clickableImage.raycastTarget = true;
        }

        SetupUI(items ?? new List<BlessingSelectableItem>());

        Debug.Log($"[BlsEffectUIManager] 初始化完成: {spawnedCards.Count}个祝福 ({GetTitle()})");
    }

    private void SetupUI(List<BlessingSelectableItem> items)
    {
        bool isLoss = effectType == BlessingUIEffectType.Loss;
        Color useColor = effectType switch
        {
            BlessingUIEffectType.Loss => lossColor,
            BlessingUIEffectType.Enhance => enhanceColor,
            _ => gainColor
        };
        Color useColorBg = isLoss ? lossColor : Color.white;

        if (effectTitleText != null)
        {
            effectTitleText.text = GetTitle();
            effectTitleText.color = useColor;
        }

        SetImageColor(imgIconBox, useColor);
        SetImageColor(imgBG, useColorBg);

        SetObjectActive(imgPatterns, !isLoss);
        SetObjectActive(gainParticular1, !isLoss);
        SetObjectActive(gainParticular2, !isLoss);

        ClearCards();
        if (blessingCardPrefab != null && cardContainer != null)
        {
            foreach (var item in items)
            {
                if (item == null || item.GetBlessing() == null) continue;

                BlessingCard card = Instantiate(blessingCardPrefab, cardContainer);
                card.Initialize(item);
                spawnedCards.Add(card);
            }
        }

        StartCardEntryAnimation(isLoss);
    }

    private string GetTitle()
    {
        return effectType switch
        {
            BlessingUIEffectType.Loss => "失去祝福",
            BlessingUIEffectType.Enhance => "强化祝福",
            _ => "获得祝福"
        };
    }

    private void SetImageColor(Image img, Color color)
    {
        if (img != null)
        {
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

        if (eventData.pointerCurrentRaycast.gameObject != null &&
            eventData.pointerCurrentRaycast.gameObject.GetComponent<Image>() == clickableImage)
        {
            if (cardContainer != null)
            {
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
