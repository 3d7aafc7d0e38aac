/*
 * Shows one event's name and icon on a card and can pulse both with a short scale animation. Init
 * stores the EventSO, writes its name and wraps its icon texture in a new Sprite. Each new Sprite
 * is owned by this component until the next Init or OnDestroy releases it. PlayRevealEffect only
 * tweens the two child transforms, which OnDestroy stops.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;


/// <summary>
/// 卡面视图（Card View）
/// 职责：接收一个 EventSO，然后将其名称与图标显示出来
/// 
/// 【核心流程】
/// 1. Init(EventSO) - 接收数据并显示
/// 2. PlayRevealEffect() - 播放图标与标题的亮起效果
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class EventCardUI : MonoBehaviour
{
    // ============================
    // 1. 静态展示区引用
    // ============================
    [Header("UI 引用")]
    [SerializeField] private Image eventIcon;
    [SerializeField] private TMP_Text eventNameText;

    // ============================
    // 2. 内部状态
    // ============================
    private EventSO currentEventSO;
    private CanvasGroup canvasGroup;

    // 程序化创建的 Sprite，需在销毁时释放以避免内存泄漏
    private Sprite createdIconSprite;

    private void Awake()
    {
        canvasGroup = GetComponent<CanvasGroup>();
    }

    // ============================
    // 3. 初始化入口
    // ============================
    public void Init(EventSO eventSO)
    {
        // Stored before the null check, so Init(null) clears the reference but leaves the previous
        // name and icon on screen.
        currentEventSO = eventSO;

        if (eventSO == null)
        {
            return;
        }

        // 静态展示
        if (eventNameText != null)
        {
            eventNameText.text = eventSO.eventName;
        }

        // If the new EventSO has no icon, the old sprite stays shown and is not released.
        if (eventIcon != null && eventSO.eventIcon != null)
        {
            // 安全释放旧 Sprite，避免多次 Init 调用导致内存泄漏
            if (createdIconSprite != null)
            {
                Object.Destroy(createdIconSprite);
                createdIconSprite = null;
            }

            // 由 Texture2D 创建 Sprite
            Texture2D tex = eventSO.eventIcon;
            // Uses the whole texture with a centered pivot; a 256x128 texture gives Rect(0, 0,
            // 256, 128).
            createdIconSprite = Sprite.Create(tex,
                new Rect(0, 0, tex.width, tex.height),
                Vector2.one * 0.5f);
            eventIcon.sprite = createdIconSprite;
        }
    }

    // ============================
    // 4. 播放图标亮起效果（纯表现）
    // ============================
    public void PlayRevealEffect()
    {
        // 明亮展示 - 图标缩放脉冲
        if (eventIcon != null)
        {
            // Yoyo with 2 loops grows to 1.1 over 0.2s and returns, about 0.4s in all;
            // SetUpdate(true) keeps it running when Time.timeScale is 0.
            eventIcon.transform.DOScale(1.1f, 0.2f)
                .SetLoops(2, LoopType.Yoyo)
                .SetEase(Ease.OutQuad)
                .SetUpdate(true);
        }

        // 标题微弱脉冲
        if (eventNameText != null)
        {
            // Same yoyo pattern with the default ease: 1.05 over 0.3s and back, about 0.6s.
            eventNameText.transform.DOScale(1.05f, 0.3f)
                .SetLoops(2, LoopType.Yoyo)
                .SetUpdate(true);
        }
    }

    // ============================
    // 5. 内存清理（关键！）
    // ============================
    private void OnDestroy()
    {
        // 杀掉本对象上的所有 DOTween 动画
        transform.DOKill(false);

        // 杀掉图标动画
        if (eventIcon != null)
        {
            // The root DOKill does not reach these child transforms, so each one is killed on its
            // own.
            eventIcon.transform.DOKill(false);
        }

        // 杀掉文本动画
        if (eventNameText != null)
        {
            eventNameText.transform.DOKill(false);
        }

        // 释放程序化创建的 Sprite
        if (createdIconSprite != null)
        {
            // Only the Sprite wrapper is destroyed; the texture still belongs to the EventSO.
            Object.Destroy(createdIconSprite);
            createdIconSprite = null;
        }
    }
}
