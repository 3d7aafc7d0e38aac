/*
 * Drives the step from the world map into a battle. EnterBattleArea records the cell, loads the
 * battle scene through TransitionManager, waits for its completion callback, then spawns world
 * entities around the player. The spawn count comes from the cell's battle config after
 * BattleModifierSystem is applied. Each spawned entity is hooked to OnWorldZombieHitPlayer, and a
 * hit starts BattleManager with a config rebuilt for the same cell plus victory and defeat
 * callbacks. currentBattleCell is shared state written by EnterBattleArea and read by the later
 * steps, so those steps depend on it having run first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
    
public class WorldBattleController : Singleton<WorldBattleController>
{
    [Header("场景配置")]
    [SerializeField, SceneName] private string battleSceneName = "Scene_CellScene";
    [SerializeField] private PrefabSpawnPreset defaultBattlePreset;

    [Header("调试信息")]
    [SerializeField] private bool showDebugInfo = true;

    // 状态
    private SceneNaviGridCell currentBattleCell;
    /// <summary>
    /// Cached by FindPlayer and left null if the lookup fails. In that case the spawn routine
    /// retries the lookup, and each spawn is skipped while it stays null.
    /// </summary>
    private Transform playerTransform;
    /// <summary>
    /// Every world entity spawned by this controller. ClearAllWorldZombies releases them and then
    /// empties the list.
    /// </summary>
    private List<GameObject> spawnedWorldZombies = new List<GameObject>();

    protected override void Awake()
    {
        base.Awake();
    }

    private void Start()
    {
        FindPlayer();
    }

    /// <summary>
    /// 查找玩家
    /// </summary>
    private void FindPlayer()
    {
        GameObject player = Singleton<PlayerMovement>.Instance.gameObject;
        if (player != null)
        {
            playerTransform = player.transform;
            return;
        }

        Debug.LogWarning("[WorldBattleController] 未找到玩家对象");
    }

    /// <summary>
    /// 进入战斗区域（由 SceneNaviManager 调用）
    /// </summary>
    public IEnumerator EnterBattleArea(SceneNaviGridCell cell)
    {
        // Stored so GetBattleConfigFromCell can read it again when an entity touches the player,
        // after this coroutine has already finished.
        currentBattleCell = cell;

        if (showDebugInfo)
        {
            Debug.Log($"[WorldBattleController] 进入战斗区域: {cell.sceneNaviData.naviName}");
        }

        // 加载战斗场景
        bool isLoaded = false;
        SceneTransitionData transitionData = new SceneTransitionData()
        {
            targetScene = battleSceneName,
            spawnPreset = defaultBattlePreset,
        };

        Debug.Log($"[WorldBattleController] 加载战斗场景: {battleSceneName}");
        // onComplete both sets isLoaded, which WaitUntil below polls each frame, and raises
        // CallCellReady. Spawning therefore never starts before the scene load reports completion.
        TransitionManager.Instance.LoadSceneWithData(transitionData, true, onComplete: () =>
        {
            isLoaded = true;

            // 通知战斗场景的格子已准备就绪
            SceneNaviEventHandler.CallCellReady(cell);
        });

        // 等待场景加载完成
        yield return new WaitUntil(() => isLoaded);

        // 在战斗场景中生成大世界僵尸
        StartCoroutine(SpawnWorldZombiesRoutine(cell));
    }

    /// <summary>
    /// 在战斗场景中生成大世界僵尸
    /// </summary>
    private IEnumerator SpawnWorldZombiesRoutine(SceneNaviGridCell cell)
    {
        // 查找玩家
        if (playerTransform == null)
        {
            FindPlayer();
        }

        // 获取刷新配置
        SceneNaviWorldConfig worldConfig = SceneNaviManager.Instance.worldConfig;
        if (worldConfig == null || worldConfig.zombieSpawnConfig == null)
        {
            Debug.LogError("[WorldBattleController] 刷新配置未找到");
            yield break;
        }

        // Uses the current plane index, so rules whose startFromPlaneIndex is above it are not
        // considered. A null result means nothing is spawned.
        GridTypeZombieSpawnInfo spawnConfig = worldConfig.zombieSpawnConfig.GetSpawnConfig(cell.sceneNaviData.sceneType, GameProgressManager.Instance.GetCurrentPlaneIndex());
        if (spawnConfig == null)
        {
            Debug.LogWarning($"[WorldBattleController] 未找到 {cell.sceneNaviData.sceneType} 的刷新配置");
            yield break;
        }

        // 获取战斗配置以确定刷新数量
        BattleConfig battleConfig = GetBattleConfigFromCell(currentBattleCell);
        
        // 应用BattleModifiers到battleConfig
        BattleConfig modifiedBattleConfig = battleConfig;
        // Without a modifier system the unmodified count is used. The modified config is used only
        // for the spawn count here, because EnterBattleRoutine builds its own config again from
        // the cell.
        if (BattleModifierSystem.Instance != null)
        {
            modifiedBattleConfig = BattleModifierSystem.Instance.ApplyModifiers(battleConfig);
        }
        
        int spawnCount = modifiedBattleConfig.worldEntityCount;

        // 获取配置以确定是否随机分布
        NaviTypeBattleConfig naviConfig = 
            worldConfig.zombieSpawnConfig.GetNaviTypeSpawnCount(spawnConfig, cell.sceneNaviData.sceneType);
        // GetNaviTypeSpawnCount returns a default config when no entry matches, so the fallback to
        // true only covers a null result.
        bool randomPosition = naviConfig?.randomPosition ?? true;

        // 在玩家周围生成大世界僵尸
        for (int i = 0; i < spawnCount; i++)
        {
            // index and spawnCount let the even layout space the entities; for example, 3 entities
            // end up 120 degrees apart.
            SpawnSingleWorldZombie(spawnConfig, randomPosition, i, spawnCount);
        }

        if (showDebugInfo)
        {
            Debug.Log($"[WorldBattleController] 已生成 {spawnedWorldZombies.Count} 个大世界僵尸");
        }
    }

    /// <summary>
    /// 生成单个大世界僵尸
    /// </summary>
    private void SpawnSingleWorldZombie(GridTypeZombieSpawnInfo spawnConfig, bool randomPosition, int index, int total)
    {
        if (spawnConfig.worldEntityConfig == null)
        {
            Debug.LogWarning("[WorldBattleController] worldEntityConfig未配置");
            return;
        }

        if (playerTransform == null)
        {
            Debug.LogWarning("[WorldBattleController] 玩家对象未找到");
            return;
        }

        // 计算生成位置
        Vector3 spawnPosition;
        // Random mode picks a radius from 4 to 6 and any angle on the X-Y plane, with z left at 0,
        // so entities may end up close together.
        if (randomPosition)
        {
            // 随机分布在玩家周围
            float randomRadius = UnityEngine.Random.Range(4f, 6f);
            float randomAngle = UnityEngine.Random.Range(0f, 360f) * Mathf.Deg2Rad;

            Vector3 offset = new Vector3(
                Mathf.Cos(randomAngle) * randomRadius,
                Mathf.Sin(randomAngle) * randomRadius,
                0f
            );

            spawnPosition = playerTransform.position + offset;
        }
        else
        {
            // 均匀分布在玩家周围
            float radius = 6f;
            // total is at least 1 here, because the caller's loop only runs when spawnCount is
            // above 0. Example: with total 4 and index 2 the angle is 180 degrees, giving an
            // offset of (-6, 0, 0).
            float angleStep = 360f / total;
            float angle = angleStep * index * Mathf.Deg2Rad;

            Vector3 offset = new Vector3(
                Mathf.Cos(angle) * radius,
                Mathf.Sin(angle) * radius,
                0f
            );

            spawnPosition = playerTransform.position + offset;
        }

        // 生成大世界实体
        GameObject spawnedEntity = 
            Singleton<WorldEntityManager_G>.Instance.SpawnEntity(spawnConfig.worldEntityConfig, spawnPosition, EntityDirection_G.Right);
        
        // Only non-null spawns are tracked and hooked. The onHitPlayer subscription is what later
        // leads into the battle.
        if (spawnedEntity != null)
        {
            spawnedWorldZombies.Add(spawnedEntity);

            WorldEntity_G entity = spawnedEntity.GetComponent<WorldEntity_G>();
            entity.SetActivity(true);
            entity.onHitPlayer += OnWorldZombieHitPlayer;
        }
    }

    /// <summary>
    /// 当大世界僵尸碰到玩家时触发
    /// </summary>
    public void OnWorldZombieHitPlayer(WorldEntity_G zombieObj)
    {
        // The entity's handler is removed before the battle starts, so the same entity cannot
        // trigger a second battle. Other spawned entities stay subscribed.
        if (showDebugInfo)
        {
            Debug.Log("[WorldBattleController] 大世界僵尸撞到玩家，准备进入战斗");
        }

        // 进入正式战斗
        zombieObj.onHitPlayer -= OnWorldZombieHitPlayer;
        StartCoroutine(EnterBattleRoutine());
    }

    /// <summary>
    /// 开始正式战斗
    /// </summary>
    private IEnumerator EnterBattleRoutine()
    {
        // The config is built again from currentBattleCell, so it carries the OnVictory reward set
        // by GetBattleConfigFromCell. Both callbacks capture this same instance.
        BattleConfig battleConfig = GetBattleConfigFromCell(currentBattleCell);

        Singleton<BattleManager>.Instance.StartBattle(
            battleConfig,
            () => OnBattleVictory(battleConfig),
            () => OnBattleDefeat(battleConfig));

        // StartBattle has already been called synchronously; this yield only lets the method run
        // as a coroutine.
        yield return null;
    }

    /// <summary>
    /// 从格子类型和 NaviType 获取战斗配置
    /// </summary>
    private BattleConfig GetBattleConfigFromCell(SceneNaviGridCell cell)
    {
        SceneNaviWorldConfig worldConfig = SceneNaviManager.Instance.worldConfig;
        if (worldConfig == null || worldConfig.zombieSpawnConfig == null)
        {
            Debug.LogWarning("[WorldBattleController] worldConfig 或 zombieSpawnConfig 未配置，回退到默认战斗");
            return BattleConfig.CreateDefaultNormal();
        }

        // 从配置中获取该 NaviType 的战斗配置
        BattleConfig battleConfigBase = worldConfig.zombieSpawnConfig.GetBattleConfig(
            cell.sceneNaviData.sceneType,
            GameProgressManager.Instance.GetCurrentPlaneIndex(), 
            cell.sceneNaviData.naviName);

        // If GetBattleConfig returned null, no case matches and the null check below handles it.
        // Boss battles get no victory reward set here.
        switch (battleConfigBase?.battleType)
        {
            // Each case replaces any existing OnVictory with a reward handler. The handler queues
            // a choice through ChooseBlsManager and grants a fragment amount read from an
            // attribute key specific to the battle type.
            case BattleType.Normal:
                battleConfigBase.OnVictory = () =>
                {
                    ChooseBlsManager.QueueDistributionChoose(RarityDistribution.Create(0, 1, 2), 2, showEnhanced: false);
                    
                    // 给予宇宙碎片
                    int cosmosFragmentReward = Singleton<AttributeManager>.Instance.GetIntAttribute("BattleCosmicFragmentReward_Foe");
                    Singleton<ItemManager>.Instance.AddBattleFragmentReward(cosmosFragmentReward);
                };
                break;

            case BattleType.Elite:
                battleConfigBase.OnVictory = () =>
                {
                    ChooseBlsManager.QueueRarityChoose(3, BlsRarity.ThreeStar, 1, false);
                    
                    // 给予宇宙碎片
                    int cosmosFragmentReward = Singleton<AttributeManager>.Instance.GetIntAttribute("BattleCosmicFragmentReward_Elite");
                    Singleton<ItemManager>.Instance.AddBattleFragmentReward(cosmosFragmentReward);
                };
                break;

            case BattleType.BossMini:
                battleConfigBase.OnVictory = () =>
                {
                    ChooseBlsManager.QueueRarityChoose(3, BlsRarity.ThreeStar, 1, false);
                    
                    // 给予宇宙碎片
                    int cosmosFragmentReward = Singleton<AttributeManager>.Instance.GetIntAttribute("BattleCosmicFragmentReward_BossMini");
                    Singleton<ItemManager>.Instance.AddBattleFragmentReward(cosmosFragmentReward);
                };
                break;
        }

        if (battleConfigBase != null)
        {
            return battleConfigBase;
        }

        Debug.LogWarning("[WorldBattleController] 从 WorldZombieSpawnConfig 创建战斗配置失败，使用默认配置");
        return BattleConfig.CreateDefaultNormal();
    }

    /// <summary>
    /// 创建普通战斗配置（回退用）
    /// </summary>
    private BattleConfig CreateNormalBattle(SceneNaviGridCell cell)
    {
        // The fallback builders name the battle after the cell, appending a suffix for the battle
        // kind to naviName.
        BattleConfig config = BattleConfig.CreateDefaultNormal();
        config.battleName = $"{cell.sceneNaviData.naviName} - 普通战斗";

        return config;
    }

    /// <summary>
    /// 创建精英战斗配置（回退用）
    /// </summary>
    private BattleConfig CreateEliteBattle(SceneNaviGridCell cell)
    {
        BattleConfig config = BattleConfig.CreateDefaultElite();
        config.battleName = $"{cell.sceneNaviData.naviName} - 精英战斗";

        return config;
    }

    /// <summary>
    /// 创建Boss战斗配置（回退用）
    /// </summary>
    private BattleConfig CreateBossBattle(SceneNaviGridCell cell)
    {
        BattleConfig config = BattleConfig.CreateDefaultBoss();
        config.battleName = $"{cell.sceneNaviData.naviName} - BOSS战斗";

        return config;
    }

    /// <summary>
    /// 如果战斗配置中没有僵尸配置，从 WorldZombieSpawnConfig 填充
    /// </summary>
    private void FillZombiePoolIfMissing(BattleConfig config, SceneNaviGridCell cell)
    {
        // Only null or empty pools are filled, so pools already set on a wave are kept.
        if (config == null) return;

        // 获取刷新配置
        SceneNaviWorldConfig worldConfig = SceneNaviManager.Instance.worldConfig;
        if (worldConfig == null || worldConfig.zombieSpawnConfig == null)
        {
            return; // 无法填充，直接返回
        }

        GridTypeZombieSpawnInfo spawnConfig = worldConfig.zombieSpawnConfig.GetSpawnConfig(cell.sceneNaviData.sceneType, GameProgressManager.Instance.GetCurrentPlaneIndex());
        if (spawnConfig == null)
        {
            return;
        }

        // 填充每个波次的僵尸池
        foreach (var wave in config.waves)
        {
            // 普通僵尸池
            if (wave.possibleZombies == null || wave.possibleZombies.Count == 0)
            {
                wave.possibleZombies = new List<ZombieSpawnWeight>(spawnConfig.zombieSpawns);
            }

            // 精英僵尸池
            if (config.battleType == BattleType.Elite || config.battleType == BattleType.Boss)
            {
                // Elite pools are filled only for Elite and Boss battles; Normal and BossMini
                // waves keep whatever they already had.
                if (wave.possibleEliteZombies == null || wave.possibleEliteZombies.Count == 0)
                {
                    wave.possibleEliteZombies = new List<ZombieSpawnWeight>(spawnConfig.eliteZombieSpawns);
                }
            }

            // Boss僵尸
            if (config.battleType == BattleType.Boss)
            {
                if (wave.bossZombies == null || wave.bossZombies.Count == 0)
                {
                    // Each wave draws its own random boss, so different waves can get different
                    // bosses. If the rule has no bosses, the wave's list is left unchanged.
                    if (spawnConfig.bossZombies.Count > 0)
                    {
                        wave.bossZombies = new List<ZombieSO> { worldConfig.zombieSpawnConfig.GetRandomBossZombie(spawnConfig) };
                    }
                }
            }
        }
    }

    /// <summary>
    /// 战斗胜利回调
    /// </summary>
    private void OnBattleVictory(BattleConfig battleConfig)
    {
        // The config's own handler runs before the log. GetBattleConfigFromCell assigns no
        // OnVictory for Boss battles, which is why the call is null-guarded.
        battleConfig.OnVictory?.Invoke();

        if (showDebugInfo)
        {
            Debug.Log("[WorldBattleController] 战斗胜利");
        }
    }

    /// <summary>
    /// 战斗失败回调
    /// </summary>
    private void OnBattleDefeat(BattleConfig battleConfig)
    {
        battleConfig.OnDefeat?.Invoke();

        if (showDebugInfo)
        {
            Debug.Log("[WorldBattleController] 战斗失败");
        }
    }

    /// <summary>
    /// 清除所有大世界僵尸
    /// </summary>
    private void ClearAllWorldZombies()
    {
        // An entity whose WorldEntity_G config exists goes back to the pool named in that config;
        // any other entity is destroyed. Destroyed objects compare equal to null in Unity and are
        // skipped.
        foreach (var zombie in spawnedWorldZombies)
        {
            if (zombie != null)
            {
                WorldEntity_G entity = zombie.GetComponent<WorldEntity_G>();
                if (entity != null && entity.GetConfig() != null)
                {
                    PoolHelper.Return(entity.GetConfig().poolName, zombie);
                }
                else
                {
                    Destroy(zombie);
                }
            }
        }

        spawnedWorldZombies.Clear();

        if (showDebugInfo)
        {
            Debug.Log("[WorldBattleController] 已清除所有大世界僵尸");
        }
    }
}
