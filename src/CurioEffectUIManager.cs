/*
 * Shows a full-screen display of curios gained or lost. The isLoss flag picks the title and color
 * passed to Show, along with a factory that spawns and fills one CurioCard for each curio.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 奇物获得/失去的全屏展示
/// </summary>
public class CurioEffectUIManager : CardEffectUIManager<CurioCard>
{
    /// <summary>
    /// 展示单个奇物（逐一模式）
    /// </summary>
    public void Initialize(CurioSO curio, Action onComplete, bool isLoss)
    {
        // A null curio becomes an empty list rather than a list that holds null.
        Initialize(curio != null ? new List<CurioSO> { curio } : new List<CurioSO>(), onComplete, isLoss);
    }

    /// <summary>
    /// 同时展示多个奇物（统一模式）
    /// </summary>
    public void Initialize(List<CurioSO> curios, Action onComplete, bool isLoss)
    {
        Show(curios, onComplete, isLoss ? "失去奇物" : "获得奇物", isLoss ? lossColor : gainColor, isLoss, curio =>
        {
            if (curio == null) return null;
            CurioCard card = SpawnCard();
            card.Initialize(curio);
            // The usage count is shown for gains and hidden for losses.
            card.UpdateUsageCountDisplay(!isLoss);
            return card;
        });
    }
}
