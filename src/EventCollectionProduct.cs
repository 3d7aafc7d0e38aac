/*
 * Wraps an EventSO and its database entry as an ICollectionProduct. The name and icon come from
 * the EventSO, while the ID, description, rarity and category come from the entry, each with a
 * fallback when the entry is null. Undiscovered events show placeholder text and no icon.
 */
using UnityEngine;

/// <summary>
/// 事件图鉴物品实现
/// </summary>
public class EventCollectionProduct : ICollectionProduct
{
    private EventSO eventSO;
    private EventDatabase.EventEntry eventEntry;
    private bool isDiscovered;

    public EventCollectionProduct(EventSO eventSO, EventDatabase.EventEntry eventEntry, bool isDiscovered)
    {
        this.eventSO = eventSO;
        this.eventEntry = eventEntry;
        this.isDiscovered = isDiscovered;
    }

    public EventSO GetEvent() => eventSO;
    public EventDatabase.EventEntry GetEventEntry() => eventEntry;
    public bool IsDiscovered() => isDiscovered;

    public string GetProductID()
    {
        // Falls back to the asset name when no entry is attached.
        return eventEntry?.eventId ?? eventSO.name;
    }

    public string GetProductName()
    {
        if (!isDiscovered)
        {
            return "???";
        }

        // 使用eventSO的事件名称
        return eventSO.eventName;
    }

    public string GetProductDescription()
    {
        if (!isDiscovered)
        {
            return "尚未遇到此事件";
        }

        return eventEntry?.description ?? "";
    }

    public Sprite GetProductIcon()
    {
        if (!isDiscovered || eventSO.eventIcon == null)
        {
            return null;
        }

        // Every call builds a new Sprite over the whole texture with a centred pivot; nothing is
        // cached.
        return Sprite.Create(
            eventSO.eventIcon,
            new Rect(0, 0, eventSO.eventIcon.width, eventSO.eventIcon.height),
            new Vector2(0.5f, 0.5f)
        );
    }

    public ItemRarity GetDisplayRarity()
    {
        if (eventEntry == null)
        {
            return ItemRarity.OneStar;
        }

        // Both rarity methods map the five event tiers one to one, so they return the same value;
        // unknown values become OneStar.
        return eventEntry.rarity switch
        {
            EventRarity.OneStar => ItemRarity.OneStar,
            EventRarity.TwoStar => ItemRarity.TwoStar,
            EventRarity.ThreeStar => ItemRarity.ThreeStar,
            EventRarity.FourStar => ItemRarity.FourStar,
            EventRarity.FiveStar => ItemRarity.FiveStar,
            _ => ItemRarity.OneStar,
        };
    }

    public ItemRarity GetStarRarity()
    {
        if (eventEntry == null)
        {
            return ItemRarity.OneStar;
        }

        return eventEntry.rarity switch
        {
            EventRarity.OneStar => ItemRarity.OneStar,
            EventRarity.TwoStar => ItemRarity.TwoStar,
            EventRarity.ThreeStar => ItemRarity.ThreeStar,
            EventRarity.FourStar => ItemRarity.FourStar,
            EventRarity.FiveStar => ItemRarity.FiveStar,
            _ => ItemRarity.OneStar,
        };
    }

    public EventRarity GetEventRarity()
    {
        return eventEntry?.rarity ?? EventRarity.OneStar;
    }

    public string GetProductBackstory()
    {
        return "";
    }

    public string GetCategoryTag()
    {
        // ?. covers the whole chain, so a null entry yields the fallback label and a present entry
        // yields the category's enum name.
        return eventEntry?.category.ToString() ?? "未知分类";
    }
}
