/*
 * Records one run's outcome, its world and difficulty, and the current plane and variant, pulling
 * them from GameProgressManager and TemporaryPlayerInfoManager. OnGameStart resets the result and
 * does a full sync. After that, callers flag changes with MarkStatsDirty or MarkPlaneDirty and
 * later call SyncDirtyData, which refreshes the plane only when it is flagged. OnGameEnd drops
 * pending flags, and the NonSerialized flags start cleared on a deserialized copy.
 */
using System;
using UnityEngine;

/// <summary>
/// 游戏会话数据：一局游戏的结果、世界/难度与位面
/// 通过脏标记只在数据变化后同步（返回地图时），结算时全量同步
/// </summary>
[Serializable]
public class GameSessionData
{
    [Header("结果")]
    public bool isVictory;                                  // 是否胜利
    public GameEndReason endReason = GameEndReason.Error;   // 结束原因

    [Header("世界与难度")]
    public WorldConfig selectedWorld;                       // 本局世界
    public DifficultyOption selectedDifficulty;             // 本局难度

    [Header("位面")]
    public WorldPlane currentPlane;                         // 当前位面
    public WorldPlane.PlaneVariant currrentPlaneVariant;    // 当前位面变体
    public int currentVariantIndex;                         // 当前变体索引

    [NonSerialized] private bool statsDirty;
    [NonSerialized] private bool planeDirty;

    /// <summary>
    /// 游戏开始：重置结果，并从游戏中读取世界与难度
    /// </summary>
    public void OnGameStart()
    {
        isVictory = false;
        endReason = GameEndReason.Error;

        SyncAllFromGame();
    }

    /// <summary>
    /// 游戏结束：结算后不再有待同步的数据
    /// </summary>
    public void OnGameEnd()
    {
        statsDirty = false;
        planeDirty = false;
    }

    public void MarkStatsDirty()
    {
        statsDirty = true;
    }

    public void MarkPlaneDirty()
    {
        planeDirty = true;
    }

    public bool IsDirty()
    {
        return statsDirty || planeDirty;
    }

    /// <summary>
    /// 只同步被标记为脏的部分
    /// </summary>
    public void SyncDirtyData()
    {
        GameProgressManager progress = GameProgressManager.Instance;
        // With no progress manager both flags stay set, so IsDirty keeps returning true until a
        // later sync succeeds.
        if (progress == null) return;

        statsDirty = false;
        if (planeDirty)
        {
            SyncPlane(progress);
        }
    }

    /// <summary>
    /// 全量同步（世界、难度、位面）
    /// </summary>
    public void SyncAllFromGame()
    {
        GameProgressManager progress = GameProgressManager.Instance;
        TemporaryPlayerInfo playerInfo = TemporaryPlayerInfoManager.Instance?.playerInfo;

        // 世界与难度整局不变，来源缺失时保留已记录的值
        WorldConfig world = progress != null ? progress.GetCurrentWorld() : null;
        if (world == null && playerInfo != null) world = playerInfo.selectedWorld;
        if (world != null) selectedWorld = world;

        if (playerInfo != null && playerInfo.selectedDifficulty != null)
        {
            selectedDifficulty = playerInfo.selectedDifficulty;
        }

        // World and difficulty can still come from player info without a progress manager, but
        // plane data cannot, so the flags are left as they were.
        if (progress == null) return;

        statsDirty = false;
        SyncPlane(progress);
    }

    private void SyncPlane(GameProgressManager progress)
    {
        currentPlane = progress.GetCurrentPlane();
        currentVariantIndex = progress.GetCurrentVariantIndex();

        WorldPlane.PlaneVariant variant = progress.GetCurrentVariant();
        // Falls back to looking the variant up on the plane by index when the manager returns
        // none; if the plane is also null, the stored variant becomes null.
        if (variant == null && currentPlane != null)
        {
            variant = currentPlane.GetVariantByIndex(currentVariantIndex);
        }
        currrentPlaneVariant = variant;
        planeDirty = false;
    }
}
