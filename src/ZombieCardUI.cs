/*
 * Drives one zombie card in the UI. Initialize fills the image and name from a ZombieSO, and the
 * pointer handlers animate a highlight overlay and the card's scale with DOTween. Hovering fades
 * the highlight in and scales the card up; leaving fades it out and scales it back; clicking
 * flashes the highlight, punches the scale, plays a sound and logs the zombie. The two tween
 * fields hold the running animation of each kind, so every handler kills the previous one first,
 * and OnDestroy kills both. All tweens use SetUpdate(true), so they run on unscaled time and still
 * play while Time.timeScale is 0.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using DG.Tweening;

/// <summary>
/// 僵尸卡片UI - 游戏内单个僵尸卡片的显示和交互
/// </summary>
public class ZombieCardUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [Header("UI组件")]
    [SerializeField] private Image img_Zombie;          // 僵尸图像
    [SerializeField] private Image highlight;           // 高亮图像
    [SerializeField] private TMP_Text txt_ZombieName;    // 僵尸名称文本

    private ZombieSO zombieData;                        // 僵尸数据
    private RectTransform rectTransform;                // RectTransform
    private Tweener highlightTweener;                   // 高亮动画补间
    private Tweener scaleTweener;                       // 缩放动画补间

    [Header("音效设置")]
    [SerializeField] private AudioClip clickSoundClip;

    private void Awake()
    {
        // Cached once because every scale tween uses it. The component must have a RectTransform.
        rectTransform = GetComponent<RectTransform>();

        // 初始化高亮状态
        if (highlight != null)
        {
            // The highlight starts hidden and fully transparent, so nothing shows until the first
            // hover.
            highlight.gameObject.SetActive(false);
            Color color = highlight.color;
            color.a = 0f;
            highlight.color = color;
        }
    }

    private void OnDestroy()
    {
        // 清理DOTween动画，避免空引用
        KillAllTweens();
    }

    /// <summary>
    /// 消除所有DOTween动画
    /// </summary>
    private void KillAllTweens()
    {
        // Killing a tween also drops its pending OnComplete callback, so a fade that was still
        // running cannot act on the card afterwards.
        highlightTweener?.Kill();
        scaleTweener?.Kill();
    }

    /// <summary>
    /// 初始化僵尸卡片
    /// </summary>
    public void Initialize(ZombieSO zombie)
    {
        zombieData = zombie;

        // A null zombie is stored as well, so GetZombieData returns null and clicks log nothing.
        // The card shows no image and empty text.
        if (zombie == null)
        {
            // 空僵尸数据
            if (img_Zombie != null)
            {
                img_Zombie.enabled = false;
            }
            if (txt_ZombieName != null)
            {
                txt_ZombieName.text = "";
            }
            return;
        }

        // 显示僵尸图像 - 优先使用卡片背景图，否则使用图标
        if (img_Zombie != null)
        {
            img_Zombie.enabled = true;
            // CardBG is used when it is set; Icon is the fallback, and Icon may itself be null.
            img_Zombie.sprite = zombie.CardBG != null ? zombie.CardBG : zombie.Icon;
        }

        // 显示僵尸名称
        if (txt_ZombieName != null)
        {
            txt_ZombieName.text = zombie.ChineseName;
        }
    }

    /// <summary>
    /// 鼠标进入 - 显示高亮
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (highlight != null)
        {
            // 停止之前的动画
            highlightTweener?.Kill();

            // 设置高亮（铺满，透明度从0到0.5）
            highlight.gameObject.SetActive(true);
            // From(0f) restarts the fade from transparent on every enter, even if a fade-out was
            // halfway through.
            highlightTweener = highlight.DOFade(0.5f, 0.2f)
                .From(0f)
                .SetUpdate(true);
        }

        // 播放放大动画
        scaleTweener?.Kill();
        scaleTweener = rectTransform.DOScale(1.05f, 0.2f)
            .SetEase(Ease.OutBack)
            .SetUpdate(true);
    }

    /// <summary>
    /// 鼠标离开 - 隐藏高亮
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        if (highlight != null)
        {
            // Killing the previous fade here, and again in OnPointerEnter, also cancels this
            // fade's deactivate callback. That is why a quick re-enter keeps the highlight active.
            highlightTweener?.Kill();

            // 关闭高亮
            highlightTweener = highlight.DOFade(0f, 0.2f)
                .OnComplete(() =>
                {
                    // The callback runs a full 0.2 seconds after exit, so it checks the image
                    // reference again before deactivating it.
                    if (highlight != null)
                    {
                        highlight.gameObject.SetActive(false);
                    }
                })
                .SetUpdate(true);
        }

        // 恢复原始大小
        scaleTweener?.Kill();
        scaleTweener = rectTransform.DOScale(1f, 0.2f)
            .SetEase(Ease.OutBack)
            .SetUpdate(true);
    }

    /// <summary>
    /// 鼠标点击
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        // 播放点击高亮动画（透明度从0.5到1，然后回到0.5）
        if (highlight != null)
        {
            // 停止之前的动画
            highlightTweener?.Kill();

            highlightTweener = highlight.DOFade(1f, 0.1f)
                .OnComplete(() =>
                {
                    // 回到0.5透明度
                    if (highlight != null)
                    {
                        // The second fade is stored back into highlightTweener, so a later Kill
                        // stops it rather than the already finished first fade.
                        highlightTweener = highlight.DOFade(0.5f, 0.1f)
                            .SetUpdate(true);
                    }
                })
                .SetUpdate(true);
        }

        // 播放点击缩放动画
        PlayClickAnimation();

        // 播放点击音效
        AudioManager.Instance?.PlaySoundByClip(clickSoundClip);

        OnZombieCardClicked();
    }

    /// <summary>
    /// 播放点击动画
    /// </summary>
    private void PlayClickAnimation()
    {
        // 停止之前的动画
        scaleTweener?.Kill();

        // 点击弹跳动画
        scaleTweener = rectTransform.DOPunchScale(
            punch: Vector3.one * 0.15f,
            duration: 0.3f,
            vibrato: 5,
            elasticity: 0.5f
        ).SetUpdate(true);
    }

    /// <summary>
    /// 处理点击事件
    /// </summary>
    private void OnZombieCardClicked()
    {
        if (zombieData != null)
        {
            // The log uses GetDisplayName, while the visible label shows ChineseName.
            Debug.Log($"[ZombieCardUI] 点击了僵尸: {zombieData.GetDisplayName()}");
        }
    }

    /// <summary>
    /// 获取当前僵尸数据
    /// </summary>
    public ZombieSO GetZombieData()
    {
        return zombieData;
    }
}
