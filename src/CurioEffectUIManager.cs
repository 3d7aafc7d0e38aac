using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 奇物获得/失去的全屏展示：Initialize 生成并播放卡片入场，
/// 点击 clickableImage（或 ForceComplete）后只触发一次完成回调。
/// </summary>
public class CurioEffectUIManager : MonoBehaviour, IPointerClickHandler
{
    [Header("UI引用")]
    [SerializeField] private Image clickableImage;
    [SerializeField] private CurioCard curioCardPrefab;
    [SerializeField] private RectTransform cardContainer;
    [SerializeField] private TMP_Text effectTitleText;
    [SerializeField] private Image imgIconBox;
    [SerializeField] private GameObject imgPatterns;
    [SerializeField] private GameObject gainParticular1;
    [SerializeField] private GameObject gainParticular2;
    [SerializeField] private Image imgBG;

    private readonly List<CurioCard> spawnedCards = new List<CurioCard>();
    private Action onCompleteCallback;
    private bool isLossEffect = false;
    private bool isCompleted = false;

    private Color gainColor;
    private Color lossColor;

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
    }

    /// <summary>
    /// 展示单个奇物（逐一模式）
    /// </summary>
    public void Initialize(CurioSO curio, Action onComplete, bool isLoss)
    {
        Initialize(curio != null ? new List<CurioSO> { curio } : new List<CurioSO>(), onComplete, isLoss);
    }

    /// <summary>
    /// 同时展示多个奇物（统一模式）
    /// </summary>
    public void Initialize(List<CurioSO> curios, Action onComplete, bool isLoss)
    {
        onCompleteCallback = onComplete;
        isLossEffect = isLoss;
        isCompleted = false;

        if (clickableImage != null)
        {
            clickableImage.raycastTarget = true;
        }

        SetupUI(curios ?? new List<CurioSO>());

        Debug.Log($"[CurioEffectUIManager] 初始化完成: {spawnedCards.Count}个奇物 ({(isLoss ? "失去" : "获得")})");
    }

    private void SetupUI(List<CurioSO> curios)
    {
        Color useColor = isLossEffect ? lossColor : gainColor;
        Color useColorBg = isLossEffect ? lossColor : Color.white;

        if (effectTitleText != null)
        {
            effectTitleText.text = isLossEffect ? "失去奇物" : "获得奇物";
            effectTitleText.color = useColor;
        }

        SetImageColor(imgIconBox, useColor);
        SetImageColor(imgBG, useColorBg);

        SetObjectActive(imgPatterns, !isLossEffect);
        SetObjectActive(gainParticular1, !isLossEffect);
        SetObjectActive(gainParticular2, !isLossEffect);

        ClearCards();
        if (curioCardPrefab != null && cardContainer != null)
        {
            foreach (var curio in curios)
            {
                if (curio == null) continue;

                CurioCard card = Instantiate(curioCardPrefab, cardContainer);
                card.Initialize(curio);
                card.UpdateUsageCountDisplay(!isLossEffect);
                spawnedCards.Add(card);
            }
        }

        StartCardEntryAnimation();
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
    /// 卡片进入动画：失去从上方落下，获得从下方升起
    /// </summary>
    private void StartCardEntryAnimation()
    {
        if (cardContainer == null)
        {
            return;
        }

        float startY = isLossEffect ? 500f : -500f;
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
