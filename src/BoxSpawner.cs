/*
 * Spawns falling boxes from a coroutine at random intervals while spawning is active, and destroys
 * the boxes it spawned when spawning stops. Setup supplies two references. The player transform is
 * used to aim most boxes near the player, and each box reports its hits to the equipment. Setup
 * has to be called before StartSpawning for either to take effect. Before each spawn the fall
 * speed is recomputed from the time since StartSpawning, so later boxes fall faster, up to a cap.
 */
#region

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

#endregion

/// <summary>
/// 箱子生成器
/// </summary>
public class BoxSpawner : MonoBehaviour
{
    [Header("生成设置")]
    [SerializeField] private GameObject boxPrefab;
    [SerializeField] private Transform spawnArea;
    /// <summary>
    /// Boxes start this far on the negative Z side of spawnArea, because they travel toward +Z.
    /// </summary>
    [SerializeField] private float spawnHeight = 10f; // 生成高度（Z轴）
    [SerializeField] private float spawnIntervalMin = 0.8f;
    [SerializeField] private float spawnIntervalMax = 2.5f;

    [Header("生成范围")]
    [SerializeField] private float spawnRangeX = 5f;
    [SerializeField] private float spawnRangeY = 5f;

    [Header("玩家附近生成")]
    [SerializeField, Range(0f, 1f)] private float spawnNearPlayerProbability = 0.7f; // 70%概率在玩家附近生成
    [SerializeField] private float nearPlayerRangeX = 3f; // X轴在玩家附近的范围
    [SerializeField] private float nearPlayerRangeY = 3f; // Y轴在玩家附近的范围

    [Header("箱子设置")]
    [SerializeField] private float boxFallSpeedStart = 5f;
    [SerializeField] private float boxFallSpeedMax = 15f;
    [SerializeField] private float speedIncreaseRate = 0.5f; // 每秒增加的速度
    [SerializeField] private float boxRotationSpeed = 90f;

    private Coroutine spawnCoroutine;
    private bool isSpawning;
    private Transform playerTransform;
    private DodgeBoxGameEquipment gameEquipment;
    private float currentFallSpeed;
    private float gameStartTime;
    /// <summary>
    /// Holds every box instantiated since StartSpawning, including boxes that have already
    /// destroyed themselves. Those read as null and are skipped when clearing.
    /// </summary>
    private List<GameObject> spawnedBoxes = new();

    private void Awake()
    {
        if (spawnArea == null)
        {
            // Without an assigned area, the spawner's own transform becomes the centre of the
            // random spawn rectangle.
            spawnArea = transform;
        }
    }

    /// <summary>
    /// 设置引用
    /// </summary>
    public void Setup(Transform player, DodgeBoxGameEquipment equipment)
    {
        playerTransform = player;
        gameEquipment = equipment;
    }

    /// <summary>
    /// 开始生成箱子
    /// </summary>
    public void StartSpawning()
    {
        if (isSpawning)
        {
            return;
        }

        Debug.Log("[BoxSpawner] 开始生成箱子");
        isSpawning = true;
        currentFallSpeed = boxFallSpeedStart;
        gameStartTime = Time.time;
        spawnedBoxes.Clear();

        // The first box appears immediately, because the wait comes after each spawn.
        spawnCoroutine = StartCoroutine(SpawnRoutine());
    }

    /// <summary>
    /// 停止生成箱子
    /// </summary>
    public void StopSpawning()
    {
        if (!isSpawning)
        {
            return;
        }

        Debug.Log("[BoxSpawner] 停止生成箱子");
        isSpawning = false;

        if (spawnCoroutine != null)
        {
            // Ends the routine at once rather than at the end of its current wait.
            StopCoroutine(spawnCoroutine);
            spawnCoroutine = null;
        }

        // 清理已生成的箱子
        ClearAllBoxes();
    }

    private IEnumerator SpawnRoutine()
    {
        while (isSpawning)
        {
            // 更新降落速度（随时间递增）
            UpdateFallSpeed();

            // 生成箱子
            SpawnBox();

            // 随机等待间隔
            float waitTime = Random.Range(spawnIntervalMin, spawnIntervalMax);
            yield return new WaitForSeconds(waitTime);
        }
    }

    /// <summary>
    /// 根据时间更新降落速度
    /// </summary>
    private void UpdateFallSpeed()
    {
        // Linear ramp clamped at the max. With start 5, rate 0.5 and max 15, the speed is 10 after
        // 10 seconds and stays at 15 from 20 seconds on.
        float elapsedTime = Time.time - gameStartTime;
        currentFallSpeed = Mathf.Min(
            boxFallSpeedStart + elapsedTime * speedIncreaseRate,
            boxFallSpeedMax
        );
    }

    /// <summary>
    /// 生成单个箱子
    /// </summary>
    private void SpawnBox()
    {
        if (boxPrefab == null)
        {
            Debug.LogError("[BoxSpawner] boxPrefab 未设置");
            return;
        }

        // 随机生成位置
        Vector3 spawnPos = GetRandomSpawnPosition();

        // 生成箱子（不考虑重力朝向，沿+Z方向下落）
        GameObject boxObj = Instantiate(boxPrefab, spawnPos, Random.rotation);
        // A prefab without a Box component is still tracked and cleared, but it gets no speed or
        // equipment reference.
        Box box = boxObj.GetComponent<Box>();

        if (box != null)
        {
            box.Initialize(currentFallSpeed, boxRotationSpeed, gameEquipment);
        }

        spawnedBoxes.Add(boxObj);
        Debug.Log($"[BoxSpawner] 生成箱子 at {spawnPos}, 速度: {currentFallSpeed:F2}");
    }

    /// <summary>
    /// 获取随机生成位置
    /// </summary>
    private Vector3 GetRandomSpawnPosition()
    {
        // Depth comes only from the spawn area's Z minus spawnHeight. The player's Z never affects
        // where a box starts.
        Vector3 basePos = spawnArea.position;
        basePos.z -= spawnHeight; // 在地面之上生成

        // 根据概率决定是在玩家附近还是随机位置生成
        float spawnX = 0;
        float spawnY = 0;

        if (playerTransform != null && Random.value < spawnNearPlayerProbability)
        {
            // 玩家附近生成
            Vector3 playerPos = playerTransform.position;
            // Ranges are full widths centred on the target, so a nearPlayerRangeX of 3 gives an
            // offset between -1.5 and 1.5.
            spawnX = playerPos.x + Random.Range(-nearPlayerRangeX / 2f, nearPlayerRangeX / 2f);
            spawnY = playerPos.y + Random.Range(-nearPlayerRangeY / 2f, nearPlayerRangeY / 2f);
        }
        else
        {
            // 随机位置生成
            spawnX = basePos.x + Random.Range(-spawnRangeX / 2f, spawnRangeX / 2f);
            spawnY = basePos.y + Random.Range(-spawnRangeY / 2f, spawnRangeY / 2f);
        }

        return new Vector3(spawnX, spawnY, basePos.z);
    }

    private void ClearAllBoxes()
    {
        int cleanedCount = 0;
        // Destroyed Unity objects compare equal to null, so only boxes that are still alive are
        // destroyed and counted.
        for (int i = spawnedBoxes.Count - 1; i >= 0; i--)
        {
            if (spawnedBoxes[i] != null)
            {
                Destroy(spawnedBoxes[i]);
                cleanedCount++;
            }
        }

        spawnedBoxes.Clear();
        Debug.Log($"[BoxSpawner] 清理了 {cleanedCount} 个箱子");
    }

    private void OnDrawGizmosSelected()
    {
        if (spawnArea == null)
        {
            return;
        }

        // 绘制生成范围
        Gizmos.color = Color.yellow;
        Vector3 center = spawnArea.position;
        center.z -= spawnHeight;

        Gizmos.DrawWireCube(center, new Vector3(spawnRangeX, spawnRangeY, 0.5f));

        // 绘制玩家附近生成范围
        if (playerTransform != null)
        {
            Gizmos.color = Color.green;
            Vector3 playerPos = playerTransform.position;
            // Moved to spawn depth so the player-area rectangle is drawn in the same plane as the
            // spawn rectangle.
            playerPos.z = center.z;
            Gizmos.DrawWireCube(playerPos, new Vector3(nearPlayerRangeX, nearPlayerRangeY, 0.5f));
        }
    }
}
