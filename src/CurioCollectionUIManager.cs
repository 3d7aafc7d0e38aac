/*
 * The curio collection UI gives each item the shared BaseCollectionItemUI and relies on the base
 * class for the detail panel.
 */
using UnityEngine;

/// <summary>
/// 奇物图鉴UI管理器
/// </summary>
public class CurioCollectionUIManager : BaseCollectionUIManager
{
    protected override void InitializeProductItem(GameObject itemObj, ICollectionProduct product)
    {
        // 使用统一的BaseCollectionItemUI组件
        BaseCollectionItemUI itemUI = itemObj.GetComponent<BaseCollectionItemUI>();
        if (itemUI != null)
        {
            // The item receives the product, this manager and the shared rarity config.
            itemUI.Initialize(product, this, rarityConfig);
        }
        else
        {
            Debug.LogWarning($"[CurioCollectionUIManager] 物品预制体缺少BaseCollectionItemUI组件");
        }
    }

    protected override void UpdateDetailPanel()
    {
        // 调用父类方法（显示底部详情栏）
        base.UpdateDetailPanel();
        CurioCollectionProduct curioProduct = currentProduct as CurioCollectionProduct;

        if (curioProduct != null)
        {
            curioProduct.GetCurio();
        }
    }
}
