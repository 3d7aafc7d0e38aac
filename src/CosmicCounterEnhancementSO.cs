/*
 * With a set probability, intercepts a step consumption. The handler returns true to mark the
 * steps as intercepted and false to let them be spent.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "宇宙计数器Enhancement", menuName = "增强效果/奇物/宇宙计数器")]
public class CosmicCounterEnhancementSO : EnhancementSO
{
    [Header("宇宙计数器配置")]
    [Range(0f, 1f)]
    public float refundProbability = 0.5f; 

    public override Enhancement CreateInstance()
    {
        return new CosmicCounterEnhancement(this);
    }
}

public class CosmicCounterEnhancement : CurioEnhancement
{
    private float refundProbability;

    public CosmicCounterEnhancement(EnhancementSO template) : base(template)
    {
        var settings = template as CosmicCounterEnhancementSO;
        this.refundProbability = settings.refundProbability;
    }

    public override void Activate()
    {
        GameProgressManagerHandler.OnStepConsumptionIntercepted += OnStepConsumptionIntercepted;
    }

    public override void Deactivate()
    {
        GameProgressManagerHandler.OnStepConsumptionIntercepted -= OnStepConsumptionIntercepted;
    }

    private bool OnStepConsumptionIntercepted(int amount)
    {
        // Random.value lies between 0 and 1 inclusive, so a probability of 0 never intercepts. The
        // default 0.5 intercepts about half of the consumptions, whatever the amount.
        if (UnityEngine.Random.value < refundProbability)
        {
            Debug.Log($"[宇宙计数器] 以概率拦截了步数消耗: {amount} 步");
            return true; 
        }

        return false;
    }
}
