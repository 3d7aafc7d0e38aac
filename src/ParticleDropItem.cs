using UnityEngine;

/// <summary>
/// 怪物受损掉落的碎片：从掉落点弹起后受重力落到地面（可小幅弹跳），
/// 停留片刻后淡出并回到对象池
/// </summary>
public class ParticleDropItem : MonoBehaviour, IPoolable, IPoolNameInitializable
{
    private enum DropState
    {
        Idle,
        Falling,
        Resting,
        Fading
    }

    [Header("组件引用")]
    [SerializeField] private SpriteRenderer spriteRenderer;

    [Header("下落")]
    [SerializeField] private float gravity = 20f;
    [Tooltip("初始水平速度范围（随机方向）")]
    [SerializeField] private Vector2 horizontalSpeedRange = new Vector2(0.5f, 2f);
    [Tooltip("初始向上速度范围")]
    [SerializeField] private Vector2 upwardSpeedRange = new Vector2(2f, 4f);
    [Tooltip("旋转速度范围（度/秒，随机方向）")]
    [SerializeField] private Vector2 spinSpeedRange = new Vector2(90f, 360f);
    [Tooltip("落地高度的随机偏移（±）")]
    [SerializeField] private float groundYJitter = 0.2f;

    [Header("弹跳")]
    [Range(0f, 1f)]
    [SerializeField] private float bounciness = 0.3f;
    [Tooltip("落地竖直速度低于此值时不再弹跳")]
    [SerializeField] private float minBounceSpeed = 1f;

    [Header("消失")]
    [SerializeField] private float restDuration = 1.5f;
    [SerializeField] private float fadeDuration = 0.5f;

    private string poolName;
    private DropState state = DropState.Idle;
    private Vector2 velocity;
    private float spinSpeed;
    private float groundY;
    private float stateTimer;
    private Color baseColor = Color.white;

    string IPoolNameInitializable.poolName { get => poolName; set => poolName = value; }

    private void Awake()
    {
        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponentInChildren<SpriteRenderer>(true);
        }
    }

    /// <summary>
    /// 初始化掉落物
    /// </summary>
    /// <param name="position">掉落起点（世界坐标）</param>
    /// <param name="groundY">落地高度（世界坐标 Y）</param>
    /// <param name="sprite">掉落物图片，为空时保留预制体图片</param>
    public void Initialize(Vector2 position, float groundY, Sprite sprite)
    {
        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponentInChildren<SpriteRenderer>(true);
        }

        if (spriteRenderer != null)
        {
            if (sprite != null)
            {
                spriteRenderer.sprite = sprite;
            }
            baseColor = spriteRenderer.color;
            baseColor.a = 1f;
            spriteRenderer.color = baseColor;
        }

        transform.position = new Vector3(position.x, position.y, transform.position.z);
        transform.rotation = Quaternion.identity;

        // 起点已在地面以下时直接落在起点高度
        this.groundY = Mathf.Min(groundY + Random.Range(-groundYJitter, groundYJitter), position.y);

        float direction = Random.value < 0.5f ? -1f : 1f;
        velocity = new Vector2(
            direction * Random.Range(horizontalSpeedRange.x, horizontalSpeedRange.y),
            Random.Range(upwardSpeedRange.x, upwardSpeedRange.y));
        spinSpeed = -direction * Random.Range(spinSpeedRange.x, spinSpeedRange.y);

        state = DropState.Falling;
        stateTimer = 0f;
    }

    private void Update()
    {
        float deltaTime = Time.deltaTime;

        switch (state)
        {
            case DropState.Falling:
                UpdateFalling(deltaTime);
                break;
            case DropState.Resting:
                stateTimer -= deltaTime;
                if (stateTimer <= 0f)
                {
                    state = DropState.Fading;
                    stateTimer = 0f;
                }
                break;
            case DropState.Fading:
                UpdateFading(deltaTime);
                break;
        }
    }

    private void UpdateFalling(float deltaTime)
    {
        velocity.y -= gravity * deltaTime;

        Vector3 pos = transform.position;
        pos.x += velocity.x * deltaTime;
        pos.y += velocity.y * deltaTime;
        transform.Rotate(0f, 0f, spinSpeed * deltaTime);

        if (pos.y <= groundY && velocity.y < 0f)
        {
            pos.y = groundY;
            float bounceSpeed = -velocity.y * bounciness;
            if (bounceSpeed >= minBounceSpeed)
            {
                velocity = new Vector2(velocity.x * 0.5f, bounceSpeed);
                spinSpeed *= 0.5f;
            }
            else
            {
                velocity = Vector2.zero;
                state = DropState.Resting;
                stateTimer = restDuration;
            }
        }

        transform.position = pos;
    }

    private void UpdateFading(float deltaTime)
    {
        stateTimer += deltaTime;
        float t = fadeDuration > 0f ? Mathf.Clamp01(stateTimer / fadeDuration) : 1f;

        if (spriteRenderer != null)
        {
            Color c = baseColor;
            c.a = 1f - t;
            spriteRenderer.color = c;
        }

        if (t >= 1f)
        {
            ReturnToPool();
        }
    }

    private void ReturnToPool()
    {
        state = DropState.Idle;

        if (!string.IsNullOrEmpty(poolName))
        {
            PoolHelper.Return(poolName, gameObject);
        }
        else
        {
            PoolHelper.Return(gameObject);
            // 不属于任何对象池时对象仍处于激活状态，直接销毁
            if (gameObject.activeSelf)
            {
                Destroy(gameObject);
            }
        }
    }

    #region IPoolable / IPoolNameInitializable

    public void SetPoolName(string targetPoolName)
    {
        poolName = targetPoolName;
    }

    public void OnPoolGet()
    {
        state = DropState.Idle;
    }

    public void OnPoolReturn()
    {
        state = DropState.Idle;
        velocity = Vector2.zero;
        if (spriteRenderer != null)
        {
            Color c = spriteRenderer.color;
            c.a = 1f;
            spriteRenderer.color = c;
        }
    }

    public void OnPoolDestroy()
    {
    }

    public bool CanReturn()
    {
        return true;
    }

    #endregion
}
