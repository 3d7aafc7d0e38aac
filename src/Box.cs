/*
 * Moves a spawned box at a constant speed along +Z and removes it on its first collision with the
 * player or with the ground layer. Initialize must run first; until then FixedUpdate and
 * collisions do nothing. A player hit is passed to the game equipment, which decides whether a
 * life is lost.
 */
#region

using UnityEngine;

#endregion

/// <summary>
/// 单个箱子
/// </summary>
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(Collider))]
public class Box : MonoBehaviour
{
    [Header("运动参数")]
    [SerializeField] private float fallSpeed = 5f;
    [SerializeField] private float rotationSpeed = 90f;

    private Rigidbody rb;
    private bool isInitialized;
    /// <summary>
    /// Set on the first player hit, so later contacts reported before the deferred Destroy takes
    /// effect cannot report the hit a second time.
    /// </summary>
    private bool hasHitPlayer;
    private DodgeBoxGameEquipment gameEquipment;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        hasHitPlayer = false;
    }

    /// <summary>
    /// 初始化箱子
    /// </summary>
    public void Initialize(float speed, float rotSpeed, DodgeBoxGameEquipment equipment)
    {
        fallSpeed = speed;
        rotationSpeed = rotSpeed;
        gameEquipment = equipment;
        isInitialized = true;

        // 设置初始速度和旋转（沿+Z方向下落）
        if (rb != null)
        {
            rb.velocity = Vector3.forward * fallSpeed;
            // insideUnitSphere gives a random axis with a length of up to 1, so a rotSpeed of 90
            // gives at most 90 * 0.01745 ≈ 1.57 rad/s.
            rb.angularVelocity = Random.insideUnitSphere * rotationSpeed * Mathf.Deg2Rad;
        }

        Debug.Log($"[Box] 初始化 - 速度: {fallSpeed}, 旋转速度: {rotationSpeed}");
    }

    /// <summary>
    /// Resets the Z speed on every physics step so collisions cannot change how fast the box falls,
    /// while X and Y keep whatever the physics engine produced.
    /// </summary>
    private void FixedUpdate()
    {
        if (!isInitialized || rb == null)
        {
            return;
        }

        // 保持恒定下落速度（沿+Z方向，暂时忽略重力影响）
        rb.velocity = Vector3.forward * fallSpeed + rb.velocity.y * Vector3.up + rb.velocity.x * Vector3.right;
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (!isInitialized)
        {
            return;
        }

        // 检查是否碰撞到玩家
        if (!hasHitPlayer && collision.gameObject.CompareTag("Player"))
        {
            OnHitPlayer();
        }
        // 检查是否碰撞到地面/平台
        else if (collision.gameObject.layer == LayerMask.NameToLayer("Ground"))
        {
            OnHitGround();
        }
    }

    private void OnHitPlayer()
    {
        hasHitPlayer = true;
        Debug.Log("[Box] 击中玩家");

        // 通知游戏设备扣血
        if (gameEquipment != null && gameEquipment.IsGameRunning())
        {
            gameEquipment.OnPlayerHit();
        }

        // 销毁箱子
        DestroySelf();
    }

    private void OnHitGround()
    {
        Debug.Log("[Box] 击中地面/平台");
        DestroySelf();
    }

    private void DestroySelf()
    {
        if (gameObject != null)
        {
            Destroy(gameObject);
        }
    }

    private void OnDrawGizmos()
    {
        // 绘制碰撞体范围
        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(transform.position, transform.localScale);
    }
}
