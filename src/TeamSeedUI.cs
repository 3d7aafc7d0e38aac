/*
 * Draws one plant seed on the team setup screen and reacts to hover and clicks. Initialize stores
 * the PlantSO and shows its card background, then UpdateSelectionState asks TeamManager whether
 * the plant is in the team to show the outline and its 1-based slot number. A click only plays
 * effects and raises OnSeedClicked; changing the team is left to the listener, and the card shows
 * the new state only after UpdateSelectionState runs again. Each kind of animation lives in its
 * own Tweener field, so a new one kills the last of its kind, and OnDestroy kills all four.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using System;

/// <summary>
/// TeamSeed UI - 处理队伍设置界面的单个植物种子的交互
/// </summary>
public class TeamSeedUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [Header("UI组件")]
    [SerializeField] private Image img_Seed; // 卡片背景（可以直接使用卡片画廊里的背景，不用额外绘制）
    [SerializeField] private Image outline; // 选中描边
    [SerializeField] private Image highlight; // 悬浮高亮
    [SerializeField] private CanvasGroup positionGroup; // 放置着右下角序号的组
    [SerializeField] private TMP_Text txt_Position; // 序号文本
    
    // 数据
    private PlantSO plantData;
    /// <summary>
    /// Set by the last UpdateSelectionState call rather than read live from TeamManager, so
    /// IsSelected can lag behind later team changes.
    /// </summary>
    private bool isSelected = false;
    
    // 动画组件缓存
    private RectTransform rectTransform;
    /// <summary>
    /// One Tweener per effect, so animations of the same kind replace each other instead of
    /// stacking.
    /// </summary>
    private Tweener highlightTweener;
    private Tweener scaleTweener;
    private Tweener positionTweener;
    private Tweener positionGroupTweener; // 专门针对右下角序号组的Tweener
    private Vector2 shakeOriginalPosition;
    
    [Header("音效设置")]
    [SerializeField] private AudioClip clickSoundClip; // 点击音效

    // 点击事件
    public event Action<TeamSeedUI> OnSeedClicked;


    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        
        // 初始化隐藏状态
        if (outline)
        {
            outline.gameObject.SetActive(false);
        }
        
        if (highlight)
        {
            highlight.gameObject.SetActive(false);
            Color c = highlight.color;
            c.a = 0f;
            highlight.color = c;
        }
        
        if (positionGroup)
        {
            positionGroup.alpha = 0f; // 默认不显示序号组
        }
    }
    
    /// <summary>
    /// Killing without completing means no OnComplete callback runs against this destroyed card.
    /// </summary>
    private void OnDestroy()
    {
        // 清理所有动画
        KillAllTweens();
    }
    
    private void KillAllTweens()
    {
        highlightTweener?.Kill();
        scaleTweener?.Kill();
        positionTweener?.Kill();
        positionGroupTweener?.Kill();
    }

    /// <summary>
    /// 初始化种子卡片数据
    /// </summary>
    public void Initialize(PlantSO plant)
    {
        // Stored before the null check, so a null plant clears earlier data and only hides the
        // image; outline and slot number keep their previous state, and later UpdateSelectionState
        // calls return early.
        plantData = plant;
        
        // 处理空数据情况
        if (plant == null)
        {
            if (img_Seed)
            {
                img_Seed.enabled = false; // 隐藏图标
            }
            return;
        }
        
        // 正常初始化
        if (img_Seed)
        {
            img_Seed.enabled = true; // 显示图标
            img_Seed.sprite = plant.cardBG;
        }
        UpdateSelectionState();
    }
    
    /// <summary>
    /// 更新选中状态
    /// </summary>
    public void UpdateSelectionState()
    {
        if (plantData == null) return;
        
        isSelected = TeamManager.Instance.IsPlantInTeam(plantData.ID);
        
        // 更新描边
        if (outline)
        {
            outline.gameObject.SetActive(isSelected);
        }
        
        // 更新右下角位置序号
        if (positionGroup && txt_Position)
        {
            if (isSelected)
            {
                // 1-based: the third id in the team list shows "3".
                int position = TeamManager.Instance.GetPlantPosition(plantData.ID);
                txt_Position.text = position.ToString();
                
                // 显示序号组
                if (!gameObject.activeInHierarchy)
                {
                    // When the card is inactive in the hierarchy, the alpha jumps straight to its
                    // final value instead of fading.
                    positionGroup.alpha = 1;
                    return;
                }
                
                // 淡入动画
                positionGroupTweener?.Kill();
                // The previous fade is killed so that a fade-in and a fade-out started close
                // together cannot run against each other.
                positionGroupTweener = positionGroup.DOFade(1f, 0.3f).SetUpdate(true);
            }
            else
            {
                // 隐藏序号组
                if (!gameObject.activeInHierarchy)
                {
                    positionGroup.alpha = 0;
                    return;
                }
                
                // 淡出动画
                positionGroupTweener?.Kill();
                positionGroupTweener = positionGroup.DOFade(0f, 0.3f).SetUpdate(true);
            }
        }
    }
    
    #region IPointerEnterHandler, IPointerExitHandler
    
    /// <summary>
    /// 鼠标进入
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (highlight)
        {
            highlightTweener?.Kill();
            highlight.gameObject.SetActive(true);
            // From(0f) restarts the fade at 0 on every entry, so it always rises to half alpha
            // over 0.2s, even if an exit fade was midway.
            highlightTweener = highlight.DOFade(0.5f, 0.2f)
                .From(0f)
                .SetUpdate(true);
        }
        
        // 放大效果
        scaleTweener?.Kill();
        scaleTweener = rectTransform.DOScale(1.05f, 0.2f).SetEase(Ease.OutBack).SetUpdate(true);
    }
    
    /// <summary>
    /// 鼠标离开
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        if (highlight)
        {
            highlightTweener?.Kill();
            // The highlight is deactivated only after it reaches 0; the null check covers the
            // image being destroyed while the fade runs.
            highlightTweener = highlight.DOFade(0f, 0.2f)
                .OnComplete(() =>
                {
                    if (highlight != null)
                        highlight.gameObject.SetActive(false);
                })
                .SetUpdate(true);
        }
        
        // 恢复大小
        scaleTweener?.Kill();
        scaleTweener = rectTransform.DOScale(1f, 0.2f).SetEase(Ease.OutBack).SetUpdate(true);
    }
    
    #endregion
    
    #region IPointerClickHandler
    
    /// <summary>
    /// 鼠标点击
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        // 点击时的高亮动画
        if (highlight)
        {
            highlightTweener?.Kill();
            // Flashes to full alpha in 0.1s, then returns to the 0.5 hover level in another 0.1s;
            // the second tween is stored in highlightTweener so a later Kill reaches it.
            highlightTweener = highlight.DOFade(1f, 0.1f)
                .OnComplete(() =>
                {
                    if (highlight != null)
                        highlightTweener = highlight.DOFade(0.5f, 0.1f).SetUpdate(true);
                })
                .SetUpdate(true);
        }
        
        // 缩放弹跳效果
        PlayClickAnimation();
        
        // 播放点击音效
        AudioManager.Instance?.PlaySoundByClip(clickSoundClip);
        
        // 触发点击事件
        OnSeedClicked?.Invoke(this);
    }
    
    /// <summary>
    /// 播放点击动画
    /// </summary>
    private void PlayClickAnimation()
    {
        scaleTweener?.Kill();
        // Shares scaleTweener with the hover scaling, so a click cuts off a running hover scale,
        // and the next enter or exit cuts off the punch.
        scaleTweener = rectTransform.DOPunchScale(Vector3.one * 0.15f, 0.3f, 5, 0.5f).SetUpdate(true);
    }
    
    /// <summary>
    /// 播放震动动画（队伍满时提示用）
    /// </summary>
    public void PlayShakeAnimation()
    {
        // The position is captured before the first of several quick shakes; the tween then returns
        // to it, which undoes the drift the shake leaves behind.
        if (positionTweener == null || !positionTweener.IsActive())
            shakeOriginalPosition = rectTransform.anchoredPosition;
        // Copied to a local so the completion callback returns to the position captured for this
        // shake.
        Vector2 originalPosition = shakeOriginalPosition;
        
        positionTweener?.Kill();
        // Lasts 0.5s with strength 10 and vibrato 20. Unlike the other tweens here it has no
        // SetUpdate(true), so it follows Time.timeScale, while the return tween after it uses
        // unscaled time.
        positionTweener = rectTransform.DOShakePosition(0.5f, 10f, 20, 90f)
            .OnComplete(() =>
            {
                if (rectTransform != null)
                    positionTweener = rectTransform.DOAnchorPos(originalPosition, 0.2f).SetEase(Ease.OutBack).SetUpdate(true);
            });
    }
    
    #endregion
    
    #region 辅助方法
    
    /// <summary>
    /// 获取植物数据
    /// </summary>
    public PlantSO GetPlantData()
    {
        return plantData;
    }
    
    /// <summary>
    /// 是否已选中
    /// </summary>
    public bool IsSelected()
    {
        return isSelected;
    }
    
    #endregion
}
