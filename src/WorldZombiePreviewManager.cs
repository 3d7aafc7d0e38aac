/*
 * Fills a container with one card per distinct zombie type that can appear in a world. The zombies
 * come from every variant of the plane returned by GetPlane, and from the normal, elite and boss
 * lists of each grid spawn config. OnSceneLoaded reads the selected world from the player info and
 * builds the preview. GenerateZombiePreview checks its inputs, clears the old cards, collects
 * zombies into a HashSet and instantiates one card for each. spawnedCards tracks the cards so
 * ClearPreview, RefreshPreview and OnDestroy can remove them. The remaining lifecycle callbacks do
 * nothing.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 世界僵尸预览管理器
/// 在选择关卡后主菜单时显示该世界可能出现的所有僵尸
/// </summary>
public class WorldZombiePreviewManager : MonoBehaviour, ISceneLifecycle
{
    [Header("预览配置")]
    [SerializeField] private Transform zombieCardContainer; // 僵尸卡片容器
    /// <summary>
    /// The prefab is expected to carry ZombieCardUI; CreateZombieCard adds one when it is missing.
    /// </summary>
    [SerializeField] private GameObject zombieCardPrefab; // 僵尸卡片预制体

    /// <summary>
    /// currentWorld is set by GenerateZombiePreview and OnSceneLoaded, and RefreshPreview rebuilds
    /// from it.
    /// </summary>
    [Header("当前世界配置")]
    private WorldConfig currentWorld; // 当前世界配置
    private List<ZombieCardUI> spawnedCards = new List<ZombieCardUI>(); // 已生成的卡片

    /// <summary>
    /// 生成指定世界的僵尸预览
    /// </summary>
    public void GenerateZombiePreview(WorldConfig world)
    {
        // If any of these checks fails, the method returns before currentWorld changes or the
        // existing cards are removed.
        if (world == null)
        {
            Debug.LogWarning("[WorldZombiePreviewManager] 世界配置为空，无法生成预览");
            return;
        }

        if (zombieCardContainer == null)
        {
            Debug.LogError("[WorldZombiePreviewManager] 僵尸卡片容器未设置");
            return;
        }

        if (zombieCardPrefab == null)
        {
            Debug.LogError("[WorldZombiePreviewManager] 僵尸卡片预制体未设置");
            return;
        }

        currentWorld = world;
        // Old cards are cleared first, so rebuilding replaces the preview instead of adding to it.
        ClearPreview();

        // 收集该世界所有可能出现的僵尸
        HashSet<ZombieSO> allPossibleZombies = CollectAllZombiesFromWorld(world);

        // 为每个僵尸创建卡片
        foreach (var zombie in allPossibleZombies)
        {
            // Card order follows the HashSet's enumeration, which has no defined order.
            if (zombie == null) continue;
            CreateZombieCard(zombie);
        }

        Debug.Log($"[WorldZombiePreviewManager] 为世界 {world.worldName} 生成了 {spawnedCards.Count} 个僵尸预览卡片");
    }

    /// <summary>
    /// 从世界配置中收集所有可能出现的僵尸
    /// </summary>
    private HashSet<ZombieSO> CollectAllZombiesFromWorld(WorldConfig world)
    {
        // The set removes duplicates. A ZombieSO used in two variants and also as an elite still
        // gets one card.
        HashSet<ZombieSO> allZombies = new HashSet<ZombieSO>();

        // 获取世界的默认位面
        WorldPlane defaultPlane = world.GetPlane();
        // Only the plane returned by GetPlane() is read; a plane with no variants gives an empty
        // preview.
        if (defaultPlane == null || defaultPlane.variants == null || defaultPlane.variants.Count == 0)
        {
            Debug.LogWarning($"[WorldZombiePreviewManager] 世界 {world.worldName} 没有配置位面");
            return allZombies;
        }

        // 遍历该位面的所有变体（不同子关卡）
        foreach (var variant in defaultPlane.variants)
        {
            // Variants without a navigation config, or whose config has no spawn config, add
            // nothing.
            if (variant?.sceneNaviConfig == null) continue;

            // 获取该子关卡的僵尸生成配置
            WorldZombieSpawnConfig spawnConfig = variant.sceneNaviConfig.GetZombieSpawnConfig();
            if (spawnConfig == null) continue;

            // 遍历所有格子配置，收集僵尸
            foreach (var gridConfig in spawnConfig.spawnConfigs)
            {
                if (gridConfig == null) continue;

                // 收集普通僵尸
                if (gridConfig.zombieSpawns != null)
                {
                    foreach (var zombieSpawn in gridConfig.zombieSpawns)
                    {
                        if (zombieSpawn?.zombieSO != null)
                        {
                            allZombies.Add(zombieSpawn.zombieSO);
                        }
                    }
                }

                // 收集精英僵尸
                if (gridConfig.eliteZombieSpawns != null)
                {
                    foreach (var eliteSpawn in gridConfig.eliteZombieSpawns)
                    {
                        if (eliteSpawn?.zombieSO != null)
                        {
                            allZombies.Add(eliteSpawn.zombieSO);
                        }
                    }
                }

                // 收集Boss僵尸
                if (gridConfig.bossZombies != null)
                {
                    foreach (var bossZombie in gridConfig.bossZombies)
                    {
                        // Boss lists hold ZombieSO references directly, while normal and elite
                        // lists wrap them in spawn entries.
                        if (bossZombie != null)
                        {
                            allZombies.Add(bossZombie);
                        }
                    }
                }
            }
        }

        return allZombies;
    }

    /// <summary>
    /// 创建僵尸卡片
    /// </summary>
    private void CreateZombieCard(ZombieSO zombie)
    {
        // Cards are parented to the container, so the container's layout places them.
        GameObject cardObj = Instantiate(zombieCardPrefab, zombieCardContainer);
        ZombieCardUI cardUI = cardObj.GetComponent<ZombieCardUI>();
        
        if (cardUI == null)
        {
            cardUI = cardObj.AddComponent<ZombieCardUI>();
        }

        cardUI.Initialize(zombie);
        spawnedCards.Add(cardUI);
    }

    /// <summary>
    /// 清空所有僵尸预览
    /// </summary>
    public void ClearPreview()
    {
        foreach (var card in spawnedCards)
        {
            if (card != null)
            {
                // Destroy takes effect at the end of the frame, while the list is emptied at once,
                // so a rebuild in the same frame does not see the old cards.
                Destroy(card.gameObject);
            }
        }
        spawnedCards.Clear();
    }

    /// <summary>
    /// 刷新当前世界的僵尸预览
    /// </summary>
    public void RefreshPreview()
    {
        // Does nothing until a world has been set by GenerateZombiePreview or OnSceneLoaded.
        if (currentWorld != null)
        {
            GenerateZombiePreview(currentWorld);
        }
    }

    void OnDestroy()
    {
        ClearPreview();
    }

    /// <summary>
    /// 场景加载完成时调用
    /// </summary>
    public void OnSceneLoaded()
    {
        // 获取当前选中的世界并自动生成预览
        currentWorld = TemporaryPlayerInfoManager.Instance.playerInfo.selectedWorld;
        // If no world is selected, currentWorld becomes null and any existing cards stay in place.
        if (currentWorld != null)
        {
            GenerateZombiePreview(currentWorld);
        }
    }

    /// <summary>
    /// 场景准备就绪时调用
    /// </summary>
    public void OnSceneReady()
    {
        // 不需要特殊处理
    }

    /// <summary>
    /// 场景即将卸载时调用
    /// </summary>
    public void OnSceneUnloading()
    {
    }

    /// <summary>
    /// 场景从暂停恢复时调用
    /// </summary>
    public void OnSceneResumed()
    {
        // 不需要特殊处理
    }

    /// <summary>
    /// 场景暂停时调用
    /// </summary>
    public void OnScenePaused()
    {
        // 不需要特殊处理
    }
}
