/// <summary>
/// 商店分类枚举
/// </summary>
public enum ShopCategory
{
    /// <summary>
    /// Normal is 0 and is the default for an unset field.
    /// </summary>
    Normal = 0,          // 普通商店
    Blessing = 1,        // 祝福商店
    Curio = 2,           // 奇物商店
    BlessingEnhance = 3  // 祝福强化商店
}
