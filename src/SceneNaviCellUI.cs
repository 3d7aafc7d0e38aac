/*
 * Drives the UI for one map cell. Initialize binds a grid cell and the UI manager, copies the
 * island material so shader tweaks on this cell stay local, fills in the sprite, icon and name,
 * resets the material, hides the lock, then calls UpdateState. UpdateState and OnPointerClick
 * compare the cell's horizontal index (q + 0.5*r) with that of the current cell from the
 * SceneNaviManager singleton. They also run the same reachability search, with different rules for
 * normal mode and omni-move mode. Lock and intro animations are DOTween sequences kept in fields,
 * so each new one kills the old one. The intro's completion calls UpdateState to set the final
 * look.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;

/// <summary>
/// SceneNaviCellUI - 场景地图单个格子UI组件（悬浮岛屿版本）
/// 职责：显示悬浮岛屿图片（使用扩散XRay shader），处理点击事件，播放入场动画
/// </summary>
public class SceneNaviCellUI : MonoBehaviour, IPointerClickHandler
{
    [Header("UI组件")]
    [SerializeField] private Image islandImage;      // 悬浮岛屿图片（使用扩散XRay shader）
    /// <summary>
    /// Shown only when the cell's data has an icon sprite; otherwise Initialize deactivates it.
    /// </summary>
    [SerializeField] private Image iconImage;        // 可选图标（如果需要）
    /// <summary>
    /// PrepareLockComponents gives it a CanvasGroup if it has none, and the lock animations scale
    /// the Image found under it.
    /// </summary>
    [SerializeField] private GameObject lockedOverlay; // 锁定图标覆盖层
    /// <summary>
    /// Its alpha also decides blocksRaycasts in ApplyAlphaAndLock. If left unassigned, it is
    /// fetched or added at runtime.
    /// </summary>
    [SerializeField] private CanvasGroup canvasGroup; // 用于整体淡入动画
    [SerializeField] private TMPro.TMP_Text nameText; // 格子名称文本

    [Header("Lock 动画参数")]
    [SerializeField, Tooltip("锁图标淡入时长")] private float lockFadeDuration = 0.6f;
    [SerializeField, Tooltip("锁图标缩放入场时长")] private float lockScaleDuration = 0.6f;
    /// <summary>
    /// Added to the lock image scale by DOPunchScale after the scale-in. With 0.14 the image
    /// briefly reaches about 1.14.
    /// </summary>
    [SerializeField, Tooltip("弹性冲击强度")] private float lockPunchStrength = 0.14f;
    /// <summary>
    /// Passed as the vibrato of DOPunchScale, together with a fixed 0.35s duration and 0.5
    /// elasticity.
    /// </summary>
    [SerializeField, Tooltip("弹性振幅(振动次数)")] private int lockPunchVibrato = 1;

    [Header("Intro 动画参数")]
    [SerializeField] private float introScaleFrom = 0.6f;
    [SerializeField] private float introScaleTo = 1f;
    [SerializeField] private float introScaleDuration = 0.5f;
    [SerializeField] private Ease introScaleEase = Ease.OutBack;
    [SerializeField] private float introFadeDuration = 0.45f;
    [SerializeField] private Ease introFadeEase = Ease.OutSine;
    /// <summary>
    /// Added to the current _Cutoff for the intro pulse, clamped to 0..1. From the default 0.05 the
    /// peak is 0.11.
    /// </summary>
    [SerializeField] private float introMaterialPulseAmount = 0.06f;
    [SerializeField] private float introMaterialPulseDuration = 0.35f;

    /// <summary>
    /// Set only by Initialize. Every other method reads the cell's q, r, isVisited and isUnlocked
    /// through it.
    /// </summary>
    private SceneNaviGridCell cell;
    /// <summary>
    /// UpdateState does nothing until Initialize has set this.
    /// </summary>
    private bool isInitialized = false;
    /// <summary>
    /// Tolerance for comparing q + 0.5*r values, which step in halves. A cell counts as left only
    /// when it is more than EPS below the base.
    /// </summary>
    private const float EPS = 1e-4f;
    /// <summary>
    /// Per-cell copy of the island material. All shader tweens and property writes go here, and
    /// OnDestroy destroys it.
    /// </summary>
    private Material islandMaterialInstance; // 材质实例

    // ====== lockedOverlay 管理 ======
    // 脚本仅控制其外观/动画，不直接修改布局相关的 Transform。
    private Image lockImage = null;
    /// <summary>
    /// CanvasGroup on lockedOverlay that the lock fade animates. It is added by
    /// PrepareLockComponents when missing.
    /// </summary>
    private CanvasGroup lockCanvasGroup = null;
    /// <summary>
    /// Holds the running show or hide lock sequence, so a new one, KillAllAnimations or OnDestroy
    /// can kill it.
    /// </summary>
    private Sequence lockSequence = null;
    // 跟踪期望的显示状态以避免不必要的状态切换抖动
    private bool isLockVisible = false;
    // 入场动画序列
    private Sequence introSequence = null;
    // 当前所属的 SceneNaviUIManager（用于全图移动模式检查）
    private SceneNaviUIManager currentSceneNaviUIManager = null;

    /// <summary>
    /// Frees the material copy and kills both sequences. Without the kill, tweens would keep
    /// writing to destroyed objects.
    /// </summary>
    void OnDestroy()
    {
        // 销毁材质实例
        if (islandMaterialInstance != null)
        {
            Destroy(islandMaterialInstance);
            islandMaterialInstance = null;
        }
        if (lockSequence != null)
        {
            lockSequence.Kill();
            lockSequence = null;
        }
        if (introSequence != null)
        {
            introSequence.Kill();
            introSequence = null;
        }
    }

    /// <summary>
    /// 初始化（扩散XRay shader 版本）
    /// </summary>
    public void Initialize(SceneNaviGridCell gridCell, SceneNaviUIManager sceneNaviUIManager)
    {
        // Cell and manager are stored before anything else, because the UpdateState call at the
        // end reads both.
        cell = gridCell;
        isInitialized = true;
        currentSceneNaviUIManager = sceneNaviUIManager;

        // 初始化材质
        if (islandImage != null)
        {
            // 禁用遮罩交互
            islandImage.maskable = false;

            // With no material on the image, islandMaterialInstance stays null, and every material
            // step in this class returns early.
            if (islandImage.material != null)
            {
                islandMaterialInstance = Instantiate(islandImage.material);
                islandImage.material = islandMaterialInstance;
            }

            // 设置悬浮岛屿图片
            if (cell.sceneNaviData != null && cell.sceneNaviData.floatingIslandSprite != null)
            {
                islandImage.sprite = cell.sceneNaviData.floatingIslandSprite;
                // Resizes the image rect to the sprite's pixel size, so each island shows at its
                // own size.
                islandImage.SetNativeSize();
            }
        }

        // 如果有额外图标，设置它
        if (iconImage != null && cell.sceneNaviData != null && cell.sceneNaviData.iconSprite != null)
        {
            iconImage.sprite = cell.sceneNaviData.iconSprite;
            // The icon is turned on only when both the image slot and the data's iconSprite exist.
            iconImage.gameObject.SetActive(true);
        }
        else if (iconImage != null)
        {
            // Hides the icon when the data or its sprite is missing, so no stale sprite from the
            // prefab shows.
            iconImage.gameObject.SetActive(false);
        }

        // 显示名称
        if (nameText != null && cell.sceneNaviData != null)
        {
            // gridCell is the same object as cell here, so the null check on cell.sceneNaviData
            // covers this read.
            nameText.SetText(gridCell.sceneNaviData.naviName);
        }

        // 设置初始扩散参数（无扩散）
        ApplyMaterialDefaults();

        // ====== 确保 lockedOverlay 初始就被隐藏，且保留 CanvasGroup 用于动画
        PrepareLockComponents();

        // 如果没有 CanvasGroup，则添加一个用于整体淡入
        if (canvasGroup == null)
        {
            // Same fetch-or-add as in PlayIntroAnimation, so whichever runs first provides the
            // group.
            canvasGroup = GetComponent<CanvasGroup>();
            if (canvasGroup == null)
            {
                canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }
        }

        // Runs last, after material, lock parts and CanvasGroup exist, so its alpha and lock
        // writes have targets.
        UpdateState();
    }

    #region 初始化辅助
    // 设置材质的默认值，未选中状态下不让描边可见并保证高光参数合理（避免突然粗亮出来）
    private void ApplyMaterialDefaults()
    {
        // Called from Initialize and from the end of the lock hide. Every write is guarded by
        // HasProperty, so shaders that lack a property are left alone.
        if (islandMaterialInstance == null) return;

        if (islandMaterialInstance.HasProperty("_OutlineColor"))
            islandMaterialInstance.SetColor("_OutlineColor", new Color(1f, 0.9f, 0.55f, 1f));

        if (islandMaterialInstance.HasProperty("_OutlineSize"))
            islandMaterialInstance.SetFloat("_OutlineSize", 0f);

        if (islandMaterialInstance.HasProperty("_HighlightIntensity"))
            islandMaterialInstance.SetFloat("_HighlightIntensity", 0f);

        if (islandMaterialInstance.HasProperty("_HighlightWidth"))
            islandMaterialInstance.SetFloat("_HighlightWidth", 0.45f);

        // 0.05 is the base value from which the lock and intro _Cutoff pulses rise.
        if (islandMaterialInstance.HasProperty("_Cutoff"))
            islandMaterialInstance.SetFloat("_Cutoff", 0.05f);
    }

    // 准备锁图标的 Image 与 CanvasGroup，并初始隐藏
    private void PrepareLockComponents()
    {
        // Without an overlay, lockImage and lockCanvasGroup stay null, and ApplyAlphaAndLock
        // returns before touching the lock.
        if (lockedOverlay == null) return;

        // 查找 lock 图标与 CanvasGroup（优先使用子对象中的 Image）
        lockImage = lockedOverlay.GetComponentInChildren<Image>();
        if (lockImage == null)
        {
            lockImage = lockedOverlay.GetComponent<Image>();
        }

        // The lock fade needs a CanvasGroup, so one is added to the overlay if absent.
        lockCanvasGroup = lockedOverlay.GetComponent<CanvasGroup>();
        if (lockCanvasGroup == null)
        {
            lockCanvasGroup = lockedOverlay.AddComponent<CanvasGroup>();
        }

        // 初始隐藏
        lockCanvasGroup.alpha = 0f;
        // Starts inactive at alpha 0 with isLockVisible false. The first ApplyAlphaAndLock then
        // decides between show and hide from a known state.
        lockedOverlay.SetActive(false);
        isLockVisible = false;
    }
    #endregion

    #region 反馈动画（基础实现）
    /// <summary>
    /// 改变选中状态，使用材质描边
    /// </summary>
    public void SetSelectedVisual(bool selected)
    {
        // Without a material copy, selection has no visual effect at all.
        if (islandMaterialInstance == null) return;

        if (selected)
        {
            // 确保描边被启用（用较强的金色描边）
            if (islandMaterialInstance.HasProperty("_OutlineColor"))
                islandMaterialInstance.SetColor("_OutlineColor", new Color(1f, 0.94f, 0.6f, 1f));
            // Outline size 6 and highlight 0.8 mark selection. Deselecting only zeroes these two
            // and leaves the colour set here.
            if (islandMaterialInstance.HasProperty("_OutlineSize"))
                islandMaterialInstance.SetFloat("_OutlineSize", 6f);

            // 轻微提高高光强度以增加表现
            if (islandMaterialInstance.HasProperty("_HighlightIntensity"))
                islandMaterialInstance.SetFloat("_HighlightIntensity", 0.8f);

            // 保证高光扫描范围合理（很关键，避免默认值跑到不可见或巨大范围）
            if (islandMaterialInstance.HasProperty("_HighlightWidth"))
                islandMaterialInstance.SetFloat("_HighlightWidth", 0.45f);
        }
        else
        {
            // 恢复非选中状态：隐藏描边与高光
            if (islandMaterialInstance.HasProperty("_OutlineSize"))
                islandMaterialInstance.SetFloat("_OutlineSize", 0f);

            // The deselect path leaves _OutlineColor and _HighlightWidth as they are.
            if (islandMaterialInstance.HasProperty("_HighlightIntensity"))
                islandMaterialInstance.SetFloat("_HighlightIntensity", 0f);

            // 注意：不要修改 _HighlightWidth 回 0，否则简单重置可能导致突然出现或奇怪视觉
        }
    }

    /// <summary>
    /// 根据当前位置更新透明度（左侧隐藏/半透明）
    /// 全图移动模式下特殊处理
    /// </summary>
    public void UpdateState()
    {
        // Priority order: no current cell, then visited, then omni-mode rules, then normal-mode
        // rules. Each branch sets alpha and lock, then returns.
        if (!isInitialized || cell == null) return;

        SceneNaviManager mgr = Singleton<SceneNaviManager>.Instance;
        SceneNaviGridCell current = mgr != null ? mgr.GetCurrentCell() : null;

        // Read once per call, so toggling omni mode takes effect only on the next UpdateState.
        bool isOmniModeActive = currentSceneNaviUIManager != null && currentSceneNaviUIManager.IsOmniMoveActive();

        // 如果当前为空（边界未初始化），隐藏全部并显示锁
        if (current == null)
        {
            // With no current cell, every cell is dimmed to 0.2 and locked.
            ApplyAlphaAndLock(0.2f, true);
            SetSelectedVisual(false);
            return;
        }

        // 如果格子已访问，始终半透明且不可选
        if (cell.isVisited)
        {
            // Visited cells are dimmed without a lock in both modes, since this check runs before
            // the mode split.
            ApplyAlphaAndLock(0.2f, false);
            SetSelectedVisual(false);
            return;
        }

        // 获取基准坐标（q + 0.5*r）
        float baseX = current.q + 0.5f * current.r;
        // Example: current at q=2, r=1 gives baseX 2.5. A cell at q=1, r=2 gives 2.0, which counts
        // as left of the current cell.
        float cellX = cell.q + 0.5f * cell.r;

        // Omni mode ignores isUnlocked. Only position and BFS reachability decide the state.
        if (isOmniModeActive)
        {
            // 全图移动模式：CurrentCell左侧的格子不可选择
            if (cellX + EPS < baseX)
            {
                ApplyAlphaAndLock(0.2f, true);
                SetSelectedVisual(false);
                return;
            }

            // 全图移动模式下使用BFS验证是否合法可达（排除已访问格子）
            if (IsFuturePossibleFromCurrent(current, cell, baseX))
            {
                // Alpha 1 also turns on blocksRaycasts, which makes the cell clickable. Selection
                // visuals are left unchanged in this branch.
                ApplyAlphaAndLock(1f, false);
                // 选择状态由 SceneNaviUIManager 统一设置
            }
            else
            {
                ApplyAlphaAndLock(0.2f, true);
                SetSelectedVisual(false);
            }
            return;
        }

        // 正常模式
        bool rightSideOrInclusive = (cellX + EPS >= baseX);
        // cell.isVisited is already false at this point, so in effect this tests right-or-level
        // and unlocked.
        bool unlockedRightAndNotVisited = rightSideOrInclusive && cell.isUnlocked && !cell.isVisited;

        // The only normal-mode branch that gives full alpha and so the only one where clicks reach
        // the cell.
        if (unlockedRightAndNotVisited)
        {
            ApplyAlphaAndLock(1f, false);
            return;
        }

        // 检查未来可达性：从 CurrentCell 出发，只允许沿右侧或水平移动
        if (IsFuturePossibleFromCurrent(current, cell, baseX))
        {
            // Reachable later but not selectable now: dimmed with no lock. Blocked raycasts keep
            // it unclickable.
            ApplyAlphaAndLock(0.2f, false);
            SetSelectedVisual(false);
        }
        else
        {
            // Neither unlocked nor reachable under the rightward rule, so the lock is shown.
            ApplyAlphaAndLock(0.2f, true);
            SetSelectedVisual(false);
        }
    }

    // 统一应用透明度与 lockedOverlay
    private void ApplyAlphaAndLock(float alpha, bool showLock)
    {
        // Raycasts are blocked for any alpha below 1, so dimmed cells never receive
        // OnPointerClick.
        if (canvasGroup != null)
        {
            canvasGroup.alpha = alpha;
            canvasGroup.blocksRaycasts = (alpha >= 1f);
        }

        if (lockedOverlay == null) return;

        // The isLockVisible check stops repeated UpdateState calls from restarting the show
        // animation.
        if (showLock)
        {
            if (!isLockVisible)
            {
                // 渐显并播放弹出动画
                ShowLockAnimated();
            }
        }
        else
        {
            // The hide animation runs only on a real visible-to-hidden change.
            if (isLockVisible)
            {
                // 渐隐并关闭
                HideLockAnimated();
            }
            else
            {
                // 已经隐藏，确保状态一致
                lockSequence?.Kill();
                // In the already-hidden case, any leftover sequence is killed and the overlay is
                // forced inactive at alpha 0.
                lockedOverlay.SetActive(false);
                if (lockCanvasGroup != null) lockCanvasGroup.alpha = 0f;
                isLockVisible = false;
            }
        }
    }

    /// <summary>
    /// 判断从 current 起点能否在未来到达 target 格子（排除已访问格子）
    /// </summary>
    private bool IsFuturePossibleFromCurrent(SceneNaviGridCell current, SceneNaviGridCell target, float baseXIndex)
    {
        // Breadth-first search over connectedCells. A step is allowed only if the neighbour is not
        // left of the base, not left of the cell it leaves, and at most 1 to the right. Visited
        // cells may be the target but are never expanded.
        if (current == null || target == null) return false;
        SceneNaviManager mgr = Singleton<SceneNaviManager>.Instance;
        if (mgr == null) return false;

        // 如果目标本身在左侧，直接不可能（保险）
        float targetX = target.q + 0.5f * target.r;
        // A target left of the base is rejected before any search.
        if (targetX + EPS < baseXIndex) return false;

        // BFS 搜索
        var visited = new HashSet<Vector2Int>();
        var queue = new Queue<Vector2Int>();

        Vector2Int startCoord = current.GetCoordinate();
        Vector2Int targetCoord = target.GetCoordinate();

        queue.Enqueue(startCoord);
        // The start is marked seen at once, so a target equal to the current cell is never found
        // and the result is false.
        visited.Add(startCoord);

        while (queue.Count > 0)
        {
            Vector2Int coord = queue.Dequeue();
            SceneNaviGridCell cellCoord = mgr.GetCell(coord.x, coord.y);
            // Coordinates with no cell in the manager are skipped.
            if (cellCoord == null) continue;

            float currentXIdx = cellCoord.q + 0.5f * cellCoord.r;

            // 遍历所有连接的格子
            foreach (Vector2Int connectedCoord in cellCoord.connectedCells)
            {
                if (visited.Contains(connectedCoord)) continue;

                SceneNaviGridCell connectedCell = mgr.GetCell(connectedCoord.x, connectedCoord.y);
                if (connectedCell == null) continue;

                float connectedXIdx = connectedCell.q + 0.5f * connectedCell.r;

                // 规则：不能在基础 X 左侧，且从 currentXIdx 到邻居的 x 增量必须是 0 或 +1
                if (connectedXIdx + EPS < baseXIndex) continue;
                // Example: from x=2.5, neighbours at 2.5, 3.0 and 3.5 pass. A neighbour at 2.0
                // fails this check, and one at 4.0 fails the jump check below.
                if (connectedXIdx + EPS < currentXIdx) continue; // 不能向左
                // The 1.0001 bound allows a delta of exactly +1 despite float rounding.
                if (Mathf.Abs(connectedXIdx - currentXIdx) > 1.0001f) continue; // 不允许跳跃（不相邻）

                // 如果格子已经被访问且不是目标格子本身，就跳过（已访问的格子不再考虑）
                if (connectedCell.isVisited && connectedCoord != targetCoord)
                    continue;

                // Success is tested before the isVisited expansion check, so a visited target
                // still returns true when a neighbour links to it.
                if (connectedCoord.x == targetCoord.x && connectedCoord.y == targetCoord.y)
                {
                    return true;
                }

                // 只有未访问的格子才继续搜索（已访问格子不能被选，也不作为传送基础）
                if (!connectedCell.isVisited)
                {
                    // Coordinates are marked seen only when enqueued. Visited cells can be
                    // re-examined from other nodes but are never expanded.
                    visited.Add(connectedCoord);
                    queue.Enqueue(connectedCoord);
                }
            }
        }

        // The queue emptied without meeting the target.
        return false;
    }
    #endregion

    #region 交互与右侧入口（支持全图移动模式）
    /// <summary>
    /// 处理点击事件（支持全图移动模式）
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        // Click handling. The event is raised only if the same gates as UpdateState's full-alpha
        // branches pass.
        if (cell == null) return;

        SceneNaviManager navi = Singleton<SceneNaviManager>.Instance;
        SceneNaviGridCell currentCell = navi != null ? navi.GetCurrentCell() : null;
        // Without a current cell no click is accepted, matching the locked state UpdateState
        // shows.
        if (currentCell == null) return;

        // 如果处于全图移动模式
        if (currentSceneNaviUIManager != null && currentSceneNaviUIManager.IsOmniMoveActive())
        {
            // 格子必须未被访问且路径合法
            if (cell.isVisited)
            {
                // Omni mode rejects visited cells first, then cells left of the base, then cells
                // the BFS cannot reach.
                Debug.Log($"格子 ({cell.q}, {cell.r}) 已访问，无法选择");
                return;
            }

            float baseX = currentCell.q + 0.5f * currentCell.r;
            if (cell.q + 0.5f * cell.r + EPS < baseX)
            {
                Debug.Log($"格子 ({cell.q}, {cell.r}) 在当前位置左侧，无法选择");
                return;
            }

            if (!IsFuturePossibleFromCurrent(currentCell, cell, baseX))
            {
                // Same reachability search as UpdateState's omni branch, so a cell shown at full
                // alpha passes here.
                Debug.Log($"格子 ({cell.q}, {cell.r}) 无法通过合法路径到达，无法选择");
                return;
            }

            // 派发事件
            SceneNaviEventHandler.CallCellClicked(cell);
            // The click event has already been raised. This only logs the omni-mode selection.
            Debug.Log($"[全图移动模式] 选择格子 ({cell.q}, {cell.r})");
            return;
        }

        // 正常模式
        float baseX2 = currentCell.q + 0.5f * currentCell.r;
        bool rightSideOrInclusive = (cell.q + 0.5f * cell.r + EPS >= baseX2);
        // Same rule as UpdateState's normal full-alpha branch: right or level, unlocked and not
        // visited.
        bool canClickNotVisited = rightSideOrInclusive && !cell.isVisited && cell.isUnlocked;

        if (canClickNotVisited)
        {
            // Other classes react to the click through this event. Nothing else in this class
            // changes on click.
            SceneNaviEventHandler.CallCellClicked(cell);
        }
        else
        {
            Debug.Log($"格子 ({cell.q}, {cell.r}) 当前不可选择");
        }
    }

    /// <summary>
    /// 获取关联的格子数据
    /// </summary>
    public SceneNaviGridCell GetCell()
    {
        // Null until Initialize has run.
        return cell;
    }
    #endregion

    #region 动画辅助
    // 显示 lockedOverlay（带动画）
    private void ShowLockAnimated()
    {
        // Kills any running lock sequence, activates the overlay at alpha 0 and sets isLockVisible
        // true. It then builds a sequence on unscaled time (SetUpdate(true)).
        if (lockedOverlay == null) return;

        // Kill 之前的 Sequence
        if (lockSequence != null)
        {
            lockSequence.Kill();
            lockSequence = null;
        }

        // 先让对象处于可见并保持透明度为 0
        lockedOverlay.SetActive(true);
        // Set before animating, so calls arriving mid-animation see the lock as visible and do not
        // restart it.
        isLockVisible = true;

        // 如果没有 CanvasGroup 则退化为直接显示
        if (lockCanvasGroup == null)
        {
            // With no CanvasGroup there is nothing to fade, so the overlay just stays active.
            lockedOverlay.SetActive(true);
            return;
        }

        // 保证起始透明
        lockCanvasGroup.alpha = 0f;

        // 设置初始 transform 状态：仅当存在 lockImage 时修改其内部 transform
        if (lockImage == null)
        {
            // 没有 Image，退化为使用 lockedOverlay 本身的 CanvasGroup fade-in
            lockSequence = DOTween.Sequence().SetUpdate(true);
            // With no lock Image there is nothing to scale, so only the fade plays.
            lockSequence.Append(lockCanvasGroup.DOFade(1f, lockFadeDuration).SetEase(Ease.InOutSine).SetUpdate(true)).SetUpdate(true);
            return;
        }

        var trans = lockImage.transform;
        // 0.6 matches the end scale of HideLockAnimated, so a hide followed by a show starts where
        // the hide left off.
        trans.localScale = Vector3.one * 0.6f;
        trans.localRotation = Quaternion.identity;

        // 组合动画：淡入 + 缩放入场 + 弹性冲击
        lockSequence = DOTween.Sequence().SetUpdate(true);

        // 材质高光 Pulse（与缩放并行）
        if (islandMaterialInstance != null)
        {
            if (islandMaterialInstance.HasProperty("_Cutoff"))
            {
                // Example: _Cutoff 0.05 rises to 0.12 and falls back over two 0.45s yoyo loops.
                // The Join puts it at the sequence start, so the pulse lasts 0.9s.
                float pulse = Mathf.Clamp(islandMaterialInstance.GetFloat("_Cutoff") + 0.07f, 0f, 1f);
                var cutoffTween = DOTween.To(() => islandMaterialInstance.GetFloat("_Cutoff"), x => islandMaterialInstance.SetFloat("_Cutoff", x), pulse, 0.45f)
                    .SetEase(Ease.InOutSine).SetLoops(2, LoopType.Yoyo).SetUpdate(true);
                lockSequence.Join(cutoffTween);
            }

            if (islandMaterialInstance.HasProperty("_OutlineColor"))
            {
                // The peak colour lies 55% of the way from the current outline colour to red, and
                // the yoyo returns it to the start.
                Color pulseColor = Color.Lerp(islandMaterialInstance.GetColor("_OutlineColor"), Color.red, 0.55f);
                var outlineColorTween = DOTween.To(() => islandMaterialInstance.GetColor("_OutlineColor"), x => islandMaterialInstance.SetColor("_OutlineColor", x), pulseColor, 0.45f)
                    .SetEase(Ease.InOutSine).SetLoops(2, LoopType.Yoyo).SetUpdate(true);
                lockSequence.Join(outlineColorTween);
            }

            if (islandMaterialInstance.HasProperty("_OutlineSize"))
            {
                // Rises 10 above the current size and returns, so an unselected outline of 0
                // flashes up to 10.
                float pulseOutlineSize = islandMaterialInstance.GetFloat("_OutlineSize") + 10f;
                var outlineSizeTween = DOTween.To(() => islandMaterialInstance.GetFloat("_OutlineSize"), x => islandMaterialInstance.SetFloat("_OutlineSize", x), pulseOutlineSize, 0.45f)
                    .SetEase(Ease.InOutSine).SetLoops(2, LoopType.Yoyo).SetUpdate(true);
                lockSequence.Join(outlineSizeTween);
            }
        }

        // Append places the fade at the sequence end, after the joined pulses, and the scale-in is
        // joined to the fade.
        lockSequence.Append(lockCanvasGroup.DOFade(1f, lockFadeDuration).SetEase(Ease.InOutSine).SetUpdate(true));
        lockSequence.Join(trans.DOScale(1f, lockScaleDuration).SetEase(Ease.OutBack).SetUpdate(true));
        // The punch follows the fade and scale-in, adding lockPunchStrength to the scale and then
        // settling back.
        lockSequence.Append(trans.DOPunchScale(Vector3.one * lockPunchStrength, 0.35f, lockPunchVibrato, 0.5f).SetUpdate(true));

        lockSequence.Play();
    }

    /// <summary>
    /// Fades the lock out and shrinks it to 0.6 over 0.28s. On completion it deactivates the
    /// overlay and calls ApplyMaterialDefaults, which zeroes the outline and highlight.
    /// </summary>
    private void HideLockAnimated()
    {
        if (lockedOverlay == null) return;

        if (lockSequence != null)
        {
            lockSequence.Kill();
            lockSequence = null;
        }

        // Without both a CanvasGroup and an Image, the lock is hidden at once with no animation.
        if (lockCanvasGroup == null || lockImage == null)
        {
            lockedOverlay.SetActive(false);
            isLockVisible = false;
            return;
        }

        lockSequence = DOTween.Sequence().SetUpdate(true);
        // Fade and shrink run together, with InBack easing the scale slightly past before it
        // shrinks.
        lockSequence.Append(lockCanvasGroup.DOFade(0f, 0.28f).SetEase(Ease.InOutSine).SetUpdate(true));
        lockSequence.Join(lockImage.transform.DOScale(0.6f, 0.28f).SetEase(Ease.InBack).SetUpdate(true));
        // isLockVisible stays true until this completion runs, so a show request during the
        // fade-out is ignored.
        lockSequence.OnComplete(() =>
        {
            lockSequence?.Kill();
            lockSequence = null;
            lockedOverlay.SetActive(false);
            isLockVisible = false;
            // 恢复材质设定，保证高光与描边默认
            ApplyMaterialDefaults();
        });

        lockSequence.Play();
    }

    #endregion

    #region 入场与清理
    /// <summary>
    /// Resets scale and alpha, then after delay scales up and fades in, while pulsing _Cutoff and
    /// _OutlineSize. Completion hands control back to UpdateState.
    /// </summary>
    public void PlayIntroAnimation(float delay)
    {
        // 终止已有动画
        if (introSequence != null)
        {
            introSequence.Kill();
            introSequence = null;
        }

        // This local shadows the component's transform property. Only the RectTransform is
        // animated here.
        var transform = GetComponent<RectTransform>();
        if (transform == null) transform = gameObject.AddComponent<RectTransform>();

        // 如果没有 CanvasGroup 则添加（作为安全项）
        if (canvasGroup == null)
        {
            canvasGroup = GetComponent<CanvasGroup>();
            if (canvasGroup == null)
            {
                canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }
        }

        // 起始状态
        transform.localScale = Vector3.one * introScaleFrom;
        // The intro starts fully transparent, whatever alpha UpdateState had set before.
        canvasGroup.alpha = 0f;

        // 动画序列
        introSequence = DOTween.Sequence().SetUpdate(true);
        // The delay goes at the front, so calls with increasing delays stagger several cells.
        introSequence.PrependInterval(delay);
        introSequence.Append(transform.DOScale(introScaleTo, introScaleDuration).SetEase(introScaleEase).SetUpdate(true));
        // The fade ends at alpha 1 for every cell. The correct dimmed alpha arrives only through
        // UpdateState on completion.
        introSequence.Join(canvasGroup.DOFade(1f, introFadeDuration).SetEase(introFadeEase).SetUpdate(true));

        // 触发一次高光脉冲（动态反馈）——2 次 yoyo
        if (islandMaterialInstance != null)
        {
            if (islandMaterialInstance.HasProperty("_Cutoff"))
            {
                // Example: with the default 0.05 and the default pulse amount, _Cutoff peaks at
                // 0.11 and returns over two loops.
                float pulse = Mathf.Clamp(islandMaterialInstance.GetFloat("_Cutoff") + introMaterialPulseAmount, 0f, 1f);
                var cutoffTween = DOTween.To(() => islandMaterialInstance.GetFloat("_Cutoff"), x => islandMaterialInstance.SetFloat("_Cutoff", x), pulse, introMaterialPulseDuration)
                    .SetEase(Ease.InOutSine).SetLoops(2, LoopType.Yoyo).SetUpdate(true);
                introSequence.Join(cutoffTween);
            }

            if (islandMaterialInstance.HasProperty("_OutlineSize"))
            {
                // The outline pulse is 6 above its current value, which is smaller than the lock
                // pulse of 10.
                float pulseOutlineSize = islandMaterialInstance.GetFloat("_OutlineSize") + 6f;
                var outlineSizeTween = DOTween.To(() => islandMaterialInstance.GetFloat("_OutlineSize"), x => islandMaterialInstance.SetFloat("_OutlineSize", x), pulseOutlineSize, introMaterialPulseDuration)
                    .SetEase(Ease.InOutSine).SetLoops(2, LoopType.Yoyo).SetUpdate(true);
                introSequence.Join(outlineSizeTween);
            }
        }

        // 动画结束后刷新状态（保证透明度/锁显示正确）
        introSequence.OnComplete(() =>
        {
            // Clears the field first, then calls UpdateState to replace the intro's alpha 1 with
            // the cell's real alpha and lock state.
            introSequence?.Kill();
            introSequence = null;

            // 更新为当前业务状态（这也会重置/更新 lockedOverlay）
            UpdateState();
        });

        // Starts the intro sequence that was built above.
        introSequence.Play();
    }

    /// <summary>
    /// 设置交互能力（外部调用）
    /// </summary>
    public void SetInteractable(bool interactable)
    {
        // Sets only the interactable flag. blocksRaycasts is still set by ApplyAlphaAndLock, so
        // both must allow input for clicks to land.
        if (canvasGroup != null)
        {
            canvasGroup.interactable = interactable;
        }
    }

    /// <summary>
    /// 强制清理所有 DOTween 动画与材质动画，用于切换模式等场景
    /// </summary>
    public void KillAllAnimations()
    {
        // A lock sequence killed midway would leave half-faded values, so the overlay is snapped
        // to the end state that isLockVisible says.
        if (lockSequence != null)
        {
            lockSequence.Kill();
            lockSequence = null;
            // 将锁图标直接置为与 isLockVisible 一致的最终状态
            if (lockedOverlay != null)
            {
                lockedOverlay.SetActive(isLockVisible);
                if (lockCanvasGroup != null) lockCanvasGroup.alpha = isLockVisible ? 1f : 0f;
                // 1 for shown and 0.6 for hidden, the same end scales the show and hide animations
                // use.
                if (lockImage != null) lockImage.transform.localScale = Vector3.one * (isLockVisible ? 1f : 0.6f);
            }
        }
        if (introSequence != null)
        {
            introSequence.Kill();
            introSequence = null;
        }

        if (islandMaterialInstance != null)
        {
            // DOKill(false) stops tweens on these targets without jumping them to their end
            // values.
            islandMaterialInstance.DOKill(false);
        }

        if (lockCanvasGroup != null) lockCanvasGroup.DOKill(false);
        if (lockImage != null && lockImage.transform != null) lockImage.transform.DOKill(false);

        // Stops any tween on this cell's RectTransform, such as the intro scale.
        var rect = GetComponent<RectTransform>();
        if (rect != null) rect.DOKill(false);

        if (canvasGroup != null) canvasGroup.DOKill(false);
    }
    #endregion
}
