/*
 * The event collection UI gives each item the shared BaseCollectionItemUI and replaces the base
 * detail panel entirely. The panel shows the name, the icon and the rarity background, and it
 * hides the explanation text and the star image.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// 事件图鉴UI管理器
/// </summary>
public class EventCollectionUIManager : BaseCollectionUIManager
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
            Debug.LogWarning($"[EventCollectionUIManager] 物品预制体缺少BaseCollectionItemUI组件");
        }
    }

    /// <summary>
    /// Does not call base.UpdateDetailPanel, so everything the event panel shows is set here.
    /// </summary>
    protected override void UpdateDetailPanel()
    {
        if (currentProduct == null) return;

        bool isDiscovered = currentProduct.IsDiscovered();

        // 更新名称和图片
        if (tmpText_DetailName != null)
        {
            tmpText_DetailName.text = currentProduct.GetProductName();
        }

        if (img_DetailIcon != null)
        {
            // 如果图标存在显示，不存在则禁用
            if (currentProduct.GetProductIcon() != null)
            {
                img_DetailIcon.sprite = currentProduct.GetProductIcon();
                // Undiscovered items get a grey tint; an EventCollectionProduct instead reaches
                // the else branch, because its icon is null until discovered.
                img_DetailIcon.color = isDiscovered ? Color.white : new Color(0.5f, 0.5f, 0.5f, 1f);
            }
            else
            {
                img_DetailIcon.sprite = null;
                // A clear colour hides the image while its GameObject stays active.
                img_DetailIcon.color = Color.clear;

            }
               
        }

        // 禁用底部说明栏
        if (tmpText_DetailExplanation != null)
        {
            tmpText_DetailExplanation.gameObject.SetActive(false);
        }

        // 设置稀有度背景，隐藏星级（事件图鉴不显示）
        if (img_DetailRarityBg != null && rarityConfig != null)
        {
            ItemRarity rarity = currentProduct.GetDisplayRarity();
            RarityData data = rarityConfig.GetRarityData(rarity);
            // The background follows GetDisplayRarity; when the config has no data for that tier,
            // the sprite is set to null.
            img_DetailRarityBg.sprite = data?.largeBackground;
        }

        if (img_DetailRarityStar != null)
        {
            img_DetailRarityStar.gameObject.SetActive(false);
        }
    }
}
