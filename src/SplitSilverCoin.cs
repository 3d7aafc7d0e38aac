/*
 * On activation, adds rate times the current CosmicFragment count, rounded down, to the fragment
 * stock; Deactivate does nothing.
 */
using UnityEngine;

/// <summary>
/// 分裂银币的ScriptableObject定义
/// </summary>
[CreateAssetMenu(fileName = "SplitSilverCoinSO", menuName = "增强效果/奇物/分裂银币")]
public class SplitSilverCoinSO : EnhancementSO
{
    public float rate = 0.5f;
    
    public override Enhancement CreateInstance()
    {
        return new SplitSilverCoin(this);
    }
}

/// <summary>
/// 分裂银币实现
/// 激活效果时获得目前碎片数的rate倍的碎片（向下取整）
/// </summary>
public class SplitSilverCoin : CurioEnhancement
{
    private float rate;

    public SplitSilverCoin(EnhancementSO template) : base(template)
    {
        rate = (template as SplitSilverCoinSO).rate;
    }
    
    public override void Activate()
    {
        int currentFragments = Singleton<ItemManager>.Instance.GetItemCount("CosmicFragment");
        // Example with rate 0.5: 7 fragments give FloorToInt(3.5) = 3 extra, leaving 10. With 1
        // fragment the bonus is 0.
        int bonusFragments = Mathf.FloorToInt(currentFragments * rate);
        Singleton<ItemManager>.Instance.AddItem("CosmicFragment", bonusFragments);
    }
    
    public override void Deactivate()
    {
    }
}
