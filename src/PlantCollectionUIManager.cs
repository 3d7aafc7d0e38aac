/*
 * Plant codex UI that sets up each spawned item by passing the product, this manager and the
 * inherited rarityConfig to the item's BaseCollectionItemUI; items without that component are
 * logged and left uninitialized.
 */
using UnityEngine;

/// <summary>
/// 植物图鉴UI管理器
/// </summary>
public class PlantCollectionUIManager : BaseCollectionUIManager
{
    protected override void InitializeProductItem(GameObject itemObj, ICollectionProduct product)
    {
        // 使用统一的BaseCollectionItemUI组件
        BaseCollectionItemUI itemUI = itemObj.GetComponent<BaseCollectionItemUI>();
        if (itemUI != null)
        {
            itemUI.Initialize(product, this, rarityConfig);
        }
        else
        {
            Debug.LogWarning($"[PlantCollectionUIManager] 物品预制体缺少BaseCollectionItemUI组件");
        }
    }
}
