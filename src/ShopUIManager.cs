/*
 * Drives a shop screen. OpenShop takes an initialized ShopInstanceData, rebuilds one ProductItemUI
 * per product in the list container and auto-selects a product. Selection is the shared state:
 * SelectProduct records the product and its card, then refreshes the right-hand info panel and the
 * confirm button, and OnConfirmPurchase acts on that same selection. The button is enabled only
 * when the selection is available, at least one product is available and, if ItemManager exists,
 * enough CosmicFragment is held for the cost. Rarity sprites come from RarityConfig, and purchase
 * results get a DOTween punch or shake.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 商店UI管理器
/// 负责管理商店界面的显示、商品展示和购买确认
/// </summary>
public class ShopUIManager : MonoBehaviour
{
    [Header("UI引用")]
    [SerializeField] private Transform productListContainer;
    [SerializeField] private GameObject productItemPrefab;
    
    [Header("右侧信息栏")]
    [SerializeField] private GameObject introductionDisplay;          // 整个右侧信息栏的父对象
    [SerializeField] private TMP_Text tmpText_ProductName;            // 商品名称文本
    [SerializeField] private Image img_ProductCardBG;                // 商品卡片背景（大）
    [SerializeField] private Image img_ProductIcon;                   // 商品图标
    [SerializeField] private Image img_Star;                         // 星级图标
    [SerializeField] private TMP_Text tmpText_Description;           // 商品描述文本
    
    [Header("确认按钮")]
    [SerializeField] private Button btn_ConfirmSelection;            // 确定按钮
    [SerializeField] private TMP_Text tmpText_ConfirmCost;           // 确定按钮上的价格显示
    
    [Header("配置")]
    [SerializeField] private RarityConfig rarityConfig;              // 稀有度配置（用于获取稀有度背景和星级图标）
    
    // 当前商店数据
    private ShopInstanceData currentShop;
    private List<ProductItemUI> productItems = new List<ProductItemUI>();
    
    // 选中状态
    private IShopProduct selectedProduct;
    /// <summary>
    /// Kept as a pair with selectedProduct: both are set in SelectProduct and both are nulled in
    /// ClearSelection.
    /// </summary>
    private ProductItemUI selectedProductUI;

    private void Awake()
    {
        // 绑定按钮事件
        btn_ConfirmSelection?.onClick.AddListener(OnConfirmPurchase);
        
        // 如果没有分配稀有度配置，尝试从ItemManager获取
        if (rarityConfig == null && ItemManager.Instance != null)
        {
            // The fallback works only if ItemManager already exists at Awake; otherwise
            // rarityConfig stays null and the panel skips backgrounds and stars.
            rarityConfig = ItemManager.Instance.GetRarityConfig();
        }
    }

    /// <summary>
    /// 打开商店
    /// </summary>
    public void OpenShop(ShopInstanceData shopData)
    {
        // An invalid shop is rejected before any state changes, so the previous shop stays on
        // screen.
        if (shopData == null || !shopData.isInitialized)
        {
            Debug.LogError("[ShopUIManager] 商店数据无效");
            return;
        }

        // The list must be rebuilt before SelectFirstAvailableProduct runs, because that method
        // reads productItems.
        currentShop = shopData;
        
        // 清空现有商品
        ClearProductItems();
        
        // 生成商品列表
        GenerateProductItems();
        
        // 自动选中第一个未被购买的商品
        SelectFirstAvailableProduct();
        
        Debug.Log($"[ShopUIManager] 打开商店: {shopData.shopID}，商品数量: {shopData.products.Count}");
    }

    /// <summary>
    /// 关闭商店
    /// </summary>
    public void CloseShop()
    {
        // The cards are not destroyed here; they remain until the next OpenShop clears them.
        ClearSelection();
        currentShop = null;
    }

    /// <summary>
    /// 生成商品列表
    /// </summary>
    private void GenerateProductItems()
    {
        // With a missing container or prefab nothing is generated, and the selection step then
        // treats the shop as empty.
        if (currentShop == null || productListContainer == null || productItemPrefab == null)
            return;

        foreach (var product in currentShop.products)
        {
            var productItem = Instantiate(productItemPrefab, productListContainer).GetComponent<ProductItemUI>();
            // Only cards with a ProductItemUI component are added to productItems, which is the
            // list that selection and clearing iterate.
            if (productItem != null)
            {
                // Each card receives this manager along with its product and the rarity config.
                productItem.Initialize(product, this, rarityConfig);
                productItems.Add(productItem);
            }
        }
    }

    /// <summary>
    /// 清空商品列表
    /// </summary>
    private void ClearProductItems()
    {
        foreach (var item in productItems)
        {
            // Unity's overloaded null check also skips cards that were already destroyed
            // elsewhere.
            if (item != null && item.gameObject != null)
            {
                Destroy(item.gameObject);
            }
        }
        productItems.Clear();
    }

    /// <summary>
    /// 选中商品
    /// </summary>
    public void SelectProduct(IShopProduct product, ProductItemUI productUI)
    {
        // Null arguments leave the current selection and the panel unchanged.
        if (product == null || productUI == null)
            return;

        // 取消之前选中的商品
        if (selectedProductUI != null)
        {
            // Deselecting the previous card first keeps at most one card highlighted.
            selectedProductUI.SetSelected(false);
        }

        // 更新选中状态
        selectedProduct = product;
        selectedProductUI = productUI;
        selectedProductUI.SetSelected(true);


        // 更新简介显示和确定按钮状态
        UpdateIntroductionDisplay();
        UpdateConfirmButton();
    }

    /// <summary>
    /// 选中第一个可用的商品
    /// </summary>
    private void SelectFirstAvailableProduct()
    {
        if (productItems == null || productItems.Count == 0)
        {
            // Drops any earlier selection before showing the empty-shop text, since nothing can be
            // chosen.
            ClearSelection();
            
            // 显示"没有商品"提示
            if (introductionDisplay != null)
            {
                introductionDisplay.SetActive(true);
                
                // 获取空商店提示文本
                string titleToShow = currentShop != null && !string.IsNullOrEmpty(currentShop.noItemsTitle) 
                    ? currentShop.noItemsTitle : "没有商品";
                string descToShow = currentShop != null && !string.IsNullOrEmpty(currentShop.noItemsDescription)
                    ? currentShop.noItemsDescription : "当前商店没有可以显示的商品。";
                
                // 显示空商店标题
                if (tmpText_ProductName != null)
                    tmpText_ProductName.text = titleToShow;
                
                // 显示空商店描述
                if (tmpText_Description != null)
                    tmpText_Description.text = descToShow;
                
                // 隐藏图标和背景
                if (img_ProductIcon != null)
                    img_ProductIcon.sprite = null;
                    
                // The background and star are hidden rather than cleared, and
                // UpdateIntroductionDisplay turns them back on when a product with sprites is
                // shown.
                if (img_ProductCardBG != null)
                    img_ProductCardBG.gameObject.SetActive(false);
                
                if (img_Star != null)
                    img_Star.gameObject.SetActive(false);
            }
            
            // 禁用确定按钮
            if (btn_ConfirmSelection != null)
                btn_ConfirmSelection.interactable = false;
            
            return;
        }

        // 优先选择第一个可用的商品，如果没有则选择第一个
        var firstAvailable = productItems.FirstOrDefault(item => item.GetProduct().IsAvailable());
        
        if (firstAvailable != null)
        {
            // 选中第一个可用商品
            SelectProduct(firstAvailable.GetProduct(), firstAvailable);
        }
        else
        {
            // 如果都不可用，选中第一个商品但确定按钮保持禁用
            SelectProduct(productItems[0].GetProduct(), productItems[0]);
            if (btn_ConfirmSelection != null)
                btn_ConfirmSelection.interactable = false;
        }
    }

    /// <summary>
    /// 更新简介显示
    /// </summary>
    private void UpdateIntroductionDisplay()
    {
        if (introductionDisplay == null)
            return;

        // 处理空商店或未选中商品的情况
        bool shouldShowEmptyState = productItems == null || productItems.Count == 0 || selectedProduct == null;
        
        if (shouldShowEmptyState)
        {
            if (productItems == null || productItems.Count == 0)
            {
                // 空商店情况
                introductionDisplay.SetActive(true);
                
                string titleToShow = currentShop != null && !string.IsNullOrEmpty(currentShop.noItemsTitle) 
                    ? currentShop.noItemsTitle : "没有商品";
                string descToShow = currentShop != null && !string.IsNullOrEmpty(currentShop.noItemsDescription)
                    ? currentShop.noItemsDescription : "当前商店没有可供购买的商品。";
                
                // 显示空商店提示
                if (tmpText_ProductName != null)
                    tmpText_ProductName.text = titleToShow;
                
                if (tmpText_Description != null)
                    tmpText_Description.text = descToShow;
                
                // 隐藏商品图标和背景
                if (img_ProductIcon != null)
                    img_ProductIcon.sprite = null;
                
                if (img_ProductCardBG != null)
                    img_ProductCardBG.gameObject.SetActive(false);
                
                if (img_Star != null)
                    img_Star.gameObject.SetActive(false);
                
                return;
            }
        }
        
        // 如果选中的商品仍然为null，直接返回
        if (selectedProduct == null)
            return;

        // 显示简介区域
        introductionDisplay.SetActive(true);

        // 更新商品名称
        if (tmpText_ProductName != null)
            tmpText_ProductName.text = selectedProduct.GetProductName();

        // 更新商品描述
        if (tmpText_Description != null)
            tmpText_Description.text = selectedProduct.GetProductDescription();

        // 更新商品图标
        if (img_ProductIcon != null)
            img_ProductIcon.sprite = selectedProduct.GetProductIcon();
        
        // 更新商品卡片背景（大）
        if (img_ProductCardBG != null && rarityConfig != null)
        {
            // The large background and the star take separate rarities from the product, so the
            // two can differ.
            ItemRarity displayRarity = selectedProduct.GetDisplayRarity();
            Sprite largeBackground = rarityConfig.GetLargeBackground(displayRarity);
            img_ProductCardBG.sprite = largeBackground;
            // A rarity with no sprite hides the image instead of showing an empty frame.
            img_ProductCardBG.gameObject.SetActive(largeBackground != null);
        }
        
        // 更新星级图标
        if (img_Star != null && rarityConfig != null)
        {
            ItemRarity starRarity = selectedProduct.GetStarRarity();
            Sprite starIcon = rarityConfig.GetStarIcon(starRarity);
            img_Star.sprite = starIcon;
            img_Star.gameObject.SetActive(starIcon != null);
        }
    }

    /// <summary>
    /// 更新确定按钮状态
    /// </summary>
    private void UpdateConfirmButton()
    {
        if (btn_ConfirmSelection == null)
            return;

        // 检查是否还有可选择的商品
        bool hasAvailableProducts = productItems != null && productItems.Any(item => item.GetProduct().IsAvailable());
        
        // 检查是否可以购买（商品可用且已有碎片）
        bool canPurchase = selectedProduct != null && selectedProduct.IsAvailable();
        // Without an ItemManager the currency check is skipped, and availability alone decides.
        if (canPurchase && ItemManager.Instance != null)
        {
            int cost = selectedProduct.GetCost();
            canPurchase = ItemManager.Instance.HasItem("CosmicFragment", cost);
        }

        // 更新确定按钮的交互状态：需要商品可购买且还有可用商品
        btn_ConfirmSelection.interactable = canPurchase && hasAvailableProducts;

        // 更新确定按钮上的价格显示
        if (tmpText_ConfirmCost != null && selectedProduct != null)
        {
            // The TextMeshPro sprite tag 0 draws the first sprite of the text's sprite asset; a
            // cost of 30 reads "<sprite=0> x 30".
            tmpText_ConfirmCost.text = $"<sprite=0> x {selectedProduct.GetCost()}";
        }
    }

    /// <summary>
    /// 确认购买
    /// </summary>
    private void OnConfirmPurchase()
    {
        // Availability is re-checked on click. Currency is checked only through the button's
        // interactable state, not here.
        if (selectedProduct == null || !selectedProduct.IsAvailable())
            return;

        // 执行购买
        bool success = selectedProduct.Purchase();

        // Only the bought card and the button are refreshed afterward; the info panel text stays
        // as it was.
        if (success)
        {
            // 更新选中商品UI状态
            if (selectedProductUI != null)
            {
                // The selection stays on the bought card, and UpdateConfirmButton then re-checks
                // its availability and the fragment count.
                selectedProductUI.UpdateAvailability();
            }

            // 更新按钮状态
            UpdateConfirmButton();

            // 播放购买成功音效和特效
            PlayPurchaseSuccessEffect();
            
        }
        else
        {
            // 播放购买失败音效和特效
            PlayPurchaseFailedEffect();
        }
    }

    /// <summary>
    /// 清除选择
    /// </summary>
    private void ClearSelection()
    {
        if (selectedProductUI != null)
        {
            selectedProductUI.SetSelected(false);
        }

        selectedProduct = null;
        selectedProductUI = null;

        if (btn_ConfirmSelection != null)
            btn_ConfirmSelection.interactable = false;

        if (introductionDisplay != null)
            introductionDisplay.SetActive(false);
    }

    /// <summary>
    /// 播放购买成功效果
    /// </summary>
    private void PlayPurchaseSuccessEffect()
    {
        // 按钮弹跳效果
        selectedProductUI?.transform.DOPunchScale(Vector3.one * 0.1f, 0.3f, 10, 1)
            .SetUpdate(true);
    }

    /// <summary>
    /// 播放购买失败效果
    /// </summary>
    private void PlayPurchaseFailedEffect()
    {
        // 播放摇摇效果
        btn_ConfirmSelection?.transform.DOShakePosition(0.3f, 10, 10, 90, false, true)
            .SetUpdate(true);
    }


    /// <summary>
    /// 将祝福稀有度转换为物品稀有度
    /// </summary>
    private ItemRarity ConvertBlessingToItemRarity(BlsRarity blessingRarity)
    {
        // Maps the three blessing star levels one to one; any other value falls back to OneStar.
        switch (blessingRarity)
        {
            case BlsRarity.OneStar:
                return ItemRarity.OneStar;
            case BlsRarity.TwoStar:
                return ItemRarity.TwoStar;
            case BlsRarity.ThreeStar:
                return ItemRarity.ThreeStar;
            default:
                return ItemRarity.OneStar;
        }
    }
}
