/*
 * Demo that spawns one Curio, one Blessing and one CosmicFragment chest at startup, each at its
 * spawn point when assigned. Each chest gets a callback that logs its opening, and the
 * CosmicFragment chest is unlocked two seconds after it spawns.
 */
using UnityEngine;

/// <summary>
/// 宝箱系统使用示例
/// </summary>
public class TreasureChestUsageExample : MonoBehaviour
{
    [SerializeField] private Transform spawnPoint1;
    [SerializeField] private Transform spawnPoint2;
    [SerializeField] private Transform spawnPoint3;
    
    private void Start()
    {
        // 示例：在场景中生成不同类型的宝箱
        SpawnExampleChests();
    }
    
    /// <summary>
    /// 生成示例宝箱
    /// </summary>
    private void SpawnExampleChests()
    {
        // 生成奇物宝箱
        if (spawnPoint1 != null)
        {
            TreasureChestManager.Instance.SpawnChestByType(
                TreasureChestType.Curio, 
                spawnPoint1.position,
                OnCurioChestOpened
            );
        }
        
        // 生成祝福宝箱
        if (spawnPoint2 != null)
        {
            TreasureChestManager.Instance.SpawnChestByType(
                TreasureChestType.Blessing, 
                spawnPoint2.position,
                OnBlessingChestOpened
            );
        }
        
        // 生成宇宙碎片宝箱
        if (spawnPoint3 != null)
        {
            var chest = TreasureChestManager.Instance.SpawnChestByType(
                TreasureChestType.CosmicFragment, 
                spawnPoint3.position,
                OnCosmicFragmentChestOpened
            );
            
            if (chest != null)
            {
                // 2秒后解锁
                Invoke(nameof(UnlockChest), 2f);
            }
        }
    }
    
    /// <summary>
    /// 奇物宝箱打开回调
    /// </summary>
    private void OnCurioChestOpened()
    {
        Debug.Log("奇物宝箱被打开!");
    }
    
    /// <summary>
    /// 祝福宝箱打开回调
    /// </summary>
    private void OnBlessingChestOpened()
    {
        Debug.Log("祝福宝箱被打开!");
    }
    
    /// <summary>
    /// 宇宙碎片宝箱打开回调
    /// </summary>
    private void OnCosmicFragmentChestOpened()
    {
        Debug.Log("宇宙碎片宝箱被打开!");
    }
    
    /// <summary>
    /// 解锁宇宙碎片宝箱
    /// </summary>
    private void UnlockChest()
    {
        // 查找宇宙碎片宝箱并解锁
        var cosmicChests = TreasureChestManager.Instance.GetActiveChestsByType(TreasureChestType.CosmicFragment);
        // Targets the first tracked CosmicFragment chest, which need not be the one spawned above.
        // If that chest was already opened, it is no longer tracked and nothing is unlocked.
        // SetOpenable(true) re-enables interaction and the glow.
        if (cosmicChests.Count > 0 && cosmicChests[0] != null)
        {
            cosmicChests[0].SetOpenable(true);
            Debug.Log("宇宙碎片宝箱已解锁!");
        }
    }
}
