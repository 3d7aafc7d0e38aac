/*
 * While active, discounts shop prices by registering discount / 100 as a ShopPriceMultiplier float
 * multiplier keyed by uniqueId. It also calls Consume after any shop purchase. With the default of
 * 80, the multiplier is 0.8.
 */
using UnityEngine;

/// <summary>
/// 购票券的ScriptableObject定义
/// </summary>
[CreateAssetMenu(fileName = "TicketVoucherSO", menuName = "增强效果/奇物/购票券")]
public class TicketVoucherSO : EnhancementSO
{
    public float discount = 80f;
    
    public override Enhancement CreateInstance()
    {
        return new TicketVoucher(this);
    }
}

/// <summary>
/// 购票券实现
/// 下一次商品购买时打折，用掉后消失
/// </summary>
public class TicketVoucher : CurioEnhancement
{
    private float discount;
    /// <summary>
    /// Holds uniqueId so that Activate and Deactivate add and remove the multiplier under the same
    /// key.
    /// </summary>
    private string modifierId;
    
    public TicketVoucher(EnhancementSO template) : base(template)
    {
        discount = (template as TicketVoucherSO).discount;
        // 为这个实例创建唯一的修改器 ID
        modifierId = this.uniqueId;
    }
    
    public override void Activate()
    {
        // 激活时增加乘数：全商品价格乘以 discount/100
        Singleton<AttributeManager>.Instance.AddFloatMultiplier("ShopPriceMultiplier", discount / 100f, modifierId);
        
        // 监听商品购买事件，实现"用掉后消失"
        ShopEventHandler.OnItemPurchased += OnBuy;
    }
    
    public override void Deactivate()
    {
        // 关闭时移除折扣
        Singleton<AttributeManager>.Instance.RemoveFloatMultiplier("ShopPriceMultiplier", modifierId);
        
        ShopEventHandler.OnItemPurchased -= OnBuy;
    }
    
    /// <summary>
    /// Every purchased product triggers Consume, whatever its price or type.
    /// </summary>
    private void OnBuy(IShopProduct shopProduct)
    {
        // 购买任意商品后消耗该奇物
        Consume();
    }
}
