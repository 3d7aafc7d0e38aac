/*
 * Drives one tile in a collection grid. Initialize stores the product, its owning UI manager and
 * the rarity config, and reads the discovered flag once. UpdateDisplay then paints the name, icon,
 * rarity background, star and CanvasGroup state, and SetSelected(false) resets the outline.
 * Pointer handlers add a hover highlight and scale, and a click punches the scale, reports the
 * tile to the manager through SelectProduct and plays a sound; all three do nothing for
 * undiscovered products. The manager later calls SetSelected on every tile to move the outline,
 * every tween ignores Time.timeScale, and OnDestroy kills the ones this tile starts.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

/// <summary>
/// 图鉴物品UI基类
/// 
/// 职责：
/// - 作为所有图鉴物品（祝福、符卡、怪物等）的UI父类
/// - 处理通用的UI交互（高亮、选中、点击等动画）
/// - 提供统一的数据绑定接口
/// - 子类只需重写 UpdateDisplay 来定制特定类型的显示逻辑
/// </summary>
public class BaseCollectionItemUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [Header("UI元素")]
    [SerializeField] protected Image img_ProductIcon;      // 产品图标
    [SerializeField] protected Image img_RarityBg;         // 稀有度背景
    [SerializeField] protected Image img_Outline;          // 外框
    [SerializeField] protected Image img_Highlight;        // 高亮遮罩
    [SerializeField] protected Image img_RarityStar;       // 稀有度星级图标
    /// <summary>
    /// When the product is undiscovered, UpdateDisplay dims this group to 0.6 alpha and turns off
    /// interaction and raycast blocking, so pointer events do not reach the tile through it; the
    /// handlers still check isDiscovered themselves for tiles with no group assigned.
    /// </summary>
    [SerializeField] protected CanvasGroup canvasGroup;    // CanvasGroup用于整体透明度和交互状态
    [SerializeField] protected TMP_Text tmpText_Name;      // 产品名称
    
    [Header("音效设置")]
    [SerializeField] protected AudioClip clickSoundClip;   // 点击音效
    
    // 数据引用
    protected ICollectionProduct product;                 // 产品数据
    protected BaseCollectionUIManager uiManager;          // UI管理器
    protected RarityConfig rarityConfig;                  // 稀有度配置
    protected bool isSelected = false;                    // 是否被选中
    /// <summary>
    /// Copied from the product once in Initialize; a later change on the product is not seen until
    /// Initialize runs again.
    /// </summary>
    protected bool isDiscovered = false;                  // 是否已解锁
    
    /// <summary>
    /// 初始化UI显示
    /// </summary>
    public virtual void Initialize(ICollectionProduct product, BaseCollectionUIManager uiManager, RarityConfig rarityConfig)
    {
        this.product = product;
        this.uiManager = uiManager;
        this.rarityConfig = rarityConfig;
        this.isDiscovered = product.IsDiscovered();
        
        // UpdateDisplay has to run after the three fields above are set because it reads all of
        // them; SetSelected(false) then hides any outline the prefab starts with.
        UpdateDisplay();
        SetSelected(false);
    }
    
    /// <summary>
    /// 更新UI显示（子类可重写）
    /// </summary>
    protected virtual void UpdateDisplay()
    {
        // Without a product nothing is painted and the prefab's default visuals stay.
        if (product == null) return;
        
        // 更新名字
        if (tmpText_Name != null)
        {
            tmpText_Name.text = isDiscovered ? product.GetProductName() : "？？？";
        }
        
        // 更新图标
        if (img_ProductIcon != null)
        {
            // A null sprite is not assigned as-is with a visible color, because an Image without a
            // sprite draws a plain white quad; the clear color hides it instead.
            if (product.GetProductIcon() != null)
            {
                img_ProductIcon.sprite = product.GetProductIcon();
                // Undiscovered icons get a dark 0.3 gray tint with full alpha.
                img_ProductIcon.color = isDiscovered ? Color.white : new Color(0.3f, 0.3f, 0.3f, 1f);
            }
            else
            {
                img_ProductIcon.sprite = null;
                img_ProductIcon.color = Color.clear;
            }
        }
        
        // 更新稀有度背景
        if (img_RarityBg != null && rarityConfig != null)
        {
            var displayRarity = product.GetDisplayRarity();
            var rarityData = rarityConfig.GetRarityData(displayRarity);
            // The null-conditional leaves the sprite null when the config has no entry for this
            // rarity.
            img_RarityBg.sprite = rarityData?.productItemRarityBg;
            
            // 未解锁时添加黑化遮罩
            if (!isDiscovered)
            {
                // Only alpha is set to 0.5; the RGB of the current color is kept.
                Color bgColor = img_RarityBg.color;
                bgColor.a = 0.5f;
                img_RarityBg.color = bgColor;
            }
        }

        // 更新稀有度星级图标
        if (img_RarityStar != null && rarityConfig != null)
        {
            var starRarity = product.GetStarRarity();
            // Stars use GetStarRarity, which can differ from the display rarity used for the
            // background.
            var starIcon = rarityConfig.GetStarIcon(starRarity);
            img_RarityStar.sprite = starIcon;
        }
        
        // 更新CanvasGroup状态
        if (canvasGroup != null)
        {
            canvasGroup.alpha = isDiscovered ? 1f : 0.6f;
            canvasGroup.interactable = isDiscovered;
            canvasGroup.blocksRaycasts = isDiscovered;
        }
    }
    
    /// <summary>
    /// 设置选中状态
    /// </summary>
    public virtual void SetSelected(bool selected)
    {
        isSelected = selected;
        
        if (img_Outline != null)
        {
            if (selected)
            {
                // 选中时显示外框并添加动画
                img_Outline.gameObject.SetActive(true);
                img_Outline.transform.localScale = Vector3.zero;
                // Starting from zero scale makes the outline pop in over 0.2 seconds; OutBack
                // overshoots past 1 before settling, and SetUpdate(true) keeps it running while
                // Time.timeScale is 0.
                img_Outline.transform.DOScale(Vector3.one, 0.2f).SetUpdate(true).SetEase(Ease.OutBack);
            }
            else
            {
                // 未选中时隐藏外框
                img_Outline.gameObject.SetActive(false);
                // Killing the tween stops an unfinished pop from continuing on the hidden outline;
                // the next selection resets the scale to zero anyway.
                img_Outline.transform.DOKill();
            }
        }
    }
    
    #region UI交互处理
    
    /// <summary>
    /// 鼠标进入
    /// </summary>
    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        if (!isDiscovered) return; // 未解锁不响应交互
        
        // 显示高亮遮罩
        if (img_Highlight != null)
        {
            img_Highlight.gameObject.SetActive(true);
            // From(0f) restarts the fade at transparent on every enter, even if a fade-out is
            // still running.
            img_Highlight.DOFade(1f, 0.1f).From(0f).SetUpdate(true);
        }
        
        // 缩放动画
        transform.DOScale(1.05f, 0.1f).SetUpdate(true);
    }
    
    /// <summary>
    /// 鼠标移出
    /// </summary>
    public virtual void OnPointerExit(PointerEventData eventData)
    {
        if (!isDiscovered) return;
        
        // 隐藏高亮遮罩
        if (img_Highlight != null)
        {
            img_Highlight.DOFade(0f, 0.1f).OnComplete(() =>
            {
                // The highlight is deactivated only after the fade ends; this check covers the
                // image being destroyed before the callback fires.
                if (img_Highlight != null)
                {
                    img_Highlight.gameObject.SetActive(false);
                }
            }).SetUpdate(true);
        }
        
        // 恢复缩放
        transform.DOScale(1f, 0.1f).SetUpdate(true);
    }
    
    /// <summary>
    /// 鼠标点击
    /// </summary>
    public virtual void OnPointerClick(PointerEventData eventData)
    {
        // For discovered tiles the manager's SelectProduct deselects every tile and reselects this
        // one, so the outline change comes from there; a null manager or AudioManager just skips
        // that step.
        if (!isDiscovered) return;
        
        // 点击时的弹动动画
        transform.DOPunchScale(Vector3.one * 0.1f, 0.2f, 10, 1f).SetUpdate(true);
        
        // 通知UI管理器选中此物品
        uiManager?.SelectProduct(product, this);
        
        // 播放点击音效
        AudioManager.Instance?.PlaySoundByClip(clickSoundClip);
    }
    
    #endregion
    
    /// <summary>
    /// 获取关联的产品数据
    /// </summary>
    public ICollectionProduct GetProduct() => product;
    
    /// <summary>
    /// 获取是否已解锁
    /// </summary>
    public bool IsDiscovered() => isDiscovered;
    
    protected virtual void OnDestroy()
    {
        // Kills tweens on the three targets animated above (this transform, the outline transform
        // and the highlight image) so none keeps running on a destroyed object.
        transform.DOKill();
        if (img_Outline is not null)
        {
            img_Outline.transform.DOKill();
        }
        if (img_Highlight is not null)
        {
            img_Highlight.DOKill();
        }
    }
}
