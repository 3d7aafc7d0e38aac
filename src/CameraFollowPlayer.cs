/*
 * Keeps a camera centred on a target Transform plus an offset, optionally clamping the camera
 * centre to a rectangle, and opens with a DOTween zoom. Start checks for a Camera and records its
 * original zoom. It then either runs the intro or snaps straight to the target. The
 * isIntroComplete flag gates following, so nothing moves the camera until the intro sequence's
 * completion callback sets it. After that, exactly one of LateUpdate or FixedUpdate, chosen by
 * useFixedUpdate, calls FollowTarget each tick.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// 相机跟随玩家脚本
/// 挂载在Camera组件上，使相机平滑跟随目标对象
/// </summary>
public class CameraFollowPlayer : Singleton<CameraFollowPlayer>
{
    [Header("跟随目标")]
    [SerializeField]
    public Transform target;
    [SerializeField]
    private bool useFixedUpdate = false;
    
    [Header("跟随设置")]
    [SerializeField]
    public float smoothSpeed = 5f;
    [SerializeField]
    public Vector3 offset = new Vector3(0, 0, -10);
    
    [Header("边界限制（可选）")]
    [SerializeField]
    private bool useBounds = false;
    [SerializeField]
    private float minX = -10f, maxX = 10f, minY = -10f, maxY = 10f;
    
    
    public Camera mainCamera;
    
    // 初始化动画记录
    private float originalOrthographicSize; 
    private float originalFieldOfView;
    
    // 是否播放初始动画
    [Header("初始动画")]
    [SerializeField] private bool playIntroAnimation = true;
    [SerializeField] private float introZoomScale = 1.5f; // 放大倍数 (小地图镜头拉近效果)
    [SerializeField] private float introZoomDuration = 0.8f;
    [SerializeField] private Ease introZoomEase = Ease.OutCubic;
    
    private bool isIntroComplete = false;

    private void Start()
    {
        // 获取主相机组件
        mainCamera = GetComponent<Camera>();
        
        if (mainCamera == null)
        {
            Debug.LogError("CameraFollowPlayer: 需要挂载在有Camera组件的GameObject上！");
            // Disabling the component stops both update callbacks, so a GameObject without a
            // Camera never follows anything.
            enabled = false;
            return;
        }
        
        // 没有设置目标时显示警告
        if (target == null)
        {
            Debug.LogWarning("CameraFollowPlayer: 未找到跟随目标！");
        }

        // 记录原始相机参数
        if (mainCamera.orthographic)
        {
            originalOrthographicSize = mainCamera.orthographicSize;
        }
        else
        {
            originalFieldOfView = mainCamera.fieldOfView;
        }
        
        // 播放初始动画
        if (playIntroAnimation && target != null)
        {
            PlayIntroAnimation();
        }
        else
        {
            isIntroComplete = true;
            // 即使不播放动画，也要立即移动到目标位置
            if (target != null)
            {
                Vector3 targetPosition = target.position + offset;
                // This first snap uses target plus offset without the bounds clamp, so with bounds
                // on, the first FollowTarget call Lerps the camera into the rectangle.
                transform.position = targetPosition;
            }
        }
    }
    
    /// <summary>
    /// 在所有Update之后更新相机位置
    /// </summary>
    private void LateUpdate()
    {
        // 使用普通Update时，在LateUpdate更新
        if (!useFixedUpdate && isIntroComplete)
        {
            FollowTarget();
        }
    }
    
    /// <summary>
    /// 使用物理更新频率的跟随
    /// </summary>
    private void FixedUpdate()
    {
        // 使用FixedUpdate时，在FixedUpdate更新
        if (useFixedUpdate && isIntroComplete)
        {
            FollowTarget();
        }
    }
    
    /// <summary>
    /// 跟随目标的核心逻辑
    /// </summary>
    private void FollowTarget()
    {
        // Without a target the camera simply stays put. Otherwise the goal is target plus offset,
        // clamped when useBounds is set, and Vector3.Lerp moves by a fraction of smoothSpeed times
        // Time.deltaTime. With smoothSpeed 5 and a 0.02 s step, each tick covers 10% of the
        // remaining gap, and a product of 1 or more snaps straight to the goal. Z is then set to
        // the goal's Z, so depth never lags.
        if (target == null) return;
        
        // 计算目标位置
        Vector3 targetPosition = target.position + offset;
        
        // 应用边界限制
        if (useBounds)
        {
            targetPosition.x = Mathf.Clamp(targetPosition.x, minX, maxX);
            targetPosition.y = Mathf.Clamp(targetPosition.y, minY, maxY);
        }
        
        // 平滑插值到目标位置
        Vector3 smoothedPosition = Vector3.Lerp(
            transform.position, 
            targetPosition, 
            smoothSpeed * Time.deltaTime
        );
        
        // 保持Z轴不变（2D游戏中通常需要保持深度）
        smoothedPosition.z = targetPosition.z;
        
        // 更新相机位置
        transform.position = smoothedPosition;
    }
    
    /// <summary>
    /// 播放初始镜头效果 (类似GTA的小地图开局)
    /// 先在高处/拉远镜头，然后拉近到玩家
    /// </summary>
    private void PlayIntroAnimation()
    {
        // Clearing the flag halts following for the whole tween, so the camera holds the snapped
        // position while only the zoom animates.
        isIntroComplete = false;
        
        // 1. 瞬间设置到玩家位置
        Vector3 targetPosition = target.position + offset;
        transform.position = targetPosition;
        
        // 2. 设置相机初始缩放 (放大视野)
        Sequence sequence = DOTween.Sequence().SetUpdate(true);
        
        // Only orthographic cameras get a zoom tween. The size starts at the original divided by
        // introZoomScale, e.g. 5 / 1.5 ≈ 3.33, a closer view, and eases back to 5 over
        // introZoomDuration. SetUpdate(true) runs the sequence on unscaled time, so it plays even
        // when Time.timeScale is 0.
        if (mainCamera.orthographic)
        {
            // 初始设置为大视野
            mainCamera.orthographicSize = originalOrthographicSize / introZoomScale;
            
            sequence.Append(
                DOTween.To(
                    () => mainCamera.orthographicSize,
                    x => mainCamera.orthographicSize = x,
                    originalOrthographicSize,
                    introZoomDuration
                ).SetEase(introZoomEase)
            ).SetUpdate(true);
        }
        
        // 3. 动画完成后开始跟随
        sequence.OnComplete(() => {
            isIntroComplete = true;
        });
    }
    
    /// <summary>
    /// 设置新的跟随目标
    /// </summary>
    /// <param name="newTarget">新的目标Transform</param>
    public void SetTarget(Transform newTarget)
    {
        target = newTarget;
    }
    
    /// <summary>
    /// 设置相机偏移
    /// </summary>
    /// <param name="newOffset">新的偏移量</param>
    public void SetOffset(Vector3 newOffset)
    {
        offset = newOffset;
    }
    
    /// <summary>
    /// 设置跟随平滑度
    /// </summary>
    /// <param name="speed">平滑速度值</param>
    public void SetSmoothSpeed(float speed)
    {
        smoothSpeed = speed;
    }
    
    /// <summary>
    /// 立即将相机位置设置到目标位置（无平滑过渡）
    /// 用于跳转或重置场景
    /// </summary>
    public void SnapToTarget()
    {
        // Computes the same clamped goal as FollowTarget, so the next follow tick has no gap to
        // close. Without a target it does nothing.
        if (target != null)
        {
            Vector3 snapPosition = target.position + offset;
            
            // 应用边界限制
            if (useBounds)
            {
                snapPosition.x = Mathf.Clamp(snapPosition.x, minX, maxX);
                snapPosition.y = Mathf.Clamp(snapPosition.y, minY, maxY);
            }
            
            transform.position = snapPosition;
        }
    }
    
    /// <summary>
    /// 重新播放初始动画
    /// </summary>
    public void ReplayIntroAnimation()
    {
        if (target != null)
        {
            PlayIntroAnimation();
        }
    }
    
    /// <summary>
    /// 在编辑器中绘制边界
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (useBounds)
        {
            // 绘制边界矩形
            Gizmos.color = Color.yellow;
            // The box is centred between the limits at the camera's depth, e.g. -10 to 10 on both
            // axes gives a 20 by 20 square around the origin.
            Vector3 center = new Vector3(
                (minX + maxX) / 2, 
                (minY + maxY) / 2, 
                transform.position.z
            );
            Vector3 size = new Vector3(
                maxX - minX, 
                maxY - minY, 
                0.1f
            );
            Gizmos.DrawWireCube(center, size);
        }
    }
}
