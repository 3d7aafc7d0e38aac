/*
 * Singleton that starts a minigame cell by loading the configured scene with the default spawn
 * preset through TransitionManager. For a missing cell or missing navigation data it reports the
 * island finished at once instead of loading.
 */
using UnityEngine;

/// <summary>
/// 小游戏岛屿流程控制器。
/// 由 GameProgressManager 在进入小游戏格子时调用，负责：
/// - 加载小游戏场景（按小游戏预设生成躲避箱子等游戏设备）
/// - 场景加载完后触发 SceneNaviEventHandler.CallCellReady
/// - cell 无效时调用 GameProgressManager.NotifyIslandFinished 通知流程管理器
/// 小游戏完成后由场景中的 SceneNaviEquipment 通知岛屿结束
/// </summary>
public class MiniGameProgressController : Singleton<MiniGameProgressController>
{
    [SceneName]
    [SerializeField] private string miniGameSceneName = "Scene_CellScene";

    [SerializeField] private PrefabSpawnPreset defaultMiniGamePreset;

    /// <summary>
    /// 由岛屿流程开始时调用，启动小游戏岛屿流程并加载小游戏场景。
    /// </summary>
    public void StartCell(SceneNaviGridCell cell)
    {
        if (cell == null || cell.sceneNaviData == null)
        {
            Debug.LogWarning("[MiniGameProgressController] cell 或 sceneNaviData 为 null，直接标记完成");
            // NotifyIslandFinished receives the cell as it is, even when it is null.
            GameProgressManager.Instance?.NotifyIslandFinished(cell);
            return;
        }

        SceneTransitionData transitionData = new SceneTransitionData
        {
            targetScene = miniGameSceneName,
            spawnPreset = defaultMiniGamePreset
        };

        Debug.Log($"[MiniGameProgressController] 加载小游戏场景: {miniGameSceneName}");

        TransitionManager.Instance.LoadSceneWithData(
            transitionData,
            true,
            () =>
            {
                // The lambda captures cell, so the ready event fires for this same cell, and only
                // when TransitionManager invokes the completion callback.
                SceneNaviEventHandler.CallCellReady(cell);
            }
        );
    }
}
