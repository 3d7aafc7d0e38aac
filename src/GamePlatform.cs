/*
 * Watches the player each frame while a game is running and treats moving too far along +Z from
 * the platform as a fall. A fall reports a hit and returns the player to the spawn point. Nothing
 * happens until Setup provides the game and player references.
 */
#region

using UnityEngine;

#endregion

/// <summary>
/// 游戏平台管理
/// 检测玩家是否掉下平台
/// </summary>
public class GamePlatform : MonoBehaviour
{
    [Header("掉落检测")]
    [SerializeField] private float fallThreshold = 5f; // 掉落阈值（相对平台的Z轴偏移）

    private DodgeBoxGameEquipment gameEquipment;
    private Transform playerTransform;
    private Vector3 playerSpawnPosition;

    /// <summary>
    /// 设置平台
    /// </summary>
    public void Setup(DodgeBoxGameEquipment equipment, Transform player, Vector3 spawnPos)
    {
        gameEquipment = equipment;
        playerTransform = player;
        playerSpawnPosition = spawnPos;
    }

    private void Update()
    {
        CheckPlayerFall();
    }

    private void CheckPlayerFall()
    {
        if (playerTransform == null || gameEquipment == null)
        {
            return;
        }

        if (!gameEquipment.IsGameRunning())
        {
            return;
        }

        // 检查玩家是否掉下平台（Z轴坐标超过阈值）
        if (playerTransform.position.z > transform.position.z + fallThreshold)
        {
            // Larger Z is the falling direction here. With the platform at z = 0 and a threshold
            // of 5, a player at z = 5.1 counts as fallen.
            OnPlayerFall();
        }
    }

    private void OnPlayerFall()
    {
        if (gameEquipment != null && gameEquipment.IsGameRunning())
        {
            Debug.Log("[GamePlatform] 玩家掉落平台");

            // 通知游戏设备玩家被击中
            gameEquipment.OnPlayerHit();

            // 将玩家传送回生成点
            if (playerTransform != null)
            {
                // The reset happens even when OnPlayerHit ignored the hit during its cooldown, so
                // every fall is undone.
                playerTransform.position = playerSpawnPosition;
                Debug.Log($"[GamePlatform] 玩家已重置到初始位置: {playerSpawnPosition}");
            }
        }
    }

    private void OnDrawGizmosSelected()
    {
        // 绘制掉落检测平面
        Gizmos.color = Color.cyan;
        Vector3 fallLine = transform.position;
        fallLine.z += fallThreshold;
        Gizmos.DrawWireCube(fallLine, new Vector3(10f, 10f, 0.1f));
    }
}
