/*
 * Adds or removes a count of one item through ItemManager; the count is either fixed or drawn from
 * an inclusive random range.
 */
using UnityEngine;
using TMPro;

[CreateAssetMenuAttribute(menuName = "效果/Item Effect", fileName = "ItemEffectSO")]
public class ItemEffectSO : EffectComponentSO
{
    [Header("目标道具（若使用随机宇宙碎片则忽略此项）")]
    public string targetItemID;

    [Header("行为")]
    public bool isGain = false; // 为 false 表示失去，用于实现失去道具

    [Header("数量设置")]
    [Tooltip("如果启用，则使用 minCount ~ maxCount 的随机范围（包含两端）。否则使用单一的 count。")]
    public bool useRange;

    [Min(1)]
    public int count = 1;

    [Min(1)]
    public int minCount = 1;

    [Min(1)]
    public int maxCount = 1;

    [Tooltip("是否展示动画效果（传给 ItemManager ）")]
    public bool showAnimEffect = false;


    public override void ApplyEffect()
    {
        // Without an ItemManager the effect does nothing.
        if (Singleton<ItemManager>.Instance == null)
        {
            return;
        }

        int finalCount = ResolveCount();
        if (finalCount <= 0)
        {
            Debug.LogWarning("[ItemEffectSO] 计算得到的 finalCount <= 0，跳过执行。");
            return;
        }

        // isGain picks AddItem; when false, which is the default, the same amount is removed.
        if (isGain)
        {
            Singleton<ItemManager>.Instance.AddItem(targetItemID, finalCount, showAnimEffect);
        }
        else
        {
            Singleton<ItemManager>.Instance.RemoveItem(targetItemID, finalCount, showAnimEffect);
        }
    }

    private int ResolveCount()
    {
        if (!useRange)
        {
            // Fixed mode clamps negative counts to 0, which the caller then skips; [Min(1)] only
            // limits Inspector input.
            return Mathf.Max(0, count);
        }

        int min = Mathf.Max(1, minCount);
        int max = Mathf.Max(1, maxCount);
        // Both bounds are clamped to at least 1 and swapped when reversed. For example, min 5 and
        // max 2 become 2 and 5, and Random.Range(2, 6) then yields 2 to 5.
        if (min > max)
        {
            int t = min; min = max; max = t;
        }

        // 随机生成闭区间整数 [min, max]
        // 使用 Unity 的 Random.Range(int, int) 返回 [min, max)
        try
        {
    // Unity's Random.Range(int,int) returns [min, max)
    return Random.Range(min, max + 1);
        }
        catch
        {
            // Falls back to the lower bound if the draw throws.
            return min;
        }
    }

}
