/*
 * Runs a collection screen: OpenCollection stores the CollectionData, writes the progress text,
 * rebuilds one tile per non-null product and hides the detail panel. Each tile is instantiated
 * from the prefab under the container and handed to the subclass's InitializeProductItem, and
 * productItems keeps them so a rebuild can destroy the old set. A tile click calls SelectProduct,
 * which moves the selection outline across the tiles, records currentProduct and fills the detail
 * panel from it through UpdateDetailPanel.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// 图鉴UI管理器基类
/// 
/// 职责：
/// - 作为所有图鉴UI界面的父类
/// - 提供通用的物品生成、选择、详情显示等功能
/// - 处理界面动画和基本交互
/// - 子类只需重写特定方法来定制不同类型的显示
/// </summary>
public abstract class BaseCollectionUIManager : MonoBehaviour
{
    [Header("基础容器")]
    [SerializeField] protected RectTransform productContainer; // 产品容器
    [SerializeField] protected ScrollRect scrollRect; // 产品滚动区域
    
    [Header("预制体")]
    [SerializeField] protected GameObject collectionItemPrefab; // 物品预制体
    
    [Header("详情面板")]
    [SerializeField] protected GameObject detailPanel; // 详情面板
    [SerializeField] protected Image img_DetailIcon; // 详情图标
    [SerializeField] protected Image img_DetailRarityBg; // 详情图案稀有度背景
    [SerializeField] protected TMP_Text tmpText_DetailName; // 详情名称
    [SerializeField] protected TMP_Text tmpText_DetailExplanation; // 详情介绍
    [SerializeField] protected Image img_DetailRarityStar; // 详情稀有度星级图标
    
    [Header("进度")]
    [SerializeField] protected TMP_Text tmpText_Progress; // 进度文本
    
    [Header("配置")]
    [SerializeField] protected RarityConfig rarityConfig; // 稀有度配置
    
    // 核心数据
    protected CollectionData collectionData;
    /// <summary>
    /// Holds only tiles created by GenerateProductItems; SelectProduct walks this list to clear
    /// selections.
    /// </summary>
    protected List<GameObject> productItems = new List<GameObject>();
    /// <summary>
    /// Set by SelectProduct and read by UpdateDetailPanel; OpenCollection does not change it.
    /// </summary>
    protected ICollectionProduct currentProduct;
    
    /// <summary>
    /// 打开图鉴UI并加载数据
    /// </summary>
    public virtual void OpenCollection(CollectionData data)
    {
        this.collectionData = data;
        
        // Progress comes from the data's counts, e.g. 3 discovered of 8 gives "3/8 (37.5%)".
        UpdateProgress();
        GenerateProductItems();
        
        // 隐藏详情面板
        if (detailPanel != null)
        {
            // Hiding the panel here makes the next SelectProduct find it inactive and play the
            // pop-in animation.
            detailPanel.SetActive(false);
        }
    }
    
    /// <summary>
    /// 生成产品物品列表
    /// </summary>
    protected virtual void GenerateProductItems()
    {
        // Old tiles are removed first so reopening does not stack a second set under the
        // container.
        ClearProductItems();
        
        if (collectionData == null || collectionData.products == null)
        {
            Debug.LogWarning("[BaseCollectionUIManager] 图鉴数据为空");
            // With no data the container is left empty after the clear.
            return;
        }
        
        // 为每个产品创建UI物品
        foreach (var product in collectionData.products)
        {
            // Null entries get no tile, so the tile count can be lower than products.Count.
            if (product == null) continue;
            
            // 实例化物品预制体
            GameObject itemObj = Instantiate(collectionItemPrefab, productContainer);
            
            // 初始化物品（由子类实现具体的初始化逻辑）
            InitializeProductItem(itemObj, product);
            
            // 添加到跟踪列表
            productItems.Add(itemObj);
        }
        
        Debug.Log($"[BaseCollectionUIManager] 生成了 {productItems.Count} 个图鉴物品");
    }
    
    /// <summary>
    /// 初始化单个产品物品（由子类实现）
    /// </summary>
    protected abstract void InitializeProductItem(GameObject itemObj, ICollectionProduct product);
    
    /// <summary>
    /// 清空所有产品物品
    /// </summary>
    protected virtual void ClearProductItems()
    {
        foreach (var item in productItems)
        {
            // Tiles already destroyed elsewhere compare equal to null under Unity's overloaded
            // equality and are skipped.
            if (item != null)
            {
                Destroy(item);
            }
        }
        productItems.Clear();
    }
    
    /// <summary>
    /// 选择某个产品并显示详情
    /// </summary>
    public virtual void SelectProduct(ICollectionProduct product, MonoBehaviour itemUI)
    {
        currentProduct = product;
        
        // 清除所有选中状态
        foreach (var item in productItems)
        {
            // Every tile is deselected first, including the one about to be selected, so at most
            // one outline remains afterwards.
            var itemComponent = item.GetComponent<BaseCollectionItemUI>();
            itemComponent?.SetSelected(false);
        }
        
        // 设置当前选中项
        if (itemUI is BaseCollectionItemUI selectedItem)
        {
            // Only a BaseCollectionItemUI receives the outline; other MonoBehaviours are accepted
            // but left unmarked.
            selectedItem.SetSelected(true);
        }
        
        // 更新详情面板
        UpdateDetailPanel();
        
        // 显示详情面板并播放弹出动画
        if (detailPanel != null && !detailPanel.activeSelf)
        {
            // The pop-in runs only when the panel was hidden, so picking another product while it
            // is open just refreshes its contents.
            detailPanel.SetActive(true);
            detailPanel.transform.localScale = Vector3.zero;
            detailPanel.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutBack).SetUpdate(true);
        }
    }
    
    /// <summary>
    /// 更新详情面板（由子类可根据具体类型定制）
    /// </summary>
    protected virtual void UpdateDetailPanel()
    {
        if (currentProduct == null) return;
        
        // Name, description and backstory are shown as returned; the discovered flag only changes
        // the icon tint, so hiding text for undiscovered products is up to the product's own
        // getters.
        bool discovered = currentProduct.IsDiscovered();
        
        // 更新名称（在detailPanel内部）
        if (tmpText_DetailName != null)
        {
            tmpText_DetailName.text = currentProduct.GetProductName();
        }
        
        // 更新图案（在detailPanel内部的exhibition内）
        if (img_DetailIcon != null)
        {
            if (currentProduct.GetProductIcon() != null)
            {
                img_DetailIcon.sprite = currentProduct.GetProductIcon();
                // Undiscovered icons get a 0.5 gray, lighter than the 0.3 used on the tiles.
                img_DetailIcon.color = discovered ? Color.white : new Color(0.5f, 0.5f, 0.5f, 1f);
            }
            else
            {
                img_DetailIcon.sprite = null;
                img_DetailIcon.color = Color.clear;
            }
        }
        
        // 更新详情介绍
        if (tmpText_DetailExplanation != null)
        {
            // The text is TextMeshPro rich text: the description is white at size 32 followed by a
            // blank line, and the backstory gray at size 30; an empty part adds nothing, so a
            // description with an empty backstory yields the white block plus two trailing
            // newlines.
            string description = currentProduct.GetProductDescription();
            string backstory = currentProduct.GetProductBackstory();
            
            // 构建详情文本
            string descText = string.IsNullOrEmpty(description) ? "" : $"<size=32><color=#FFFFFF>{description}</color></size>\n\n";
            string backstoryText = string.IsNullOrEmpty(backstory) ? "" : $"<size=30><color=#606060>{backstory}</color></size>";
            
            // The text object is hidden when both parts are empty.
            tmpText_DetailExplanation.text = descText + backstoryText;
            
            // 确保介绍文本可见
            tmpText_DetailExplanation.gameObject.SetActive(!string.IsNullOrEmpty(tmpText_DetailExplanation.text));
        }
        
        // 更新详情面板背景稀有度
        if (img_DetailRarityBg != null && rarityConfig != null)
        {
            var rarity = currentProduct.GetDisplayRarity();
            var rarityData = rarityConfig.GetRarityData(rarity);
            // Uses the config's large background for the same display rarity the tiles use.
            img_DetailRarityBg.sprite = rarityData?.largeBackground;
        }
        
        // 更新详情面板星级
        if (img_DetailRarityStar != null && rarityConfig != null)
        {
            var starRarity = currentProduct.GetStarRarity();
            var starIcon = rarityConfig.GetStarIcon(starRarity);
            img_DetailRarityStar.sprite = starIcon;
        }
    }
    
    /// <summary>
    /// 更新进度显示
    /// </summary>
    protected virtual void UpdateProgress()
    {
        if (collectionData == null) return;
        
        if (tmpText_Progress != null)
        {
            tmpText_Progress.text = collectionData.GetProgressText();
        }
    }
    
    protected virtual void OnDestroy()
    {
        // Kills the detail panel's pop-in tween so it does not run on a destroyed transform.
        detailPanel?.transform.DOKill();
    }
}
