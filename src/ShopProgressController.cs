/*
 * Starts a shop island. It remembers the cell, loads the configured shop scene with the default
 * spawn preset through TransitionManager, and reports the cell ready once loading completes.
 */
using UnityEngine;

/// <summary>
/// 商店流程控制器。
/// 绑定到商店岛屿的 SceneNaviGridCell 上，负责：
/// - 加载商店场景
/// - 商店场景加载完后触发 SceneNaviEventHandler.CallCellReady
/// - cell 无效时调用 GameProgressManager.NotifyIslandFinished 通知流程管理器
/// </summary>
public class ShopProgressController : Singleton<ShopProgressController>
{
    // ---- Inspector 可配置项 ----

    [SceneName]
    [SerializeField] private string shopSceneName = "Scene_CellScene";

    /// <summary>
    /// Spawn preset passed with every shop scene load.
    /// </summary>
    [SerializeField] private PrefabSpawnPreset defaultShopPreset;

    // ---- 私有字段 ----

    /// <summary>当前岛屿对应的 SceneNaviGridCell</summary>
    private SceneNaviGridCell activeCell;

    #region 外部入口

    /// <summary>
    /// 由岛屿流程开始时调用，启动商店岛屿流程并加载商店场景。
    /// </summary>
    public void StartCell(SceneNaviGridCell cell)
    {
        // A missing cell or missing navigation data skips loading and reports the island finished
        // straight away. The call is skipped when GameProgressManager has no instance.
        if (cell == null || cell.sceneNaviData == null)
        {
            Debug.LogWarning("[ShopProgressController] cell 或 sceneNaviData 为 null，直接标记完成");
            GameProgressManager.Instance?.NotifyIslandFinished(cell);
            return;
        }

        activeCell = cell;

        SceneTransitionData transitionData = new SceneTransitionData
        {
            targetScene = shopSceneName,
            spawnPreset = defaultShopPreset
        };

        Debug.Log($"[ShopProgressController] 加载商店场景: {shopSceneName}");

        // The completion callback reports the local cell it captured, not activeCell, so a later
        // StartCell call does not change which cell this load reports.
        TransitionManager.Instance.LoadSceneWithData(
            transitionData,
            true,
            () =>
            {
                // 场景加载完毕，通知系统
                SceneNaviEventHandler.CallCellReady(cell);
            }
        );
    }

    #endregion
}
