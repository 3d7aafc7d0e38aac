/*
 * Serializable record for one spawn rule. It holds the navi types and first plane index the rule
 * applies to, the weighted normal and elite pools, the boss list, the world entity shown before
 * battle, and per-type battle settings. WorldZombieSpawnConfig picks one record per lookup and
 * copies its pools into battle waves.
 */
using System.Collections.Generic;

[System.Serializable]
public class GridTypeZombieSpawnInfo
{
    [UnityEngine.Tooltip("从第几位面开始刷新(0表示第一关)")]
    public int startFromPlaneIndex = 0;

    [UnityEngine.Tooltip("大世界实体配置(用于大世界显示)")]
    public WorldEntitySO worldEntityConfig;

    [UnityEngine.Tooltip("在哪些SceneNaviType中刷新")]
    public List<SceneNaviType> spawnInNaviTypes = new List<SceneNaviType>();

    [UnityEngine.Tooltip("刷新的僵尸列表(带权重) - 用于普通僵尸")]
    public List<ZombieSpawnWeight> zombieSpawns = new List<ZombieSpawnWeight>();

    [UnityEngine.Tooltip("刷新的精英僵尸列表(带权重)")]
    public List<ZombieSpawnWeight> eliteZombieSpawns = new List<ZombieSpawnWeight>();

    [UnityEngine.Tooltip("刷新的BOSS僵尸列表")]
    public List<ZombieSO> bossZombies = new List<ZombieSO>();

    [UnityEngine.Tooltip("大世界实体类型(只有Hostile和Friendly会在大世界显示)")]
    public WorldEntityType_G worldEntityType = WorldEntityType_G.Hostile;

    [UnityEngine.Tooltip("每个SceneNaviType对应的战斗配置")]
    public List<NaviTypeBattleConfig> naviTypeBattleConfigs = new List<NaviTypeBattleConfig>();
}
