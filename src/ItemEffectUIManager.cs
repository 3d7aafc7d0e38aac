/*
 * Shows a popup for one item gain or loss and waits for it to be dismissed. Initialize stores the
 * item, count, loss flag and callback. SetupUI then tints the title, icon box and background,
 * shows the decorative patterns only for gains, spawns an ItemCard under the card holder and
 * slides it in. A click on the clickable image, or ForceComplete, completes the popup once, stops
 * further hits on the image and invokes the callback. SetupUI uses colors cached in Awake, so
 * Awake must run before Initialize.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = System.Random;

public class ItemEffectUIManager : MonoBehaviour, IPointerClickHandler
{
    [Header("UI引用")]
    [SerializeField] private Image clickableImage;
    [SerializeField] private ItemCard itemCardPrefab;
    [SerializeField] private RectTransform itemCardTransform;
    [SerializeField] private TMP_Text effectTitleText;
    [SerializeField] private Image imgIconBox;
    [SerializeField] private GameObject imgPatterns;
    [SerializeField] private GameObject gainParticular1;
    [SerializeField] private GameObject gainParticular2;
    [SerializeField] private Image imgBG;

    private string currentItemID;
    private int currentItemCount;
    private Action onCompleteCallback;
    private bool isCompleted = false;
    private bool isLossEffect = false;
    
    private Color gainColor;
    private Color lossColor;
    private void Awake()
    {
        // Falls back to this object's own Image, and OnPointerClick compares hits against whatever
        // is stored here.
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
    /// 初始化UI
    /// </summary>
    /// <param name="itemID">道具ID</param>
    /// <param name="count">道具数量</param>
    /// <param name="isLoss">是否为失去效果</param>
    /// <param name="onComplete">完成回调</param>
    public void Initialize(string itemID, int count, bool isLoss, Action onComplete = null)
    {
        currentItemID = itemID;
        currentItemCount = count;
        onCompleteCallback = onComplete;
        isLossEffect = isLoss;

        SetupUI();

        Debug.Log($"ItemEffectUIManager] 初始化完成: {itemID} x{count} ({(isLoss ? "失去" : "获得")})");
    }

    /// <summary>
    /// 设置UI显示
    /// </summary>
    private void SetupUI()
    {
        // With no item ID nothing is tinted, spawned or animated, yet a click can still complete
        // the popup.
        if (string.IsNullOrEmpty(currentItemID))
        {
            return;
        }
        Color useColor = isLossEffect ? lossColor : gainColor;
        // Gains keep a white background, while losses tint it red like the title and icon box.
        Color useColorBg = isLossEffect ? lossColor : Color.white;
        if (effectTitleText != null)
        {
            effectTitleText.text = isLossEffect ? "失去物品" : "获得物品";
            effectTitleText.color = useColor;
        }

        SetImageColor(imgIconBox, useColor);
        SetImageColor(imgBG, useColorBg);

        SetPatternActive(imgPatterns, !isLossEffect);
        SetPatternActive(gainParticular1, !isLossEffect);
        SetPatternActive(gainParticular2, !isLossEffect);

        // A card is instantiated on every call, so a second Initialize adds a second card.
        if (itemCardPrefab != null && itemCardTransform != null)
        {
            ItemCard card = Instantiate(itemCardPrefab, itemCardTransform);
            card.Initialize(currentItemID, currentItemCount);
        }
        
        StartCardEntryAnimation();
    }

    private void SetImageColor(Image img, Color color)
    {
        if (img != null)
        {
            // Only RGB is taken from the new color, and the image keeps its own alpha.
            float a = img.color.a;
            Color c = new Color(color.r,color.g,color.b,a);
            img.color = c;
        }
    }
    private void SetPatternActive(GameObject obj, bool active)
    {
        if (obj != null)
        {
            obj.SetActive(active);
        }
    }

    /// <summary>
    /// 卡片进入动画
    /// </summary>
    private void StartCardEntryAnimation()
    {
        if (itemCardTransform == null)
        {
            return;
        }

        // Loss cards drop in from 500 units above and gain cards rise from 500 below, and both
        // ease to the anchored origin with an overshoot.
        float startY = isLossEffect ? 500f : -500f;

        itemCardTransform.localPosition = new Vector3(0, startY, 0);
        itemCardTransform.DOAnchorPos(Vector2.zero, 0.5f)
            .SetEase(Ease.OutBack)
            .SetUpdate(true);  // 使用不受TimeScale影响的更新方式
    }

    /// <summary>
    /// 点击屏幕触发消散动画
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (isCompleted)
        {
            return;
        }

        if (eventData.pointerCurrentRaycast.gameObject != null)
        {
            // A hit on another raycast target, such as a child with its own Image, is ignored.
            if (eventData.pointerCurrentRaycast.gameObject.GetComponent<Image>() == clickableImage)
            {
                if (itemCardTransform != null)
                {
                    // Shrinks to 0.9 in 0.1 s and back as a two-loop yoyo.
                    itemCardTransform.DOScale(0.9f, 0.1f)
                        .SetLoops(2, LoopType.Yoyo)
                        .SetUpdate(true);  // 使用不受TimeScale影响的更新方式
                }
                
                // Completes at once, so the callback runs while the pulse is still playing.
                PlayComplete();
            }
        }
    }

    /// <summary>
    /// 播放完成动画
    /// </summary>
    private void PlayComplete()
    {
        isCompleted = true;
        if (clickableImage != null)
        {
            clickableImage.raycastTarget = false;
        }
        onCompleteCallback?.Invoke();
    }


    /// <summary>
    /// 强制完成（外部调用）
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
        if (itemCardTransform != null)
        {
            // Stops tweens still targeting the card holder when the popup is destroyed.
            itemCardTransform.DOKill();
        }
    }
}
