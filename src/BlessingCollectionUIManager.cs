/*
 * Supplies the blessing-specific step of the collection screen: each instantiated tile is expected
 * to carry a BaseCollectionItemUI, which gets its product, this manager as the click target and
 * the shared rarity config. Detail display is left to the base class.
 */
using UnityEngine;

/// <summary>
/// 祝福图鉴UI管理器（继承自通用图鉴UI管理器）
/// 负责管理祝福图鉴UI界面的特定功能
/// </summary>
public class BlessingCollectionUIManager : BaseCollectionUIManager
{
    #region 基类方法实现
    
    /// <summary>
    /// 初始化单个祝福物品
    /// </summary>
    protected override void InitializeProductItem(GameObject itemObj, ICollectionProduct product)
    {
        BaseCollectionItemUI itemUI = itemObj.GetComponent<BaseCollectionItemUI>();
        if (itemUI != null)
        {
            itemUI.Initialize(product, this, rarityConfig);
        }
        else
        {
            // Without the component the tile stays in the grid uninitialized and cannot report
            // clicks.
            Debug.LogWarning("[BlessingCollectionUIManager] 物品预制体缺少BaseCollectionItemUI组件");
        }
    }
    
    /// <summary>
    /// 更新祝福详情面板
    /// </summary>
    protected override void UpdateDetailPanel()
    {
        // 调用基类方法
        base.UpdateDetailPanel();
        
        var blessingProduct = currentProduct as BlessingCollectionProduct;
        if (blessingProduct != null)
        {
            BlessingSO blessing = blessingProduct.GetBlessing();
        }
    }
    
    #endregion
}
