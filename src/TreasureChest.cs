/*
 * Drives one chest's look and its open-then-vanish life cycle. Awake gives the body its own copy
 * of its material with the dissolve amount at 0, sets shadow and glow alpha, and syncs
 * interactability. While enabled, the chest listens to a global interaction event and opens only
 * when its own InteractionPoint fires and it is openable, unopened and not dissolving. Opening
 * runs the callback, dissolves body, shadow and glow together, then destroys the GameObject;
 * OnDestroy releases the tween and the material copy.
 */
using UnityEngine;
using DG.Tweening;

/// <summary>
/// 可交互的宝箱组件
/// </summary>
[RequireComponent(typeof(InteractionPoint))]
public class TreasureChest : MonoBehaviour
{
    [Header("引用组件")]
    [SerializeField] private InteractionPoint interactionPoint;
    [SerializeField] private SpriteRenderer bodyRenderer;
    [SerializeField] private SpriteRenderer lightRenderer;
    [SerializeField] private SpriteRenderer shadowRenderer;
    
    [Header("宝箱信息")]
    [SerializeField] private TreasureChestData chestData;
    [SerializeField] private bool isOpenable = true;
    [Header("Shadow")]
    [Range(0, 255)]
    [SerializeField] private int shadowAlpha = 159;
    
    // Shader属性ID
    private static readonly int DissolveAmountID = Shader.PropertyToID("_DissolveAmount");
    private static readonly int EdgeColorID = Shader.PropertyToID("_EdgeColor");
    
    /// <summary>
    /// Per-instance copy assigned to the body renderer, so dissolving this chest leaves other users
    /// of the shared material untouched.
    /// </summary>
    private Material dissolveMaterial;
    private System.Action onOpenCallback;
    private bool isOpened = false;
    /// <summary>
    /// True from the start of the dissolve until destruction; it blocks reopening and keeps the
    /// glow from being switched back on.
    /// </summary>
    private bool isDissolving = false;
    private Tween dissolveTween;
    
    public TreasureChestData ChestData => chestData;
    public bool IsOpenable => isOpenable;
    public bool IsOpened => isOpened;
    
    private void Awake()
    {
        // 获取InteractionPoint组件
        if (interactionPoint == null)
        {
            interactionPoint = GetComponent<InteractionPoint>();
        }
        
        // 初始化主体材质
        InitializeDissolveMaterial();
        
        // 初始化交互状态
        UpdateInteractableState();
    }
    
    private void OnEnable()
    {
        // 注册交互事件
        if (interactionPoint != null)
        {
            // The event is global, so every enabled chest receives every interaction and
            // OnInteractionTriggered filters by point; OnDisable removes the handler.
            InteractionEventHandler.InteractionTriggeredEvent += OnInteractionTriggered;
        }
    }
    
    private void OnDisable()
    {
        // 取消交互事件
        InteractionEventHandler.InteractionTriggeredEvent -= OnInteractionTriggered;
    }
    
    /// <summary>
    /// 初始化Shader材质
    /// </summary>
    private void InitializeDissolveMaterial()
    {
        // 主体使用Dissolve材质
        if (bodyRenderer != null)
        {
            dissolveMaterial = new Material(bodyRenderer.sharedMaterial);
            if (chestData != null)
            {
                dissolveMaterial.SetColor(EdgeColorID, chestData.DissolveEdgeColor);
            }
            dissolveMaterial.SetFloat(DissolveAmountID, 0f);
            bodyRenderer.material = dissolveMaterial;
        }
        
        // 阴影与光效不使用Dissolve材质，仅做alpha管理

        if (shadowRenderer != null)
        {
            var c = shadowRenderer.color;
            c.a = Mathf.Clamp01(shadowAlpha / 255f);
            shadowRenderer.color = c;
        }

        if (lightRenderer != null)
        {
            var c = lightRenderer.color;
            c.a = 1f;
            lightRenderer.color = c;
        }
    }
    
    /// <summary>
    /// 设置宝箱数据
    /// </summary>
    public void SetChestData(TreasureChestData data)
    {
        chestData = data;
        
        // 更新描边颜色
        if (dissolveMaterial != null && chestData != null)
        {
            dissolveMaterial.SetColor(EdgeColorID, chestData.DissolveEdgeColor);
        }
    }
    
    /// <summary>
    /// 设置可开启状态
    /// </summary>
    public void SetOpenable(bool openable)
    {
        isOpenable = openable;
        
        // 如果变为不可开启，隐藏亮光
        if (!isOpenable && lightRenderer != null)
        {
            lightRenderer.enabled = false;
        }
        
        UpdateInteractableState();
    }
    
    /// <summary>
    /// 设置打开回调
    /// </summary>
    public void SetOpenCallback(System.Action callback)
    {
        onOpenCallback = callback;
    }

    /// <summary>
    /// 设置阴影透明度 (0-255)
    /// </summary>
    public void SetShadowAlpha(int alpha)
    {
        shadowAlpha = Mathf.Clamp(alpha, 0, 255);
        if (shadowRenderer != null)
        {
            var c = shadowRenderer.color;
            c.a = Mathf.Clamp01(shadowAlpha / 255f);
            shadowRenderer.color = c;
        }
    }
    
    /// <summary>
    /// 更新交互状态
    /// </summary>
    private void UpdateInteractableState()
    {
        if (interactionPoint != null)
        {
            // Interaction is allowed only while openable and unopened. The glow is shown only when
            // also not dissolving, and hidden when not openable. For an opened but openable chest
            // neither branch runs, which leaves the glow to its fade tween.
            interactionPoint.SetCanInteract(isOpenable && !isOpened);
        }
        
        // 控制亮光显示
        if (lightRenderer != null)
        {
            if (isOpenable && !isOpened && !isDissolving)
            {
                lightRenderer.enabled = true;
            }
            else if (!isOpenable)
            {
                lightRenderer.enabled = false;
            }
        }
    }
    
    /// <summary>
    /// 交互事件触发处理
    /// </summary>
    private void OnInteractionTriggered(InteractionPoint point)
    {
        // 检查是否是当前宝箱触发的交互
        if (point == interactionPoint && isOpenable && !isOpened && !isDissolving)
        {
            OpenChest();
        }
    }
    
    /// <summary>
    /// 打开宝箱
    /// </summary>
    public void OpenChest()
    {
        // Opening is one-shot: isOpened is set before the callback, so a repeated or re-entrant
        // call returns here. This public method does not check isOpenable; only the interaction
        // handler does.
        if (isOpened || isDissolving) return;
        
        isOpened = true;
        
        // 触发回调
        onOpenCallback?.Invoke();
        
        // 开始溶解动画
        DissolveAndDestroy();
        
        // 更新交互状态
        UpdateInteractableState();
    }
    
    
    /// <summary>
    /// 溶解动画并销毁
    /// </summary>
    private void DissolveAndDestroy()
    {
        isDissolving = true;
        
        // Duration comes from the data asset, or 1.5 seconds without one.
        float duration = chestData != null ? chestData.DissolveDuration : 1.5f;
        
        // 杀死之前的动画
        dissolveTween?.Kill();
        
        // 主体溶解动画
        Tween bodyTween = null;
        if (dissolveMaterial != null)
        {
            bodyTween = dissolveMaterial.DOFloat(1f, DissolveAmountID, duration);
        }
        
        // 影子淡出动画
        Tween shadowTween = null;
        if (shadowRenderer != null)
        {
            shadowTween = shadowRenderer.DOFade(0f, duration);
        }
        
        // 光效淡出动画
        Tween lightTween = null;
        if (lightRenderer != null)
        {
            lightTween = lightRenderer.DOFade(0f, duration).OnComplete(() => {
                if (lightRenderer != null)
                {
                    lightRenderer.enabled = false;
                }
            });
        }
        
        // 如果没有任何渲染器，直接销毁
        if (bodyTween == null && shadowTween == null && lightTween == null)
        {
            // With no renderer to animate, the chest is destroyed at once.
            Destroy(gameObject);
            return;
        }
        
        // 创建溶解序列
        Sequence dissolveSequence = DOTween.Sequence();
        
        if (bodyTween != null)
        {
            // Join starts every tween at time zero, so body, shadow and glow finish together. The
            // InOutQuad ease is set on the whole sequence, and destruction follows its completion.
            dissolveSequence.Join(bodyTween);
        }
        if (shadowTween != null)
        {
            dissolveSequence.Join(shadowTween);
        }
        if (lightTween != null)
        {
            dissolveSequence.Join(lightTween);
        }
        
        dissolveSequence.SetEase(Ease.InOutQuad)
            .OnComplete(() => {
                Destroy(gameObject);
            });
        
        dissolveTween = dissolveSequence;
    }
    
    /// <summary>
    /// Killing the tween keeps its callbacks from running after destruction. The material made with
    /// new Material in Awake is destroyed here because it is not freed with the GameObject.
    /// </summary>
    private void OnDestroy()
    {
        // 清理Tween
        dissolveTween?.Kill();
        
        // 清理材质
        if (dissolveMaterial != null)
        {
            Destroy(dissolveMaterial);
        }
    }
}
