/*
 * While active, rolls once for every navigation grid cell reached. With probability
 * gainProbability it adds gainAmount steps; otherwise it removes loseAmount steps. Values come
 * from UnstableCoreEnhancementSO, with defaults of 0.75, 1 and 2.
 */
using UnityEngine;

/// <summary>
/// 不稳定核心Mod的ScriptableObject定义
/// </summary>
[CreateAssetMenu(fileName = "不稳定核心", menuName = "增强效果/奇物/不稳定核心")]
public class UnstableCoreEnhancementSO : EnhancementSO
{
    [Header("不稳定核心配置")]
    [Range(0f, 1f)]
    public float gainProbability = 0.75f;
    public int gainAmount = 1;
    public int loseAmount = 2;
    
    public override Enhancement CreateInstance()
    {
        return new UnstableCoreEnhancement(this);
    }
}

/// <summary>
/// 不稳定核心Mod实现
/// 每走一格有 75% 概率增加 1 行动点，有 25% 概率减少 2 行动点
/// </summary>
public class UnstableCoreEnhancement : CurioEnhancement
{
    private float gainProbability;
    private int gainAmount;
    private int loseAmount;
    
    public UnstableCoreEnhancement(EnhancementSO template) : base(template)
    {
        var unstableTemplate = template as UnstableCoreEnhancementSO;
        gainProbability = unstableTemplate.gainProbability;
        gainAmount = unstableTemplate.gainAmount;
        loseAmount = unstableTemplate.loseAmount;
    }
    
    public override void Activate()
    {
        SceneNaviEventHandler.OnCellReached += OnCellReached;
    }
    
    public override void Deactivate()
    {
        SceneNaviEventHandler.OnCellReached -= OnCellReached;
    }
    
    private void OnCellReached(SceneNaviGridCell cell)
    {
        // Random.value lies in [0, 1], so roll < 0.75 gains about three times in four, and a
        // gainProbability of 0 always loses. A missing SceneNaviManager skips the step change, but
        // the log still prints.
        float roll = UnityEngine.Random.value;
        var naviMgr = Singleton<SceneNaviManager>.Instance;
        if (roll < gainProbability)
        {
            naviMgr?.AddSteps(gainAmount);
            Debug.Log($"[不稳定核心] 获得 {gainAmount} 行动点");
        }
        else
        {
            naviMgr?.ReduceSteps(loseAmount);
            Debug.Log($"[不稳定核心] 失去 {loseAmount} 行动点");
        }
    }
}
