/*
 * Singleton that starts a rest cell by loading the configured scene with the default rest spawn
 * preset through TransitionManager. For a missing cell or missing navigation data it reports the
 * island finished at once instead of loading.
 */
using UnityEngine;

/// <summary>
/// 休整岛屿流程控制器。
/// 由 GameProgressManager 在进入休整格子时调用，负责：
/// - 加载休整场景（按休整预设生成祝福强化等设备）
/// - 场景加载完后触发 SceneNaviEventHandler.CallCellReady
/// - cell 无效时调用 GameProgressManager.NotifyIslandFinished 通知流程管理器
/// 岛屿结束由场景中的 SceneNaviEquipment 通知
/// </summary>
public class RestProgressController : Singleton<RestProgressController>
{
    [SceneName]
    [SerializeField] private string restSceneName = "Scene_CellScene";

    [SerializeField] private PrefabSpawnPreset defaultRestPreset;

    /// <summary>
    /// 由岛屿流程开始时调用，启动休整岛屿流程并加载休整场景。
    /// </summary>
    public void StartCell(SceneNaviGridCell cell)
    {
        if (cell == null || cell.sceneNaviData == null)
        {
            Debug.LogWarning("[RestProgressController] cell 或 sceneNaviData 为 null，直接标记完成");
            // NotifyIslandFinished receives the cell as it is, even when it is null.
            GameProgressManager.Instance?.NotifyIslandFinished(cell);
            return;
        }

        SceneTransitionData transitionData = new SceneTransitionData
        {
            targetScene = restSceneName,
            spawnPreset = defaultRestPreset
        };

        Debug.Log($"[RestProgressController] 加载休整场景: {restSceneName}");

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
