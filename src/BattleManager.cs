/*
 * Runs a wave-based battle and the modifier layer that reshapes its config. StartBattle passes the
 * config through BattleModifierSystem.ApplyModifiers, which returns a cloned copy with adjusted
 * counts, delays and extra waves. It then starts the BattleSequence coroutine, which swaps in the
 * battle scene, restores plants and spawns the first wave. Update polls the live zombie list each
 * frame; once it empties, OnWaveComplete waits the wave delay and spawns the next wave, and
 * running past the last wave calls ForceVictory. Victory and defeat both close the battle scene,
 * restore the cached scene, clear plants and raise battle events, and a CustomBattleConfig can
 * swap or redirect the outcome.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// 战斗管理器 - 管理戴夫战斗模式的核心逻辑
/// 支持多种战斗类型、波次系统、BOSS战等
/// </summary>
public class BattleManager : Singleton<BattleManager>
{
    /// <summary>
    /// defaultSpawnConfig supplies the normal-zombie pool for waves whose possibleZombies list is
    /// empty; only the first entry of its spawnConfigs is read.
    /// </summary>
    [Header("战斗配置")]
    [SerializeField] private WorldZombieSpawnConfig defaultSpawnConfig;
    
    /// <summary>
    /// Set by StartBattle and cleared by victory, defeat or cleanup; it blocks a second StartBattle
    /// and gates the wave polling in Update.
    /// </summary>
    private bool isBattleActive;
    /// <summary>
    /// Both callbacks are nulled once an outcome has been handled or the battle is cleaned up, and
    /// the outcome methods are guarded by isBattleActive, so each fires at most once per battle.
    /// </summary>
    private System.Action onBattleVictoryCallback;
    private System.Action onBattleDefeatCallback;
    /// <summary>
    /// currentBattleConfig keeps the caller's object, while waves are read from
    /// modifiedBattleConfig. The original is kept because the clone made by ApplyModifiers is a
    /// plain BattleConfig, so CustomBattleConfig checks must look at currentBattleConfig.
    /// </summary>
    private BattleConfig currentBattleConfig;
    private BattleConfig modifiedBattleConfig;
    /// <summary>
    /// Value returned by TransitionManager.CacheActiveScene at battle start and handed back to
    /// RestoreCachedOrLoad when the battle scene closes.
    /// </summary>
    private string cachedActiveScene;
    
    /// <summary>
    /// Indexes modifiedBattleConfig.waves; when it reaches waves.Count, StartNextWave treats the
    /// battle as won.
    /// </summary>
    private int currentWaveIndex;
    /// <summary>
    /// True from the moment a wave spawns until CheckWaveCompletion finds no living zombies;
    /// clearing it first keeps OnWaveComplete from being started again on later frames.
    /// </summary>
    private bool isWaveInProgress;
    /// <summary>
    /// Zombies spawned for the current wave. Dead or destroyed entries stay until
    /// CheckWaveCompletion prunes them, so counts read between prunes can include them.
    /// </summary>
    private List<Zombie> activeZombies = new List<Zombie>();
    
    protected override void Awake()
    {
        base.Awake();
    }
    
    private void OnEnable()
    {
        // Subscribed in OnEnable and removed in OnDisable, so a disabled manager receives no world
        // start or end events.
        GameProgressManagerHandler.OnWorldStarted += OnGameStarted;
        GameProgressManagerHandler.OnWorldEnded += OnGameEnded;
    }
    
    private void OnDisable()
    {
        GameProgressManagerHandler.OnWorldStarted -= OnGameStarted;
        GameProgressManagerHandler.OnWorldEnded -= OnGameEnded;
    }
    
    private void Update()
    {
        // Polling pauses during the OnWaveComplete delay, because CheckWaveCompletion clears
        // isWaveInProgress before starting it.
        if (isWaveInProgress && isBattleActive)
        {
            CheckWaveCompletion();
        }
    }
    
    /// <summary>
    /// 游戏开始时的回调
    /// </summary>
    private void OnGameStarted(WorldConfig worldConfig)
    {
        Debug.Log("[BattleManager] 游戏开始，清理可能存在的战斗");
        // A new world discards any leftover battle without raising any battle events.
        CleanupBattle();
    }
    
    /// <summary>
    /// 游戏结束时的回调（如主菜单等）
    /// </summary>
    private void OnGameEnded(WorldConfig worldConfig)
    {
        Debug.Log("[BattleManager] 游戏结束，清理当前战斗");
        // BattleEnd is raised even when no battle is running, and before state is reset.
        BattleEventHandler.CallBattleEnd();
        CleanupBattle();
    }
    
    /// <summary>
    /// 清理战斗状态
    /// </summary>
    private void CleanupBattle()
    {
        // 清理所有活跃僵尸实体
        if (activeZombies != null && activeZombies.Count > 0)
        {
            Debug.Log($"[BattleManager] 清理 {activeZombies.Count} 个活跃僵尸");
            
            // 从后往前遍历，避免修改集合时出错
            for (int i = activeZombies.Count - 1; i >= 0; i--)
            {
                // Already-dead and destroyed entries are skipped; ForceKill is used on the rest
                // before the list is emptied.
                if (activeZombies[i] != null && !activeZombies[i].IsDead)
                {
                    // 造成致命伤害杀死僵尸
                    activeZombies[i].ForceKill();
                }
            }
            
            activeZombies.Clear();
        }
        
        // Resets every field StartBattle sets, so a later StartBattle begins from wave 0 with no
        // stale callbacks.
        isBattleActive = false;
        isWaveInProgress = false;
        currentWaveIndex = 0;
        onBattleVictoryCallback = null;
        onBattleDefeatCallback = null;
        currentBattleConfig = null;
        modifiedBattleConfig = null;
        
        Debug.Log("[BattleManager] 战斗清理完成");
    }
    
    // ==================== 公共方法 ====================
    
    /// <summary>
    /// 开始战斗
    /// </summary>
    /// <param name="config">战斗配置</param>
    /// <param name="onVictory">胜利回调</param>
    /// <param name="onDefeat">失败回调（只用于战斗模式，如果是关卡模式就没有失败回调）</param>
    public void StartBattle(BattleConfig config, System.Action onVictory = null, System.Action onDefeat = null)
    {
        // Only one battle runs at a time; a call made while one is active is ignored and its
        // callbacks are dropped.
        if (isBattleActive)
        {
            Debug.LogWarning("[BattleManager] 战斗已在进行中");
            return;
        }
        
        // Stored before validation; if validation fails, the method returns with isBattleActive
        // still false, so no sequence starts.
        currentBattleConfig = config;
        
        // 应用战斗场景修改器
        if (BattleModifierSystem.Instance != null)
        {
            // Modifiers are applied once here; modifiers added or expired later do not change this
            // battle.
            modifiedBattleConfig = BattleModifierSystem.Instance.ApplyModifiers(config);
        }
        else
        {
            modifiedBattleConfig = config;
        }
        
        if (!modifiedBattleConfig.ValidateConfig())
        {
            Debug.LogError("[BattleManager] 战斗配置无效");
            return;
        }
        
        onBattleVictoryCallback = onVictory;
        onBattleDefeatCallback = onDefeat;
        isBattleActive = true;
        currentWaveIndex = 0;
        // Clearing here drops any zombies still tracked from an earlier battle.
        activeZombies.Clear();
        isWaveInProgress = false;

        StartCoroutine(BattleSequence());
    }
    
    /// <summary>
    /// 战斗流程协程
    /// </summary>
    private IEnumerator BattleSequence()
    {
        Debug.Log($"[BattleManager] 战斗开始: {modifiedBattleConfig.battleName}");
        Debug.Log($"[BattleManager] 战斗类型: {modifiedBattleConfig.battleType}, 总波数: {modifiedBattleConfig.GetTotalWaves()}");
        
        // Two flags let the coroutine wait for both the battle prefab load and the BG transition,
        // whichever finishes last; the callbacks only set them.
        bool battleSceneIsLoading = false;
        
        // 加载战斗场景(BG里实际上是预制体物体)
        EventHandler.CallPrefabSceneLoadEvent(PrefabSceneType.BattleScene, () => {
            OnBattleSceneLoaded();
            battleSceneIsLoading = true;
        }, PrefabTransitionType.Shatter);
        
        // 停止所有世界实体的行动
        if (WorldEntityManager_G.Instance != null)
        {
            WorldEntityManager_G.Instance.StopAllEntities();
        }
        
        // 缓存当前场景
        cachedActiveScene = TransitionManager.Instance.CacheActiveScene();
        
        bool isLoading = false;
        
        // 关闭BG背景物体 因为加载和关闭渲染场景
        EventHandler.CallTransitionEvent("Scene_BG", false, () => {
            isLoading = true;
        });
        
        yield return new WaitUntil(() => battleSceneIsLoading);
        
        yield return new WaitUntil(() => isLoading);
        
        // Cells are cleared before saved plants are restored, so restored plants go into an
        // emptied grid.
        yield return PlantingManager.Instance.ClearAllCellsIEnumerator();
        
        // 恢复植物
        yield return GlobalPlantDataManager.Instance.RestoreSavedPlantsIEnumerator();

        // 触发战斗开始事件
        BattleEventHandler.CallBattleStart(modifiedBattleConfig);
        // These events fire only after the plant restore coroutine has finished, so listeners see
        // the restored grid.
        PreBattleEvent.CallPostEnhancementInstantiation();

        // 开始第一波
        yield return StartCoroutine(StartNextWave());
    }
    
    /// <summary>
    /// 战斗场景加载完成
    /// </summary>
    private void OnBattleSceneLoaded()
    {
        // Only logs; the BattleSequence callback sets its flag after this returns.
        Debug.Log("[BattleManager] 战斗场景加载完成");
        
        // 获取战斗场景对象
        GameObject battleScene = PrefabTransitionManager.Instance.GetLoadedPrefab(PrefabSceneType.BattleScene);
        if (battleScene != null)
        {
            Debug.Log($"[BattleManager] 战斗场景对象: {battleScene.name}");
        }
    }
    
    /// <summary>
    /// 开始下一波
    /// </summary>
    private IEnumerator StartNextWave()
    {
        // This is the normal win path: OnWaveComplete increments the index after the final wave,
        // and this branch then calls ForceVictory. With an empty waves list, the first call wins
        // at once.
        if (currentWaveIndex >= modifiedBattleConfig.waves.Count)
        {
            // 所有波次已完成，强制判定胜利
            ForceVictory();
            yield break;
        }
        
        var waveConfig = modifiedBattleConfig.waves[currentWaveIndex];
        Debug.Log($"[BattleManager] 开始第 {currentWaveIndex + 1}/{modifiedBattleConfig.GetTotalWaves()} 波，{modifiedBattleConfig.battleName}");
        
        // 清理上一波残留
        activeZombies.Clear();
        // Set before spawning; if the wave spawns nothing, the next Update finds the list empty
        // and completes the wave straight away.
        isWaveInProgress = true;
        
        // 生成BOSS僵尸
        if (waveConfig.bossZombies != null && waveConfig.bossZombies.Count > 0)
        {
            // Every non-null boss entry spawns once, before the elites and the normal zombies.
            foreach (var bossZombie in waveConfig.bossZombies)
            {
                if (bossZombie != null)
                {
                    SpawnZombie(bossZombie, true);
                }
            }
        }
        
        // 生成精英僵尸
        if (waveConfig.eliteZombieCount > 0 && waveConfig.possibleEliteZombies.Count > 0)
        {
            // Each elite slot draws independently from possibleEliteZombies; a null draw leaves
            // that slot empty, so fewer than eliteZombieCount may spawn.
            for (int i = 0; i < waveConfig.eliteZombieCount; i++)
            {
                var eliteZombie = GetRandomZombieFromWeights(waveConfig.possibleEliteZombies);
                if (eliteZombie != null)
                {
                    SpawnZombie(eliteZombie, false);
                }
            }
        }
        
        // 生成普通僵尸
        if (waveConfig.zombieCount > 0)
        {
            // An empty possibleZombies list falls back to the default pool; if that is also empty,
            // every draw returns null and no normal zombie spawns.
            var zombiePool = waveConfig.possibleZombies.Count > 0 
                ? waveConfig.possibleZombies 
                : GetDefaultZombiePool();
                
            for (int i = 0; i < waveConfig.zombieCount; i++)
            {
                var zombieSO = GetRandomZombieFromWeights(zombiePool);
                if (zombieSO != null)
                {
                    SpawnZombie(zombieSO, false);
                }
            }
        }
        
        Debug.Log($"[BattleManager] 第 {currentWaveIndex + 1} 波已生成 {activeZombies.Count} 个僵尸");
        
        // 触发波次开始事件
        BattleEventHandler.CallWaveStart();
        
        // Yields one frame, so a caller waiting on this coroutine resumes on the next frame.
        yield return null;
    }
    
    /// <summary>
    /// 生成单个僵尸
    /// </summary>
    private void SpawnZombie(ZombieSO zombieSO, bool isBoss)
    {
        if (zombieSO == null) return;
        
        // 随机选择一行
        int row = UnityEngine.Random.Range(0, PlantingManager.Instance.sceneConfig.rows.Count);
        // The row is picked uniformly from the scene's rows (integer Range excludes the upper
        // bound). Whatever SpawnZombieAtRow returns is tracked, and a null result is later pruned
        // by CheckWaveCompletion.
        var zombie = PlantingManager.Instance.SpawnZombieAtRow(row, zombieSO);
        
        activeZombies.Add(zombie);
    }
    
    /// <summary>
    /// 追踪生成的僵尸（查找场景中最新的僵尸并添加到活跃列表）
    /// </summary>
    private IEnumerator TrackSpawnedZombie(int row, int col)
    {
        yield return null; // 等待下一帧，确保僵尸已生成
        
        // 查找该位置附近的僵尸
        var zombies = GameObject.FindGameObjectsWithTag("Zombie");
        foreach (var zombieObj in zombies)
        {
            var zombie = zombieObj.GetComponent<Zombie>();
            if (zombie != null && zombie.GridRow == row && !activeZombies.Contains(zombie))
            {
                activeZombies.Add(zombie);
                zombie.OnEntityDeath += OnZombieDefeated; // 订阅死亡事件
                break;
            }
        }
    }
    
    /// <summary>
    /// 根据权重随机选择僵尸
    /// </summary>
    private ZombieSO GetRandomZombieFromWeights(List<ZombieSpawnWeight> weights)
    {
        if (weights == null || weights.Count == 0) return null;
        
        float totalWeight = 0;
        foreach (var weight in weights)
        {
            if (weight.zombieSO != null)
                totalWeight += weight.weight;
        }
        
        // A zero or negative total leaves nothing to choose.
        if (totalWeight <= 0) return null;
        
        // Example: weights A=1 and B=3 give a total of 4; a draw of 2.5 passes A (cumulative 1)
        // and stops at B (cumulative 4). Entries with a null zombieSO add nothing to the total and
        // are skipped in the walk.
        float randomValue = UnityEngine.Random.Range(0, totalWeight);
        float currentWeight = 0;
        
        foreach (var weight in weights)
        {
            if (weight.zombieSO == null) continue;
            
            currentWeight += weight.weight;
            if (randomValue <= currentWeight)
            {
                return weight.zombieSO;
            }
        }
        
        // Reached only if the draw is above the final cumulative sum; returns the first entry as
        // it is.
        return weights[0].zombieSO; // 兜底
    }
    
    /// <summary>
    /// 获取默认僵尸池（从WorldZombieSpawnConfig）
    /// </summary>
    private List<ZombieSpawnWeight> GetDefaultZombiePool()
    {
        if (defaultSpawnConfig != null && defaultSpawnConfig.spawnConfigs.Count > 0)
        {
            // 使用第一个情绪配置的僵尸池
            return defaultSpawnConfig.spawnConfigs[0].zombieSpawns;
        }
        
        // 如果没有配置，返回空列表
        return new List<ZombieSpawnWeight>();
    }
    
    /// <summary>
    /// 检查波次是否完成
    /// </summary>
    private void CheckWaveCompletion()
    {
        if (!isWaveInProgress) return;
        
        // 清理无效/死亡的僵尸
        activeZombies.RemoveAll(z => z == null || z.IsDead);
        
        // 所有僵尸都被击败了吗？
        if (activeZombies.Count == 0)
        {
            isWaveInProgress = false;
            StartCoroutine(OnWaveComplete());
        }
    }
    
    /// <summary>
    /// 波次完成处理
    /// </summary>
    private IEnumerator OnWaveComplete()
    {
        // Read with the index of the wave just cleared, so the delay is that wave's value after
        // modifier scaling.
        var waveConfig = modifiedBattleConfig.waves[currentWaveIndex];
        Debug.Log($"[BattleManager] 第 {currentWaveIndex + 1} 波完成");
        
        // The battle can end during this wait; if it did, or another battle replaced it, stop here.
        var waitingBattleConfig = modifiedBattleConfig;
        yield return new WaitForSeconds(waveConfig.waveCompleteDelay);
        if (!isBattleActive || modifiedBattleConfig != waitingBattleConfig) yield break;
        
        // The index advances only after the delay has passed the checks above.
        currentWaveIndex++;
        yield return StartCoroutine(StartNextWave());
    }
    
    /// <summary>
    /// 僵尸被击败回调
    /// </summary>
    public void OnZombieDefeated(Entity zombie)
    {
        // Only unsubscribes and logs; removal from activeZombies is left to CheckWaveCompletion,
        // which is why the logged remainder subtracts one.
        if (zombie is Zombie z)
        {
            // 取消订阅
            z.OnEntityDeath -= OnZombieDefeated;
            Debug.Log($"[BattleManager] 僵尸被击败，剩余: {activeZombies.Count - 1}");
        }
    }
    
    /// <summary>
    /// 战斗场景卸载完成
    /// </summary>
    private void OnBattleSceneUnloaded()
    {
        Debug.Log("[BattleManager] 战斗场景已卸载");
        // Called from the unload callbacks, after the outcome is decided, so no wave polling
        // depends on this list anymore.
        activeZombies.Clear();
    }
    
    /// <summary>
    /// 强制判定胜利
    /// </summary>
    public void ForceVictory()
    {
        // Also reached from StartNextWave; if another path has already ended the battle, this logs
        // and returns.
        if (!isBattleActive)
        {
            Debug.LogWarning("[BattleManager] 当前无战斗进行中");
            return;
        }
        
        Debug.Log("[BattleManager] 强制判定胜利");

        foreach (var zombie in activeZombies)
        {
            if (zombie != null && !zombie.IsDead)
            {
                zombie.Kill();
            }
        }
        activeZombies.Clear();
        
        // 检查是否需要反转胜负（自定义战斗配置）
        var customConfig = currentBattleConfig as CustomBattleConfig;

        // With reverseVictoryDefeat, clearing all waves counts as a defeat, and ForceBattleFail
        // counts as a win.
        if (customConfig != null && customConfig.reverseVictoryDefeat)
        {
            OnBattleDefeat();
        }
        else
        {
            OnBattleVictory();
        }
    }
    
    /// <summary>
    /// 强制战斗失败
    /// </summary>
    [ContextMenu("战斗失败")]
    public void ForceBattleFail()
    {
        // BattleZoneDetector calls this; once an outcome is settled, repeated calls only log a
        // warning and return.
        if (!isBattleActive)
        {
            Debug.LogWarning("[BattleManager] 当前无战斗进行中");
            return;
        }
        
        Debug.Log("[BattleManager] 强制触发战斗失败");

        foreach (var zombie in activeZombies)
        {
            if (zombie != null && !zombie.IsDead)
            {
                zombie.ForceKill();
            }
        }
        activeZombies.Clear();
        
        // 检查是否需要反转胜负（自定义战斗配置）
        var customConfig = currentBattleConfig as CustomBattleConfig;
        if (customConfig != null && customConfig.reverseVictoryDefeat)
        {
            OnBattleVictory();
        }
        else
        {
            OnBattleDefeat();
        }
    }
    
    /// <summary>
    /// 战斗失败
    /// </summary>
    private void OnBattleDefeat()
    {
        // Both flags are cleared first, which stops wave polling and makes later victory, defeat
        // or force calls return early.
        if (!isBattleActive) return;
        
        isBattleActive = false;
        isWaveInProgress = false;
        
        Debug.Log("[BattleManager] 战斗失败!");
        
        // 保存当前植物状态
        GlobalPlantDataManager.Instance.SaveCurrentPlants();
        
        // 关闭战斗场景
        EventHandler.CallPrefabSceneUnloadEvent(
            PrefabSceneType.BattleScene, 
            () =>
            {
                // Everything in this callback runs only after the battle prefab has finished
                // unloading.
                OnBattleSceneUnloaded();
                
                // 恢复之前缓存的场景            
                TransitionManager.Instance.RestoreCachedOrLoad(cachedActiveScene);
                
                // 执行自定义战斗的失败处理
                var customConfig = currentBattleConfig as CustomBattleConfig;
                // A CustomBattleConfig runs its own defeat logic first. With defeatEndsGame false,
                // it hands off to EndBattleWithoutSettlement and skips the caller's defeat
                // callback, the BattleDefeat event and the fail screen.
                if (customConfig != null)
                {
                    customConfig.ExecuteDefeat();
                    
                    // 如果不想执行默认行为，提前返回
                    if (!customConfig.defeatEndsGame)
                    {
                        Debug.Log("[BattleManager] 自定义战斗失败，但不结算游戏");
                        EndBattleWithoutSettlement();
                        return;
                    }
                }
                
                // 触发战斗失败回调（关卡模式没有回调直接跳过）
                onBattleDefeatCallback?.Invoke();
                
                // Callbacks are dropped after use, so no later path can invoke them for this
                // battle.
                onBattleVictoryCallback = null;
                onBattleDefeatCallback = null;
                
                // 清除所有植物
                PlantingManager.Instance.ClearAllCells();

                // 触发战斗结束（失败）事件
                BattleEventHandler.CallBattleEnd();  // 战斗结束
                // BattleEnd is raised before BattleDefeat, and the fail screen loads last.
                BattleEventHandler.CallBattleDefeat();  // 战斗失败

                // 显示失败界面
                EventHandler.CallPrefabSceneLoadEvent(PrefabSceneType.BattleFail);
            }
        );
    }
    
    /// <summary>
    /// 战斗胜利
    /// </summary>
    private void OnBattleVictory()
    {
        // Same guard as defeat: whichever outcome runs first wins, and the other returns here.
        if (!isBattleActive) return;
        
        Debug.Log("[BattleManager] 战斗胜利!");
        
        isBattleActive = false;
        isWaveInProgress = false;
        
        // 保存当前植物状态
        GlobalPlantDataManager.Instance.SaveCurrentPlants();
        
        // 关闭战斗场景
        SceneLayerManager.Instance.CloseScene(
            PrefabSceneType.BattleScene, 
            () =>
            {
                OnBattleSceneUnloaded();
                
                // 在战斗场景关闭完成后，恢复之前缓存的场景
                TransitionManager.Instance.RestoreCachedOrLoad(cachedActiveScene);
                
                // 执行自定义战斗的奖励
                var customConfig = currentBattleConfig as CustomBattleConfig;
                // For a CustomBattleConfig, ExecuteVictory replaces the caller's victory callback
                // instead of adding to it; on defeat, both can run.
                if (customConfig != null)
                {
                    customConfig.ExecuteVictory();
                }
                else
                {
                    // 触发战斗胜利回调
                    onBattleVictoryCallback?.Invoke();
                }
                
                onBattleVictoryCallback = null;
                onBattleDefeatCallback = null;
                
                // 清除所有植物
                PlantingManager.Instance.ClearAllCells();
                
                // 触发战斗结束事件（胜利）
                BattleEventHandler.CallBattleEnd();
                // BattleEnd is raised before BattleVictory, as on the defeat path.
                BattleEventHandler.CallBattleVictory();
            }
        );
    }
    
    /// <summary>
    /// 结束战斗但不结算游戏
    /// </summary>
    private void EndBattleWithoutSettlement()
    {
        // 直接关闭战斗场景，不显示结算界面
        EventHandler.CallPrefabSceneUnloadEvent(
            PrefabSceneType.BattleScene, 
            () =>
            {
                // Plants are saved here, after the scene swap and before the grid is cleared;
                // BattleEnd is raised with no BattleDefeat event and no fail screen.
                OnBattleSceneUnloaded();
                TransitionManager.Instance.RestoreCachedOrLoad(cachedActiveScene);
                
                onBattleVictoryCallback = null;
                onBattleDefeatCallback = null;
                
                GlobalPlantDataManager.Instance.SaveCurrentPlants();
                
                // 清除所有植物
                PlantingManager.Instance.ClearAllCells();
                
                // 触发战斗结束事件
                BattleEventHandler.CallBattleEnd();
            }
        );
    }
    
    /// <summary>
    /// 检查是否为战斗模式
    /// </summary>
    public bool IsBattleActive()
    {
        // Turns false as soon as an outcome is decided, before the battle scene has finished
        // closing.
        return isBattleActive;
    }
    
    /// <summary>
    /// 获取当前攻击方向
    /// </summary>
    public Faction GetAttackFaction(Faction faction)
    {
        // Returns the opposing side; any faction other than Plant or Zombie maps to None. The
        // result does not depend on battle state.
        switch (faction)
        {
            case Faction.Plant:
                return Faction.Zombie;
            case Faction.Zombie:
                return Faction.Plant;
            default:
                return Faction.None;
        }
    }
    
    /// <summary>
    /// 获取当前战斗配置
    /// </summary>
    public BattleConfig GetCurrentBattleConfig()
    {
        // The caller's unmodified config; null before the first battle and after CleanupBattle.
        return currentBattleConfig;
    }
    
    /// <summary>
    /// 获取修改后的战斗配置
    /// </summary>
    public BattleConfig GetModifiedBattleConfig()
    {
        // The config that waves are actually read from; it is the same object as the current
        // config when no BattleModifierSystem instance exists.
        return modifiedBattleConfig;
    }
    
    /// <summary>
    /// 获取当前波次索引
    /// </summary>
    public int GetCurrentWaveIndex()
    {
        return currentWaveIndex;
    }
    
    /// <summary>
    /// 获取当前剩余僵尸数量
    /// </summary>
    public int GetRemainingZombieCount()
    {
        // May include dead zombies that CheckWaveCompletion has not yet pruned.
        return activeZombies.Count;
    }
}

#region 战斗修改器系统

/// <summary>
/// 战斗修改器 - 临时修改战斗场景特性
/// </summary>
[Serializable]
public class BattleModifier
{
    /// <summary>
    /// Key in BattleModifierSystem's dictionary; AddModifier replaces an empty value with a new
    /// GUID string.
    /// </summary>
    [Tooltip("修改器唯一ID")]
    public string modifierId;
    [Tooltip("修改器类型")]
    public BattleModifierType modifierType;
    /// <summary>
    /// Used as a factor for the Multiplier types and rounded to an int for the Addition types.
    /// </summary>
    [Tooltip("修改器数值")]
    public float value;
    [Tooltip("修改器描述")]
    public string description;
    [Tooltip("修改器来源(用于追踪)")]
    public string source;
    [Tooltip("是否为临时修改器")]
    public bool isTemporary;
    [Tooltip("持续时间(秒,仅临时修改器有效)")]
    public float duration;
    /// <summary>
    /// Countdown used by Update. It is set from duration in the constructor and by ResetDuration,
    /// so a duration assigned after construction takes effect only after ResetDuration.
    /// </summary>
    private float remainingDuration;
    /// <summary>
    /// Disabled modifiers are skipped by ApplyModifiers and GetModifiersByType, but they still
    /// count down in BattleModifierSystem.Update.
    /// </summary>
    [Tooltip("是否启用")]
    public bool isEnabled = true;

    public BattleModifier(string id, BattleModifierType type, float val, string desc = "", string src = "")
    {
        modifierId = id;
        modifierType = type;
        value = val;
        description = desc;
        source = src;
        remainingDuration = duration;
    }

    /// <summary>
    /// 更新临时修改器的剩余时间
    /// </summary>
    public bool Update(float deltaTime)
    {
        // Returns whether the modifier should stay: permanent ones always stay, temporary ones
        // while time remains. Example: 1s left with 0.4s frames gives 0.6, 0.2, then -0.2, so it
        // is removed on the third frame.
        if (!isTemporary) return true;
        
        remainingDuration -= deltaTime;
        return remainingDuration > 0;
    }
    
    /// <summary>
    /// 重置持续时间
    /// </summary>
    public void ResetDuration()
    {
        remainingDuration = duration;
    }
}

/// <summary>
/// 战斗修改器管理系统
/// </summary>
public class BattleModifierSystem : Singleton<BattleModifierSystem>
{
    #region 变量
    
    /// <summary>
    /// Holds one modifier per id.
    /// </summary>
    private Dictionary<string, BattleModifier> activeModifiers = new Dictionary<string, BattleModifier>();
    /// <summary>
    /// Reused each frame to collect expired ids, because removing from the dictionary while
    /// enumerating it throws.
    /// </summary>
    private List<string> modifiersToRemove = new List<string>();
    
    #endregion

    #region 公共方法
    
    /// <summary>
    /// 添加战斗修改器
    /// </summary>
    public void AddModifier(BattleModifier modifier)
    {
        if (string.IsNullOrEmpty(modifier.modifierId))
        {
            // The generated id is written into the passed modifier itself.
            modifier.modifierId = System.Guid.NewGuid().ToString();
        }
        
        // A duplicate id replaces the stored modifier instead of stacking.
        if (activeModifiers.ContainsKey(modifier.modifierId))
        {
            Debug.LogWarning($"[BattleModifierSystem] 修改器ID重复: {modifier.modifierId}, 将覆盖旧修改器");
            activeModifiers[modifier.modifierId] = modifier;
        }
        else
        {
            activeModifiers.Add(modifier.modifierId, modifier);
        }
        
        Debug.Log($"[BattleModifierSystem] 添加修改器: {modifier.modifierId} ({modifier.description})");
    }
    
    /// <summary>
    /// 移除修改器
    /// </summary>
    public bool RemoveModifier(string modifierId)
    {
        if (activeModifiers.Remove(modifierId))
        {
            Debug.Log($"[BattleModifierSystem] 移除修改器: {modifierId}");
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// 清除所有修改器
    /// </summary>
    public void ClearAllModifiers()
    {
        activeModifiers.Clear();
        Debug.Log("[BattleModifierSystem] 清除所有修改器");
    }
    
    /// <summary>
    /// 按来源清除修改器
    /// </summary>
    public void ClearModifiersBySource(string source)
    {
        // Collected first for the same reason as modifiersToRemove: the dictionary cannot be
        // changed while it is being enumerated.
        var toRemove = new List<string>();
        foreach (var pair in activeModifiers)
        {
            if (pair.Value.source == source)
            {
                toRemove.Add(pair.Key);
            }
        }
        
        foreach (var id in toRemove)
        {
            activeModifiers.Remove(id);
        }
        
        Debug.Log($"[BattleModifierSystem] 清除来源为 {source} 的 {toRemove.Count} 个修改器");
    }

    private void Update()
    {
        if (activeModifiers.Count == 0) return;
        
        modifiersToRemove.Clear();
        
        foreach (var pair in activeModifiers)
        {
            if (!pair.Value.Update(UnityEngine.Time.deltaTime))
            {
                modifiersToRemove.Add(pair.Key);
            }
        }
        
        foreach (var id in modifiersToRemove)
        {
            // RemoveModifier also logs each expiry.
            RemoveModifier(id);
        }
    }

    /// <summary>
    /// 应用所有修改器到战斗配置
    /// </summary>
    public BattleConfig ApplyModifiers(BattleConfig originalConfig)
    {
        if (originalConfig == null) return null;
        
        // 创建修改后的配置副本
        var modifiedConfig = CloneBattleConfig(originalConfig);
        
        // 应用世界实体数量修改
        float worldEntityMultiplier = 1f;
        int worldEntityAddition = 0;
        
        // Multipliers of the same type compound, and additions are summed, each rounded on its
        // own. Example: worldEntityCount 10 with multipliers 1.5 and 2 and an addition of -4 gives
        // round(30) - 4 = 26.
        foreach (var modifier in activeModifiers.Values)
        {
            if (!modifier.isEnabled) continue;
            
            switch (modifier.modifierType)
            {
                case BattleModifierType.WorldEntityCountMultiplier:
                    worldEntityMultiplier *= modifier.value;
                    break;
                case BattleModifierType.WorldEntityCountAddition:
                    worldEntityAddition += Mathf.RoundToInt(modifier.value);
                    break;
            }
        }
        
        // Clamped to at least 1; the multiplier applies to the original count before any addition.
        modifiedConfig.worldEntityCount = Mathf.Max(1, 
            Mathf.RoundToInt(originalConfig.worldEntityCount * worldEntityMultiplier) + worldEntityAddition);
        
        // 应用波次数量修改（增加额外波次）
        int waveAddition = 0;
        foreach (var modifier in activeModifiers.Values)
        {
            if (!modifier.isEnabled) continue;
            if (modifier.modifierType == BattleModifierType.WaveCountAddition)
            {
                waveAddition += Mathf.RoundToInt(modifier.value);
            }
        }
        
        // 如果有额外波次，复制最后一波
        if (waveAddition > 0)
        {
            // Extra waves copy the last configured wave before per-wave modifiers, each with
            // waveIndex set to its list position. Example: 3 waves plus 2 extra give the new waves
            // indices 3 and 4.
            int lastWaveIndex = modifiedConfig.waves.Count - 1;
            var lastWave = modifiedConfig.waves[lastWaveIndex];
            
            for (int i = 0; i < waveAddition; i++)
            {
                var extraWave = CloneWaveConfig(lastWave);
                extraWave.waveIndex = modifiedConfig.waves.Count;
                modifiedConfig.waves.Add(extraWave);
            }
        }
        
        // 应用每波的修改
        foreach (var wave in modifiedConfig.waves)
        {
            // Per-wave modifiers run on every wave, including the added copies, so each wave is
            // scaled exactly once.
            ApplyModifiersToWave(wave);
        }
        
        return modifiedConfig;
    }
    
    /// <summary>
    /// 应用修改器到单波配置
    /// </summary>
    private void ApplyModifiersToWave(BattleWaveConfig wave)
    {
        // The same enabled modifiers apply identically to every wave, whatever its index.
        float zombieMultiplier = 1f;
        int zombieAddition = 0;
        float eliteMultiplier = 1f;
        int eliteAddition = 0;
        float delayMultiplier = 1f;
        
        foreach (var modifier in activeModifiers.Values)
        {
            if (!modifier.isEnabled) continue;
            
            switch (modifier.modifierType)
            {
                case BattleModifierType.ZombieCountMultiplier:
                    zombieMultiplier *= modifier.value;
                    break;
                case BattleModifierType.ZombieCountAddition:
                    zombieAddition += Mathf.RoundToInt(modifier.value);
                    break;
                case BattleModifierType.EliteCountMultiplier:
                    eliteMultiplier *= modifier.value;
                    break;
                case BattleModifierType.EliteCountAddition:
                    eliteAddition += Mathf.RoundToInt(modifier.value);
                    break;
                case BattleModifierType.WaveDelayMultiplier:
                    delayMultiplier *= modifier.value;
                    break;
            }
        }
        
        // Example: zombieCount 8 with a multiplier of 0.75 gives round(6) = 6, and an addition of
        // 3 makes 9; results below 0 clamp to 0. The delay is only scaled, then clamped at 0.
        wave.zombieCount = Mathf.Max(0, 
            Mathf.RoundToInt(wave.zombieCount * zombieMultiplier) + zombieAddition);
        wave.eliteZombieCount = Mathf.Max(0, 
            Mathf.RoundToInt(wave.eliteZombieCount * eliteMultiplier) + eliteAddition);
        wave.waveCompleteDelay = Mathf.Max(0f, wave.waveCompleteDelay * delayMultiplier);
    }
    
    /// <summary>
    /// 深拷贝战斗配置
    /// </summary>
    private BattleConfig CloneBattleConfig(BattleConfig original)
    {
        // Only name, type, world entity count and waves are copied into a new BattleConfig, so the
        // result is never a CustomBattleConfig.
        var clone = new BattleConfig
        {
            battleName = original.battleName,
            battleType = original.battleType,
            worldEntityCount = original.worldEntityCount,
            waves = new List<BattleWaveConfig>()
        };
        
        foreach (var wave in original.waves)
        {
            clone.waves.Add(CloneWaveConfig(wave));
        }
        
        return clone;
    }
    
    /// <summary>
    /// 深拷贝波次配置
    /// </summary>
    private BattleWaveConfig CloneWaveConfig(BattleWaveConfig original)
    {
        // The lists are new, so adding or removing entries on the clone leaves the original lists
        // unchanged; the ZombieSO references inside are shared.
        return new BattleWaveConfig
        {
            waveIndex = original.waveIndex,
            zombieCount = original.zombieCount,
            eliteZombieCount = original.eliteZombieCount,
            bossZombies = new List<ZombieSO>(original.bossZombies),
            possibleZombies = new List<ZombieSpawnWeight>(original.possibleZombies),
            possibleEliteZombies = new List<ZombieSpawnWeight>(original.possibleEliteZombies),
            waveCompleteDelay = original.waveCompleteDelay
        };
    }
    
    /// <summary>
    /// 获取所有活跃的修改器
    /// </summary>
    public List<BattleModifier> GetActiveModifiers()
    {
        // A snapshot that includes disabled modifiers; changing the list does not change the
        // system.
        return new List<BattleModifier>(activeModifiers.Values);
    }
    
    /// <summary>
    /// 按类型获取修改器
    /// </summary>
    public List<BattleModifier> GetModifiersByType(BattleModifierType type)
    {
        var result = new List<BattleModifier>();
        foreach (var modifier in activeModifiers.Values)
        {
            // Unlike GetActiveModifiers, this leaves out disabled modifiers.
            if (modifier.modifierType == type && modifier.isEnabled)
            {
                result.Add(modifier);
            }
        }
        return result;
    }
    
    #endregion
}

#endregion
