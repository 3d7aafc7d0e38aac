/*
 * Drives the difficulty-selection screen. It shows the chosen world's name and the current
 * difficulty's number and recommended level, lays out the difficulty toggles through
 * DifficultySelectionSystem, stores the chosen DifficultyOption in the TemporaryPlayerInfoManager
 * player info, and tweens a per-instance copy of the background material toward values scaled by
 * difficulty. Start must run first, because it copies the material and subscribes to the
 * world-selection and difficulty-change events that feed ApplyWorld and OnDifficultyChanged.
 * Toggle index i is treated as difficulty number i + 1 throughout. The start button checks the
 * world, the difficulty and the team before asking GameProgressManager to start a new game.
 */
using System.Linq;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DifficultySelectionUIManager : MonoBehaviour
{
    [Header("文本 (TMP)")]
    public TMP_Text tmpWorldName;           // 世界名
    public TMP_Text tmpWorldDetailedName;   // 详细名称
    public TMP_Text tmpCurrentDifficulty;   // 当前进入难度编号
    public TMP_Text tmpRecommendedLevel;    // 推荐角色等级

    [Header("引用")]
    public DifficultySelectionSystem difficultySystem;

    [Header("过渡")]
    public float transition = 0.6f;
    /// <summary>
    /// Every tween in the difficulty sequence uses this curve, and the transition field above is
    /// the duration in seconds shared by all of them, so they finish together.
    /// </summary>
    public Ease easeType = Ease.OutQuad;

    // 背景全屏效果
    public Image backgroundImage;               // 绑定你的背景 Image
    /// <summary>
    /// Holds a copy of the Image's material made in Start, so the tweened properties change only
    /// this background and not the shared asset; it is null until Start runs, which
    /// ApplyDifficultyEffect checks.
    /// </summary>
    private Material bgMat;                     // 运行时材质

    // 原材质属性名
    private const string PROP_TIME = "_TimeParam";
    /// <summary>
    /// These names must match properties of the background shader; ApplyDifficultyEffect writes
    /// further properties by inline string literals.
    /// </summary>
    private const string PROP_GOLD = "_GoldStrength";
    private const string PROP_NOISE = "_NoiseStrength";
    private const string PROP_PULSE = "_PulseStrength";
    private const string PROP_VIGNETTE = "_Vignette";

    // DOTween 状态
    private object DOTWEEN_ID => this;
    /// <summary>
    /// DOTWEEN_ID makes the component itself the tween id, so DOTween.Kill stops only this
    /// instance's background tweens; the sequence built most recently is kept here.
    /// </summary>
    private Sequence difficultySequence;
    private Tween pulseLoopTween;




    private void Start()
    {
        // 材质
        bgMat = new Material(backgroundImage.material);
        // Assigning the copy back makes the Image render with it; OnDestroy destroys this copy,
        // because materials created at runtime are not freed along with the component.
        backgroundImage.material = bgMat;

        // 事件
        EventHandler.SelectWorldEvent += OnSelectWorldEvent;
        // Both subscriptions are removed in OnDestroy, so a destroyed screen is no longer called
        // by either event.
        difficultySystem.OnDifficultyChanged += OnDifficultyChanged;

        // 初始化：从临时数据读取当前世界并刷新
        RefreshFromTemporaryInfo();

        // 默认应用一次视觉效果
        ApplyDifficultyEffect(difficultySystem.GetCurrentDifficulty());
    }

    private void OnDestroy()
    {
        EventHandler.SelectWorldEvent -= OnSelectWorldEvent;
        difficultySystem.OnDifficultyChanged -= OnDifficultyChanged;

        //清理资源
        Destroy(bgMat);
    }

    /// <summary>
    /// Only the time parameter is written every frame, and it uses unscaled time so the animation
    /// keeps running when Time.timeScale is 0, matching the unscaled sequence in
    /// ApplyDifficultyEffect.
    /// </summary>
    private void Update()
    {
        // 只驱动时间，其余全部由 DOTween 控制
        bgMat.SetFloat(PROP_TIME, Time.unscaledTime);
    }

    #region 刷新&事件

    /// <summary>
    /// 初始化时刷新
    /// </summary>
    public void RefreshFromTemporaryInfo()
    {
        // 刷新世界信息
        var tempInfo = Singleton<TemporaryPlayerInfoManager>.Instance;
        // The stored world may be null, which ApplyWorld shows as no world selected.
        WorldConfig selectedWorld = tempInfo.playerInfo.selectedWorld;

        ApplyWorld(selectedWorld);
    }

    /// <summary>
    /// 选择世界时刷新
    /// </summary>
    /// <param name="world"></param>
    private void OnSelectWorldEvent(WorldConfig world)
    {
        ApplyWorld(world);
    }

    /// <summary>
    /// 统一的世界应用路径：更新UI + 难度Toggle
    /// </summary>
    private void ApplyWorld(WorldConfig world)
    {
        // UI
        tmpWorldName.text = (world != null) ? world.GetDisplayName() : "未选择世界";
        tmpWorldDetailedName.text = (world != null) ? world.worldDetailedName : "";

        // Toggles
        SetupTogglesForWorld(world);
    }

    /// <summary>
    /// 根据当前世界的难度配置，动态设置难度Toggle的数量与状态
    /// </summary>
    private void SetupTogglesForWorld(WorldConfig world)
    {
        // 1) 决定放几颗点（根据 availableDifficulties 中的“最大难度编号”）
        int toggleCount = 1; // 兜底：至少1颗
        // With no world or an empty list the screen still gets one toggle. Example: numbers 1, 3,
        // 2 give a maximum of 3 regardless of order, so three toggles, capped by
        // maxTogglesAllowed.
        if (world != null && world.availableDifficulties != null && world.availableDifficulties.Count > 0)
        {
            // 取所有难度编号的最大值（不依赖有序列表）
            int maxDiff = world.availableDifficulties
                               .Where(d => d != null)
                               .Select(d => d.difficultyNumber)
                               .DefaultIfEmpty(0)
                               .Max();

            // If no number is above 0, or every entry is null, the list length (null entries
            // included) is used instead; four entries all numbered 0 give four toggles.
            if (maxDiff <= 0) maxDiff = world.availableDifficulties.Count; // 兜底：没配好时，按数量来
            toggleCount = Mathf.Clamp(maxDiff, 1, difficultySystem.maxTogglesAllowed);
        }

        // SetupToggles selects the first unlocked level and so overwrites the saved choice; the
        // choice is read before it.
        var tempInfo = Singleton<TemporaryPlayerInfoManager>.Instance?.playerInfo;
        DifficultyOption previousDifficulty = tempInfo?.selectedDifficulty;
        // 清除上个世界的选择：本世界没有可选难度时不再沿用
        if (tempInfo != null) tempInfo.selectedDifficulty = null;

        // 2) 让系统去布置和更新那些点
        difficultySystem.SetupToggles(world, toggleCount);

        // 3) 尝试恢复上次选择的难度（按难度编号）
        // A saved difficulty from another world is reused only when this world has an option with
        // the same number.
        if (tempInfo != null && previousDifficulty != null && world != null)
        {
            // 在当前世界中尝试匹配“上次的难度编号”
            var matchedDifficulty = world.availableDifficulties?
                                        .FirstOrDefault(d => d != null &&
                                                             d.difficultyNumber == previousDifficulty.difficultyNumber &&
                                                             (difficultySystem.IsDifficultyUnlocked(world, d.difficultyNumber) ||
                                                              difficultySystem.IsDifficultyForceUnlocked(world, d.difficultyNumber)));

            // A match maps number n to toggle n - 1, clamped into the toggle range; a saved number
            // 2 that is unlocked or force-unlocked in this world selects toggle 1.
            if (matchedDifficulty != null)
            {
                // 将难度编号转换为时间轴位置（编号1对应位置0，编号2对应位置1，以此类推）
                int timelineIndex = Mathf.Clamp(matchedDifficulty.difficultyNumber - 1, 0, toggleCount - 1);
                difficultySystem.SelectDifficulty(timelineIndex);
                UpdateSelectedDifficultyInfo(timelineIndex);
                Debug.Log($"[DifficultySelectionUIManager] 恢复保存的难度: {matchedDifficulty.GetNameForUI()}");
                // Returning here skips the default-difficulty fallback below.
                return;
            }
        }

        // 4) 没有历史或匹配失败，按第一个可用难度（编号最小）兜底
        if (world != null)
        {
            // GetDefaultDifficulty prefers number 1, otherwise the first list entry. Example:
            // entries numbered 3 then 5 give number 3, which becomes toggle 2 when five toggles
            // are laid out.
            DifficultyOption defaultDifficulty = world.GetDefaultDifficulty();
            if (defaultDifficulty != null)
            {
                // 将难度编号转换为时间轴位置
                int timelineIndex = Mathf.Clamp(defaultDifficulty.difficultyNumber - 1, 0, toggleCount - 1);
                difficultySystem.SelectDifficulty(timelineIndex);
                UpdateSelectedDifficultyInfo(timelineIndex);
                return;
            }
        }

        // 5) 最终兜底
        difficultySystem.SelectDifficulty(0);
        // Reached when the world is null or has no default difficulty, so the first toggle is
        // selected.
        UpdateSelectedDifficultyInfo(0);
    }

    /// <summary>
    /// 难度变化
    /// </summary>
    /// <param name="newIndex">时间轴位置索引</param>
    private void OnDifficultyChanged(int newIndex)
    {
        // The labels, the background tween and the stored choice are all updated from the same
        // index, in that order.
        UpdateSelectedDifficultyInfo(newIndex);
        ApplyDifficultyEffect(newIndex);

        // 保存选择的难度到临时数据
        SaveSelectedDifficulty(newIndex);
    }

    /// <summary>
    /// 保存选择的难度到临时数据
    /// </summary>
    /// <param name="selectedIndex">时间轴位置索引</param>
    private void SaveSelectedDifficulty(int selectedIndex)
    {
        var tempInfo = Singleton<TemporaryPlayerInfoManager>.Instance;
        WorldConfig world = tempInfo?.playerInfo.selectedWorld;
        
        // Without a world in the player info nothing is saved, and the previous selectedDifficulty
        // stays as it was.
        if (world == null)
        {
            Debug.LogWarning("[DifficultySelectionUIManager] 未选择世界，无法保存难度");
            return;
        }
        
        // 使用时间轴位置+1获取难度编号（位置0对应难度1，位置1对应难度2，以此类推）
        int difficultyNumber = selectedIndex + 1;
        
        // 使用 WorldConfig 的方法根据难度编号获取对应的 DifficultyOption
        DifficultyOption selectedDifficulty = world.GetDifficultyByNumber(difficultyNumber);
        
        // An index with no matching number, such as index 4 when only numbers 1 to 3 exist, leaves
        // selectedDifficulty unchanged.
        if (selectedDifficulty != null)
        {
            tempInfo.playerInfo.selectedDifficulty = selectedDifficulty;
            Debug.Log($"[DifficultySelectionUIManager] 已保存难度选择: {selectedDifficulty.GetNameForUI()} (编号: {selectedDifficulty.difficultyNumber})");
        }
        else
        {
            Debug.LogWarning($"[DifficultySelectionUIManager] 未找到难度编号 {difficultyNumber}");
        }
    }

    /// <summary>
    /// 更新当前难度和推荐等级文本
    /// </summary>
    /// <param name="selectedIndex">时间轴位置索引</param>
    private void UpdateSelectedDifficultyInfo(int selectedIndex)
    {
        // The world is read from the player info rather than passed in, so the labels describe
        // whichever world is stored there.
        WorldConfig world = Singleton<TemporaryPlayerInfoManager>.Instance.playerInfo.selectedWorld;
        if (world == null || world.availableDifficulties == null || world.availableDifficulties.Count == 0)
        {
            tmpCurrentDifficulty.text = "—";
            tmpRecommendedLevel.text = "—";
            return;
        }

        // 使用时间轴位置+1获取难度编号，然后根据编号获取推荐等级
        int difficultyNumber = selectedIndex + 1;
        // Example: index 4 with numbers 1 to 3 looks up number 5, finds nothing and shows the
        // first entry's values; a null first entry shows dashes.
        var difficulty = world.GetDifficultyByNumber(difficultyNumber) ??
                         world.availableDifficulties.FirstOrDefault();

        tmpCurrentDifficulty.text = (difficulty != null) ? difficulty.difficultyNumber.ToString() : "—";
        tmpRecommendedLevel.text = (difficulty != null) ? difficulty.recommendedPlayerLevel.ToString() : "—";
    }

    #endregion

    #region 开始游戏

    /// <summary>
    /// 点击开始游戏按钮的处理
    /// </summary>
    public void OnStartGameButtonClicked()
    {
        // Checks run in the order world, difficulty, team completeness, game manager, and each
        // failure stops before the later steps.
        WorldConfig selectedWorld = Singleton<TemporaryPlayerInfoManager>.Instance.playerInfo.selectedWorld;
        if (selectedWorld == null)
        {
            Debug.LogError("未选择世界，无法开始游戏！");
            Singleton<SystemPopupManager>.Instance.ShowInfoPopup("未选择世界，无法开始游戏！", "错误", "确认");
            return;
        }

        // 获取选择的难度
        DifficultyOption selectedDifficulty = Singleton<TemporaryPlayerInfoManager>.Instance.playerInfo.selectedDifficulty;
        if (selectedDifficulty == null)
        {
            Debug.LogError("未选择难度，无法开始游戏！");
            Singleton<SystemPopupManager>.Instance.ShowInfoPopup("未选择难度，无法开始游戏！", "错误", "确认");
            return;
        }

        // 确认开始游戏
        Debug.Log($"开始游戏 - 世界: {selectedWorld.GetDisplayName()}, 难度: {selectedDifficulty.GetNameForUI()}");

        // 检查角色数是否满足开始需求
        if (!Singleton<SystemPopupManager>.Instance.CheckTeamComplete())
        {
            Debug.LogWarning("编队未满，显示提示弹窗");
            // The cancel option carries no action; the second option loads the team scene through
            // EventHandler.
            var options = new System.Collections.Generic.List<PopupOption>
            {
                new PopupOption("取消", null),
                new PopupOption("前往编队", () => EventHandler.CallPrefabSceneLoadEvent(PrefabSceneType.TeamScene))
            };
            
            Singleton<SystemPopupManager>.Instance.ShowPopup(
                "当前编队未满，无法开始游戏！\n是否前往编队界面？",
                "编队提示",
                options
            );
            return;
        }
        // 通过 GameProgressManager 初始化游戏会话
        if (Singleton<GameProgressManager>.Instance != null)
        {
            // StartNewGame takes no arguments; the world and difficulty checked above are not
            // passed to it here.
            Singleton<GameProgressManager>.Instance.StartNewGame();
        }
        else
        {
            Debug.LogError("GameProgressManager 未找到！");
            Singleton<SystemPopupManager>.Instance.ShowInfoPopup("游戏管理器未找到，无法开始游戏！", "错误", "确认");
        }
    }

    #endregion

    #region 难度视觉

    /// <summary>
    /// 根据索引应用难度特效：将难度值映射到 0~1 后插值到材质参数
    /// </summary>
    /// <param name="index">时间轴位置索引</param>
    private void ApplyDifficultyEffect(int index)
    {
        // Before Start assigns bgMat, or without a difficulty system, no effect is applied.
        if (bgMat == null || difficultySystem == null) return;

        int count = Mathf.Max(1, difficultySystem.maxTogglesAllowed);
        // t is index divided by (maxTogglesAllowed - 1), clamped to 0..1. With 5 allowed, index 2
        // gives t = 2 / 4 = 0.5 and gold = 0.10 + 0.5 × 2.10 = 1.15; a single allowed toggle pins
        // t to 0.
        float t = (count <= 1) ? 0f : Mathf.Clamp01((float)index / (count - 1));

        // 插值目标值
        float gold = Mathf.Lerp(0.10f, 2.20f, t);
        float noise = Mathf.Lerp(0.05f, 1.80f, t);
        float flow = Mathf.Lerp(0.20f, 6.50f, t);
        float pulse = Mathf.Lerp(0.02f, 1.60f, t);
        float vigg = Mathf.Lerp(0.10f, 1.80f, t);
        float edge = Mathf.Lerp(0.10f, 2.00f, t);
        float scan = Mathf.Lerp(0.01f, 0.50f, t);
        float grain = Mathf.Lerp(0.02f, 0.55f, t);
        float dark = Mathf.Lerp(0.10f, 0.95f, t);

        // 杀掉之前的过渡并新建一个 Sequence
        DOTween.Kill(DOTWEEN_ID);

        // Killing by id just before this keeps an unfinished transition from competing with the
        // new one; SetUpdate(true) runs the sequence on unscaled time.
        difficultySequence = DOTween.Sequence().SetId(DOTWEEN_ID).SetUpdate(true);

        // Joined tweens play in parallel. Each getter reads the material's current value, so a
        // transition that was cut off midway continues from where it stopped.
        difficultySequence.Join(
            DOTween.To(() => bgMat.GetFloat(PROP_GOLD), x => bgMat.SetFloat(PROP_GOLD, x), gold, transition)
                   .SetEase(easeType));

        difficultySequence.Join(
            DOTween.To(() => bgMat.GetFloat(PROP_NOISE), x => bgMat.SetFloat(PROP_NOISE, x), noise, transition)
                   .SetEase(easeType));

        difficultySequence.Join(
            DOTween.To(() => bgMat.GetFloat("_FlowSpeed"), x => bgMat.SetFloat("_FlowSpeed", x), flow, transition)
                   .SetEase(easeType));

        difficultySequence.Join(
            DOTween.To(() => bgMat.GetFloat(PROP_PULSE), x => bgMat.SetFloat(PROP_PULSE, x), pulse, transition)
                   .SetEase(easeType));

        difficultySequence.Join(
            DOTween.To(() => bgMat.GetFloat(PROP_VIGNETTE), x => bgMat.SetFloat(PROP_VIGNETTE, x), vigg, transition)
                   .SetEase(easeType));

        difficultySequence.Join(
            DOTween.To(() => bgMat.GetFloat("_EdgeGlow"), x => bgMat.SetFloat("_EdgeGlow", x), edge, transition)
                   .SetEase(easeType));

        difficultySequence.Join(
            DOTween.To(() => bgMat.GetFloat("_ScanlineStrength"), x => bgMat.SetFloat("_ScanlineStrength", x), scan, transition)
                   .SetEase(easeType));

        difficultySequence.Join(
            DOTween.To(() => bgMat.GetFloat("_GrainStrength"), x => bgMat.SetFloat("_GrainStrength", x), grain, transition)
                   .SetEase(easeType));

        difficultySequence.Join(
            DOTween.To(() => bgMat.GetFloat("_Darken"), x => bgMat.SetFloat("_Darken", x), dark, transition)
                   .SetEase(easeType));

        difficultySequence.Play();
    }

    #endregion
}
