/*
 * Pooled sprite that falls under constant gravity to a ground height, rests, fades out and returns
 * itself to its pool. Initialize must be called after taking it from the pool: OnPoolGet leaves it
 * Idle, and Update does nothing until Initialize switches it to Falling. The state then moves from
 * Falling to Resting to Fading, and ReturnToPool sets Idle again.
 */
using UnityEngine;

/// <summary>
/// 怪物受损掉落的碎片：从掉落点受重力落到地面，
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

    [Header("消失")]
    [SerializeField] private float restDuration = 1.5f;
    [SerializeField] private float fadeDuration = 0.5f;

    private string poolName;
    private DropState state = DropState.Idle;
    private float fallSpeed;
    private float groundY;
    private float stateTimer;
    private Color baseColor = Color.white;

    /// <summary>
    /// Explicit implementation, so the pool name is reachable only through the interface or through
    /// SetPoolName; both write the same field.
    /// </summary>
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
            // Alpha is forced to 1 so a renderer left faded still fades from fully opaque;
            // UpdateFading later works from this baseColor.
            baseColor.a = 1f;
            spriteRenderer.color = baseColor;
        }

        transform.position = new Vector3(position.x, position.y, transform.position.z);

        // 起点已在地面以下时直接落在起点高度
        this.groundY = Mathf.Min(groundY, position.y);
        fallSpeed = 0f;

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
        // Speed grows before the move, so with gravity 20 and 0.1 s frames the speeds are 2 then
        // 4, and the sprite drops 0.2 then 0.4.
        fallSpeed += gravity * deltaTime;

        Vector3 pos = transform.position;
        pos.y -= fallSpeed * deltaTime;

        // Snaps to groundY so a large frame step cannot carry the sprite below the ground.
        if (pos.y <= groundY)
        {
            pos.y = groundY;
            state = DropState.Resting;
            stateTimer = restDuration;
        }

        transform.position = pos;
    }

    private void UpdateFading(float deltaTime)
    {
        stateTimer += deltaTime;
        // A fade duration of zero or below finishes in one frame; with 0.5 s, being 0.25 s into
        // the fade gives t 0.5 and alpha 0.5.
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
        // Uses the name-specific return when a pool name was assigned, otherwise the overload that
        // takes only the object.
        if (!string.IsNullOrEmpty(poolName))
        {
            PoolHelper.Return(poolName, gameObject);
        }
        else
        {
            PoolHelper.Return(gameObject);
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
        // Alpha is reset on return so the pooled object does not come back transparent.
        state = DropState.Idle;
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
