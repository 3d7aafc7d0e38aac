/*
 * Runs a timed dodge challenge that starts from an interaction point. A triggered interaction
 * opens a popup, and choosing to start runs one coroutine. That coroutine switches the camera,
 * moves the player onto the platform and wires the box spawner and platform to this object. It
 * then counts time until the duration ends or lives reach zero. Both boxes and platform falls
 * report damage through OnPlayerHit, which counts a hit only while the game runs and outside a
 * short cooldown. Ending stops spawning, restores the view and the player position, and spawns
 * reward chests whose number depends on the remaining lives.
 */
#region

using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;

#endregion

/// <summary>
/// 躲避箱子挑战游戏设备
/// 继承 SimulatedUniverseEquipment 以支持拾取系统
/// </summary>
public class DodgeBoxGameEquipment : SimulatedUniverseEquipment
{
    [Header("游戏设置")]
    [SerializeField] private float gameDuration = 60f; // 游戏持续时间（秒）
    [SerializeField] private int maxLives = 3; // 最大生命数

    [SerializeField] private Transform platform; // 平台
    [SerializeField] private Transform playerSpawnPoint; // 玩家生成点
    [SerializeField] private BoxSpawner boxSpawner; // 箱子生成器
    [SerializeField] private GamePlatform gamePlatform; // 平台碰撞检测脚本

    [Header("UI显示")]
    [SerializeField] private TMP_Text livesText; // 剩余生命显示

    private int currentLives;
    private float elapsedTime;
    private bool isGameRunning;
    private Coroutine gameCoroutine;
    private Vector3 playerOriginalPosition; // 保存玩家原始位置
    /// <summary>
    /// Cleared for damageCooldown seconds after each counted hit, so a box hit and a platform fall
    /// in quick succession cost only one life.
    /// </summary>
    private bool canTakeDamage = true; // 防止同一帧多次掉血
    private float damageCooldown = 0.5f; // 掉血冷却时间

    protected override void Awake()
    {
        base.Awake();

        // 自动查找组件
        if (boxSpawner == null)
        {
            // Searched only when nothing was assigned in the Inspector. Both may still be null,
            // and every later use checks for that.
            boxSpawner = GetComponentInChildren<BoxSpawner>();
        }

        if (gamePlatform == null)
        {
            gamePlatform = GetComponentInChildren<GamePlatform>();
        }

        // livesText 作为提示框 UI 的一部分，不进行动态查找
        // 可以在 Inspector 中手动赋值
        // 初始时隐藏提示框
        if (livesText != null)
        {
            livesText.gameObject.SetActive(false);
        }
    }

    protected override void Start()
    {
        base.Start();

        // 监听交互触发事件
        if (interactionPoint != null)
        {
            // Subscribed only when an interaction point exists, and OnDestroy unsubscribes under
            // the same condition so the two stay paired.
            InteractionEventHandler.InteractionTriggeredEvent += OnInteractionTriggered;
        }
    }

    private void OnDestroy()
    {
        if (interactionPoint != null)
        {
            InteractionEventHandler.InteractionTriggeredEvent -= OnInteractionTriggered;
        }

        if (gameCoroutine != null)
        {
            StopCoroutine(gameCoroutine);
        }
    }

    private void OnInteractionTriggered(InteractionPoint point)
    {
        // The event carries whichever point fired, so calls for other interaction points are
        // ignored.
        if (point != interactionPoint)
        {
            return;
        }

        // 检查是否已完成
        if (IsCompleted)
        {
            return;
        }

        ShowPreparationPopup();
    }

    private void ShowPreparationPopup()
    {
        var options = new System.Collections.Generic.List<PopupOption>
        {
            new("开始", StartGame),
            new("规则", ShowRules),
            new("再等等", () => { })
        };

        SystemPopupManager.Instance.ShowPopup("准备好开始躲避箱子游戏了吗？", "游戏挑战", options);
    }

    private void ShowRules()
    {
        // Built when the button is clicked, so it shows the current maxLives and gameDuration
        // values.
        string rulesText = "使用WASD或摇杆移动角色躲避隐形箱子\n" +
                           "不要被箱子击中，不要掉下平台\n" +
                           $"你有{maxLives}次机会\n" +
                           $"坚持{gameDuration}秒即可获得奖励\n" +
                           "剩余生命越多，奖励越丰厚";

        SystemPopupManager.Instance.ShowInfoPopup(rulesText, "游戏规则", "知道了");
    }

    private void StartGame()
    {
        // isGameRunning only becomes true after the teleport and setup, so the coroutine handle
        // also guards that window against a second sequence.
        if (isGameRunning || gameCoroutine != null)
        {
            return;
        }

        Debug.Log("[DodgeBoxGameEquipment] 游戏开始");
        gameCoroutine = StartCoroutine(GameSequence());
    }

    private IEnumerator GameSequence()
    {
        currentLives = maxLives;
        elapsedTime = 0f;
        canTakeDamage = true;

        // 1. 保存玩家原始位置
        if (PlayerMovement.Instance != null)
        {
            // Captured before the teleport so EndGame can put the player back where they stood
            // when the game began.
            playerOriginalPosition = PlayerMovement.Instance.transform.position;
        }

        // 2. 切换到 SemiTop 视角（使用 ViewModeManager）
        ViewModeManager.Instance.SwitchToMode(GameViewMode.ModeSemi3D);

        // 等待视角切换完成
        yield return new WaitForSeconds(ViewModeManager.Instance.transitionDuration);

        // 3. 隐藏玩家
        MovementEventHandler.CallHidePlayerEvent();

        // 4. 传送玩家到平台
        yield return TeleportPlayerToPlatform();

        // 5. 启动游戏系统
        if (boxSpawner != null && PlayerMovement.Instance != null)
        {
            // Setup has to come before StartSpawning so that spawned boxes carry this object as
            // the target for their hit reports.
            boxSpawner.Setup(PlayerMovement.Instance.transform, this);
        }

        if (gamePlatform != null && PlayerMovement.Instance != null && playerSpawnPoint != null)
        {
            gamePlatform.Setup(this, PlayerMovement.Instance.transform, playerSpawnPoint.position);
        }

        // 6. 显示生命UI并更新
        if (livesText != null)
        {
            livesText.gameObject.SetActive(true);
            UpdateLivesUI();
        }

        // 7. 显示玩家
        MovementEventHandler.CallShowPlayerEvent();

        // 8. 开始生成箱子
        if (boxSpawner != null)
        {
            boxSpawner.StartSpawning();
        }

        // Set only after spawning has begun. Until then, OnPlayerHit, Box and GamePlatform all
        // ignore hits.
        isGameRunning = true;

        // 9. 游戏循环（保持视角固定）
        while (elapsedTime < gameDuration && currentLives > 0)
        {
            elapsedTime += Time.deltaTime;
            // Elapsed time accumulates scaled frame time, so changes to the time scale stretch or
            // shrink the challenge. Reaching zero lives ends the loop on the next frame.
            yield return null;
        }

        // 10. 游戏结束
        yield return EndGame();
    }

    /// <summary>
    /// 传送玩家到平台
    /// </summary>
    private IEnumerator TeleportPlayerToPlatform()
    {
        if (PlayerMovement.Instance == null || playerSpawnPoint == null)
        {
            yield break;
        }

        // Moves the player over 1.5 seconds on an ease-in-out curve. WaitForCompletion holds the
        // sequence until the tween finishes.
        float duration = 1.5f;
        Transform playerTransform = PlayerMovement.Instance.transform;

        // 移动到传送点
        yield return playerTransform.DOMove(playerSpawnPoint.position, duration)
            .SetEase(Ease.InOutQuad)
            .WaitForCompletion();

        Debug.Log("[DodgeBoxGameEquipment] 玩家已传送到平台");
    }

    private IEnumerator EndGame()
    {
        Debug.Log($"[DodgeBoxGameEquipment] 游戏结束 - 剩余生命: {currentLives}");
        // Cleared first so neither the remaining boxes nor the platform fall check can cost a life
        // during the exit transition.
        isGameRunning = false;

        // 停止生成箱子
        if (boxSpawner != null)
        {
            boxSpawner.StopSpawning();
        }

        // 隐藏生命UI
        if (livesText != null)
        {
            livesText.gameObject.SetActive(false);
        }

        // 隐藏玩家
        MovementEventHandler.CallHidePlayerEvent();

        yield return new WaitForSeconds(0.5f);

        // 切换回2D视角
        ViewModeManager.Instance.SwitchToMode(GameViewMode.Mode2D);

        yield return new WaitForSeconds(ViewModeManager.Instance.transitionDuration);

        // 传送玩家回到原始位置
        if (PlayerMovement.Instance != null)
        {
            // Set directly rather than tweened, while the player is hidden.
            PlayerMovement.Instance.transform.position = playerOriginalPosition;
        }

        // 显示玩家
        MovementEventHandler.CallShowPlayerEvent();

        // 发放奖励
        GiveRewards(currentLives);

        MarkAsCompleted();

        // Cleared last, which keeps StartGame's guard closed for the whole run, including the exit
        // transition.
        gameCoroutine = null;
    }

    /// <summary>
    /// 发放奖励
    /// </summary>
    private void GiveRewards(int remainingLives)
    {
        Vector3 equipmentPos = transform.position;
        // Chests start two units left of and two units below the equipment and are spaced two
        // units apart along X. For equipment at (10, 5, 0), three chests land at (8, 3, 0), (10,
        // 3, 0) and (12, 3, 0).
        Vector3 spawnPos = equipmentPos - Vector3.right * 2f + Vector3.down * 2f;

        // 根据剩余生命给予不同奖励
        // 奖励逻辑：剩余生命越多，奖励越好
        var rewards = new System.Collections.Generic.List<(TreasureChestType type, Vector3 position, System.Action callback)>();

        // Reward tiers: two or more lives give three chests, exactly one life gives two, and zero
        // or fewer give only the fragment chest.
        if (remainingLives >= 2)
        {
            // 剩余2-3条命：奇物 + 祝福 + 宇宙碎片
            rewards.Add((
                TreasureChestType.Curio,
                spawnPos,
                CurioReward
            ));
            rewards.Add((
                TreasureChestType.Blessing,
                spawnPos + Vector3.right * 2f,
                BlessingReward
            ));
            rewards.Add((
                TreasureChestType.CosmicFragment,
                spawnPos + Vector3.right * 4f,
                FragmentReward
            ));
            Debug.Log("[DodgeBoxGameEquipment] 奖励：奇物 + 祝福 + 碎片");
        }
        else if (remainingLives == 1)
        {
            // 剩余1条命：祝福 + 宇宙碎片
            rewards.Add((
                TreasureChestType.Blessing,
                spawnPos,
                BlessingReward
            ));
            rewards.Add((
                TreasureChestType.CosmicFragment,
                spawnPos + Vector3.right * 2f,
                FragmentReward
            ));
            Debug.Log("[DodgeBoxGameEquipment] 奖励：祝福 + 碎片");
        }
        else
        {
            // 剩余0条命：宇宙碎片
            rewards.Add((
                TreasureChestType.CosmicFragment,
                spawnPos,
                FragmentReward
            ));
            Debug.Log("[DodgeBoxGameEquipment] 奖励：碎片");
        }

        // 生成宝箱
        foreach (var (type, position, callback) in rewards)
        {
            // The reward methods are not called here; each one is handed to the chest manager
            // together with its chest.
            TreasureChestManager.Instance.SpawnChestByType(type, position, callback);
        }
    }

    /// <summary>
    /// Public so it can be passed to a chest as a callback. Grants one curio of the positive type,
    /// as picked by the curio manager.
    /// </summary>
    public void CurioReward()
    {
        var curioManager = CurioManager.Instance;
        var curios = curioManager.GetRandomNewCurios(1, CurioType.Positive);
        curioManager.AddCuriosToPlayer(curios, CurioEffectEvent.EffectMode.Unified);
    }

    public void BlessingReward()
    {
        var blessingManager = BlessingManager.Instance;
        var blessings = blessingManager.GetRandomNewBlessings(1);
        blessingManager.AddBlessingsToPlayer(blessings, BlessingEffectEvent.EffectMode.Unified);
    }

    public void FragmentReward()
    {
        ItemManager.Instance.AddGameFragmentReward();
    }

    /// <summary>
    /// 玩家被击中
    /// </summary>
    public void OnPlayerHit()
    {
        // Hits are ignored before setup finishes, after the game ends, and during the cooldown
        // after a counted hit.
        if (!isGameRunning || !canTakeDamage)
        {
            return;
        }

        currentLives--;
        UpdateLivesUI();

        Debug.Log($"[DodgeBoxGameEquipment] 玩家受伤！剩余生命: {currentLives}");

        // 玩家被击中时的弹起效果
        if (PlayerMovement.Instance != null)
        {
            PlayerMovement.Instance.PlayCustomBounce(1.5f);
            PlayerMovement.Instance.spriteRendererGroup.TriggerHighlight(); // 闪烁效果
        }

        // 激活冷却时间
        StartCoroutine(DamageCooldownRoutine());

        // 生命耗尽时由游戏循环结束游戏
        if (currentLives <= 0)
        {
            Debug.Log("[DodgeBoxGameEquipment] 玩家生命耗尽");
        }
    }

    private IEnumerator DamageCooldownRoutine()
    {
        // Each counted hit starts this routine. Because hits are blocked while the flag is false,
        // at most one of these routines runs at a time.
        canTakeDamage = false;
        yield return new WaitForSeconds(damageCooldown);
        canTakeDamage = true;
    }

    private void UpdateLivesUI()
    {
        if (livesText != null)
        {
            livesText.text = $"生命: {currentLives}";
        }
    }

    /// <summary>
    /// 获取当前剩余生命
    /// </summary>
    public int GetCurrentLives()
    {
        return currentLives;
    }

    /// <summary>
    /// 检查游戏是否运行
    /// </summary>
    public bool IsGameRunning()
    {
        return isGameRunning;
    }
}
