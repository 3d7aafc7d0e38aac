/*
 * Opens one of four shop kinds for a scene object by passing its shop ID to the manager singleton
 * that matches shopCategory, and any category not listed goes to the general shop. In GUID mode
 * the ID gets a random suffix in Start, so each opener reaches its own shop data instead of data
 * shared under the plain ID. Every open path logs an error and does nothing when its manager is
 * missing.
 */
using System;
using UnityEngine;

/// <summary>
/// 商店打开器 - 统一商店管理
/// 支持四种商店类型：通用商店、祝福商店、奇物商店、祝福强化商店
/// </summary>
public class ShopOpener : MonoBehaviour
{
    [Header("商店基础信息")]
    public string shopID = "DefaultShop";

    public ShopCategory shopCategory;

    [Header("后缀设置")]
    public SuffixMode suffixMode = SuffixMode.GUID;

    // 长度参数（仅用于GUID）
    private int suffixLength = 8;

    /// <summary>
    /// The suffix is added once, at Start; an OpenShop call that runs earlier uses the plain ID.
    /// </summary>
    private void Start()
    {
        // 启动时生成后缀
        ApplySuffix();
    }

    private void ApplySuffix()
    {
        switch (suffixMode)
        {
            case SuffixMode.None:
                // 不修改
                break;
            case SuffixMode.GUID:
                // Takes the first eight characters of the GUID's default string, which are hex
                // digits, so "DefaultShop" becomes "DefaultShop_" followed by eight hex digits.
                shopID += "_" + Guid.NewGuid().ToString().Substring(0, suffixLength);
                Debug.Log($"[ShopOpener] 商店 ID 已初始化为: {shopID}");
                break;
        }
    }

    [ContextMenu("打开商店")]
    public void OpenShop()
    {
        switch (shopCategory)
        {
            case ShopCategory.Blessing:
                OpenBlessingShop();
                break;
            case ShopCategory.Curio:
                OpenCurioShop();
                break;
            case ShopCategory.BlessingEnhance:
                OpenBlessingEnhanceShop();
                break;
            // ShopCategory.Normal and any other unlisted value land here.
            default:
                OpenNormalShop();
                break;
        }
    }

    private void OpenNormalShop()
    {
        if (ShopManager.Instance != null)
        {
            ShopManager.Instance.OpenShop(shopID);
        }
        else
        {
            Debug.LogError("[ShopOpener] ShopManager 缺失");
        }
    }

    private void OpenBlessingShop()
    {
        if (BlessingShopManager.Instance != null)
        {
            BlessingShopManager.Instance.OpenShop(shopID);
        }
        else
        {
            Debug.LogError("[ShopOpener] BlessingShopManager 缺失");
        }
    }

    private void OpenCurioShop()
    {
        if (CurioShopManager.Instance != null)
        {
            CurioShopManager.Instance.OpenShop(shopID);
        }
        else
        {
            Debug.LogError("[ShopOpener] CurioShopManager 缺失");
        }
    }

    private void OpenBlessingEnhanceShop()
    {
        if (BlessingEnhanceShopManager.Instance != null)
        {
            BlessingEnhanceShopManager.Instance.OpenShop(shopID);
        }
        else
        {
            Debug.LogError("[ShopOpener] BlessingEnhanceShopManager 缺失");
        }
    }
}
