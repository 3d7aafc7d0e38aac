using System;

/// <summary>
/// 商店事件处理器
/// </summary>
public static class ShopEventHandler
{
    /// <summary>
    /// 商品购买完成事件
    /// </summary>
    public static event Action<IShopProduct> OnItemPurchased;

    /// <summary>
    /// 购买接口
    /// </summary>
    public static void CallOnItemPurchased(IShopProduct item)
    {
        // Nothing happens when no listener is subscribed.
        OnItemPurchased?.Invoke(item);
    }
}
