/*
 * Shows one shop product as a clickable card, with icon, rarity background, star, name and cost
 * taken from the product passed to Initialize. Availability is checked again whenever any item
 * count changes. An unbuyable product dims, locks and overlays the card and clears its selection.
 * Cost text is polled each frame and rewritten only when the value changes. Hover, click and
 * selection play DOTween animations that ignore time scale, and a click hands the product and this
 * card to the UI manager.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.EventSystems;

public class ProductItemUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [Header("UI元素")]
    [SerializeField] private Image img_ProductIcon;
    [SerializeField] private Image img_RarityBg;
    [SerializeField] private Image img_Outline; // 选中描边
    [SerializeField] private Image img_Highlight; // 悬停遮罩
    [SerializeField] private TMP_Text tmpText_Cost;
    [SerializeField] private Image img_RarityStar; // 稀有度星星
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private TMP_Text tmpTedxt_Name;

    [Header("已售完提示")]
    [SerializeField] private GameObject cantBuyOverlay; // 已售完遮罩
    [SerializeField] private TMP_Text tmpText_CantBuy; // 已售完文字

    // 数据
    private IShopProduct product;
    private ShopUIManager uiManager;
    private RarityConfig rarityConfig;

    // 状态
    private bool isSelected;
    private bool isAvailable;

    [Header("音效设置")]
    [SerializeField] private AudioClip clickSoundClip;

    // 优化缓存
    private int lastCost = -1;

    private void OnEnable()
    {
        ItemEventHandler.OnItemCountChanged += ItemEventHandler_OnItemCountChanged;
    }

    /// <summary>
    /// Polls GetCost every frame so price changes show without an event; lastCost holds the last
    /// written value, so text is rebuilt only when it differs, for example when 30 becomes 24.
    /// </summary>
    private void Update()
    {
        // 优化：只在价格变化时更新文本
        if (product != null)
        {
            var currentCost = product.GetCost();
            if (currentCost != lastCost)
            {
                lastCost = currentCost;
                if (tmpText_Cost != null)
                {
                    tmpText_Cost.text = $"<sprite=0> x {currentCost}";
                }
            }
        }
    }

    /// <summary>
    /// All three arguments are ignored: any item count change, in any storage, rechecks
    /// availability.
    /// </summary>
    private void ItemEventHandler_OnItemCountChanged(string arg1, int arg2, ItemStorageType arg3)
    {
        // 当宇宙碎片数量变化时，更新商品可用状态
        UpdateAvailability();
    }

    /// <summary>
    /// Paired with the OnEnable subscription so a disabled or destroyed card stops receiving count
    /// changes.
    /// </summary>
    private void OnDisable()
    {
        ItemEventHandler.OnItemCountChanged -= ItemEventHandler_OnItemCountChanged;
    }

    public void Initialize(IShopProduct product, ShopUIManager uiManager, RarityConfig rarityConfig)
    {
        this.product = product;
        this.uiManager = uiManager;
        this.rarityConfig = rarityConfig;

        // Display comes first, then availability, then a cleared selection, so a reused card
        // always starts unselected.
        UpdateDisplay();
        UpdateAvailability();
        SetSelected(false);
    }

    private void UpdateDisplay()
    {
        if (product == null) return;

        // 设置图标
        if (img_ProductIcon != null)
        {
            img_ProductIcon.sprite = product.GetProductIcon();
        }

        // 设置稀有度背景
        if (img_RarityBg != null && rarityConfig != null)
        {
            ItemRarity displayRarity = product.GetDisplayRarity();
            img_RarityBg.sprite = rarityConfig.GetRarityData(displayRarity)?.productItemRarityBg;
        }

        // 设置稀有度星星
        if (img_RarityStar != null && rarityConfig != null && tmpTedxt_Name != null)
        {
            ItemRarity starRarity = product.GetStarRarity();
            img_RarityStar.sprite = rarityConfig.GetStarIcon(starRarity);
            tmpTedxt_Name.text = product.GetProductName();
        }

        // 设置价格
        lastCost = product.GetCost();
        if (tmpText_Cost != null)
        {
            tmpText_Cost.text = $"<sprite=0> x {lastCost}";
        }
    }

    /// <summary>
    /// 更新可用性
    /// </summary>
    public void UpdateAvailability()
    {
        isAvailable = product != null && product.IsAvailable();

        // 设置可点击状态
        if (canvasGroup != null)
        {
            // Unbuyable cards are half transparent and, through this canvas group, take neither
            // interaction nor raycasts; a missing product counts as unbuyable.
            canvasGroup.alpha = isAvailable ? 1f : 0.5f;
            canvasGroup.interactable = isAvailable;
            canvasGroup.blocksRaycasts = isAvailable;
        }

        // 显示/隐藏已售完遮罩
        if (cantBuyOverlay != null)
        {
            cantBuyOverlay.SetActive(!isAvailable);
        }

        // 如果不可购买且当前是选中状态，取消选中
        if (!isAvailable && isSelected)
        {
            SetSelected(false);
        }
    }

    public void SetSelected(bool selected)
    {
        isSelected = selected;

        if (img_Outline != null)
        {
            if (selected)
            {
                img_Outline.gameObject.SetActive(true);
                //使用DOTWeen制作描边动画
                img_Outline.transform.localScale = Vector3.zero;
                // Starts the outline at scale zero and grows it to full over 0.2 s with an
                // overshooting ease; SetUpdate(true) keeps it running while time scale is zero.
                img_Outline.transform.DOScale(Vector3.one, 0.2f).SetEase(Ease.OutBack).SetUpdate(true);
            }
            else
            {
                img_Outline.gameObject.SetActive(false);
                // Killing the scale tween stops a half-finished grow from continuing on the hidden
                // outline.
                img_Outline.transform.DOKill();
            }
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Hover effects start only on buyable cards; exit has no such guard, so leaving always
        // fades the highlight and resets the scale.
        if (!isAvailable) return;

        // 显示悬停遮罩
        if (img_Highlight != null)
        {
            img_Highlight.gameObject.SetActive(true);
            img_Highlight.DOFade(1f, 0.1f).From(0f).SetUpdate(true);
        }

        // 放大效果
        transform.DOScale(1.05f, 0.1f).SetUpdate(true);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (img_Highlight != null)
        {
            // The highlight is hidden only after its fade ends; the check inside the callback
            // covers the image being destroyed first.
            img_Highlight.DOFade(0f, 0.1f).SetUpdate(true).OnComplete(() =>
            {
                if (img_Highlight != null)
                {
                    img_Highlight.gameObject.SetActive(false);
                }
            });
        }

        // 恢复大小
        transform.DOScale(1f, 0.1f).SetUpdate(true);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // 点击动画
        transform.DOPunchScale(Vector3.one * 0.1f, 0.2f, 10, 1f).SetUpdate(true);

        // 通知UI管理器（即使不可用也允许选中 UI）
        uiManager?.SelectProduct(product, this);

        // 播放点击音效（即使不可用也允许）
        AudioManager.Instance?.PlaySoundByClip(clickSoundClip);
    }

    /// <summary>
    /// 获取商品数据
    /// </summary>
    public IShopProduct GetProduct()
    {
        return product;
    }

    /// <summary>
    /// 转换祝福稀有度到神之赞歌稀有度
    /// </summary>
    private ItemRarity ConvertBlessingToItemRarity(BlsRarity blessingRarity)
    {
        // Any value other than one, two or three stars falls back to one star.
        return blessingRarity switch
        {
            BlsRarity.OneStar => ItemRarity.OneStar,
            BlsRarity.TwoStar => ItemRarity.TwoStar,
            BlsRarity.ThreeStar => ItemRarity.ThreeStar,
            _ => ItemRarity.OneStar
        };
    }

    private void OnDestroy()
    {
        // 清理所有 DOTween 动画，防止内存泄漏
        transform.DOKill();
        img_Outline?.transform.DOKill();
        img_Highlight?.DOKill();
    }
}
