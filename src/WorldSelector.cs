/*
 * Lays out one button per world config on an ellipse, with the selected world at the bottom, and
 * lets the player turn the ring with the next and previous buttons or by index. Start loads and
 * sorts the configs, then builds the buttons and per-instance copies of the two materials, and
 * every later "_Color" and "_EffectTime" tween drives those copies. A move updates
 * currentSelectedIndex and targetWorldConfig, raises the select event, and tweens position, scale,
 * alpha, tint and background while isAnimating blocks further moves. When the scene reports ready,
 * an optional timed intro hides everything, plays it back in, and then snaps every element to its
 * resting state.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Implements the scene lifecycle callbacks, but only OnSceneReady and OnSceneUnloading contain
/// code.
/// </summary>
public class WorldSelector : MonoBehaviour,ISceneLifecycle
{
    /// <summary>
    /// Instantiated once per world under worldGroup. Each copy is expected to carry a WorldButton,
    /// and a CanvasGroup if its alpha is to change.
    /// </summary>
    public GameObject worldButtonPrefab;
    /// <summary>
    /// Parent of the world buttons. Ellipse positions are anchored positions inside it, and
    /// UpdateDisplayOrder reorders its children by sibling index.
    /// </summary>
    public RectTransform worldGroup;
    public Image BGImage;
    /// <summary>
    /// Overlay whose material colour carries both the world tint and the intro's colour burst.
    /// </summary>
    public Image fullScreenEffectImg;
    public Button nextworldButton;
    public Button previousworldButton;
    public Button confirmButton;
    [SerializeField]
    [Header("启动动画元素")]
    private TMP_Text startupTitleText;
    /// <summary>
    /// If left empty in the inspector, LoadWorldConfigs fills it from Resources. Either way it is
    /// sorted by unlockLevel, so a button's index matches its config's index here.
    /// </summary>
    [SerializeField] private List<WorldConfig> worldConfigs;
    public float radiusX = 400f;     // 水平轴半径（横向）
    public float radiusY = 200f;     // 垂直轴半径（纵向）
    /// <summary>
    /// Also sets the timing of the tint and ripple effect in StartWorldTransitionEffect.
    /// </summary>
    public float moveDuration = 1f;  // 移动动画时间
    /// <summary>
    /// Starting scale of the background in the intro, tweened back to 1 by
    /// CreateBackgroundShakeEffect.
    /// </summary>
    public float bgMaxScale = 1.35f;

    /// <summary>
    /// Same order and count as worldConfigs, so worldButtons[i] shows worldConfigs[i].
    /// </summary>
    private List<GameObject> worldButtons = new List<GameObject>();
    /// <summary>
    /// Per-instance material copies made in InitializeWorldSelector and destroyed in OnDestroy.
    /// </summary>
    private Material BGImageMaterial;
    private Material fullScreenEffectMaterial;
    private Color effectColor;
    private Color originalEffectColor;
    /// <summary>
    /// Cached worldConfigs.Count, used as the modulus in every wrap-around index calculation.
    /// </summary>
    private int worldCount;

    /// <summary>
    /// Index of the world placed at the bottom of the ellipse, which is relative index 0 in the
    /// layout maths.
    /// </summary>
    private int currentSelectedIndex;
    /// <summary>
    /// True from the start of MoveToWorld until every button's move tween completes. While it is
    /// set, further moves are ignored and the confirm button stays disabled.
    /// </summary>
    private bool isAnimating;
    /// <summary>
    /// Config used by the select event, the transition effect and the intro's final tint.
    /// LoadWorldConfigs and MoveToWorld keep it in step with currentSelectedIndex.
    /// </summary>
    private WorldConfig targetWorldConfig;

    /// <summary>
    /// Configs must be loaded first, because InitializeWorldSelector reads worldCount and builds
    /// one button per loaded config.
    /// </summary>
    void Start()
    {
        LoadWorldConfigs();
        
        InitializeWorldSelector();
    }

    #region ISceneLifecycle实现
    /// <summary>
    /// Required by the lifecycle interface; nothing runs here.
    /// </summary>
    public void OnSceneLoaded()
    {
        // WorldSelector的预加载逻辑，目前保持为空
    }
    
    /// <summary>
    /// The intro animates the buttons and material copies made by InitializeWorldSelector. If none
    /// exist yet, its loops have nothing to act on.
    /// </summary>
    public void OnSceneReady()
    {
        // 场景完全加载后播放启动动画
        PlayStartupAnimation();
    }
    
    public void OnSceneUnloading()
    {
        // 清理DOTween动画
        DOTween.Kill(this);
    }

    /// <summary>
    /// 播放主菜单启动动画
    /// </summary>
    private void PlayStartupAnimation()
    {
        // When this player setting is off, the intro is skipped and the buttons keep the layout
        // InitializeWorldSelector already gave them.
        if (!SaveSystem.Instance.playerSettings.showWorldSelectMenuStartEffect) return;

        // 初始化动画状态
        SetInitialAnimationState();

        // 主动画序列 - 使用SetUpdate确保在暂停时也能执行
        var mainSequence = DOTween.Sequence().SetUpdate(true);
        
        // 第一阶段：全屏色彩爆发效果（在背景图片缩放之前）
        mainSequence.Append(CreateFullScreenColorBurst());
        
        // 第二阶段：背景图片进入（与色彩爆发重叠）
        mainSequence.Insert(0.8f, CreateBackgroundShakeEffect());
        
        // 第三阶段：标题动画
        if (startupTitleText != null)
        {
            // The title stage starts at 1 s and lasts about 2.3 s, so it overlaps both the end of
            // the burst and the start of the buttons' stage.
            mainSequence.Insert(1f, CreateAdvancedTextEffect());
        }
        
        // 第四阶段：世界按钮手风琴依次飞出动画
        mainSequence.InsertCallback(2f, () =>
        {
            // The chain explosion builds its own per-button sequences, so it is started from a
            // callback instead of being nested. Those sequences then run independently of
            // mainSequence.
            AnimateWorldButtonsChainExplosion();
        });
        
        // 第五阶段：控制按钮从两侧飞入
        mainSequence.Insert(3f, AnimateControlButtonsPulse());
        
        // 第六阶段：最终颜色过渡到实际配置颜色
        mainSequence.Insert(4f, CreateFinalColorTransition());
        
        // 最终状态确保
        mainSequence.InsertCallback(5f, () =>
        {
            // At 5 s every element is set straight to its resting values. This corrects whatever
            // the overlapping tweens left behind, such as shake rotation, punch scale or offsets.
            FinalizeAnimationState();
        });
        
        // Resulting timeline in seconds: colour burst 0 to 1.2, background from 0.8, title from 1,
        // buttons at 2, controls from 3, final tint 4 to 5, finalize at 5. SetUpdate(true) runs
        // all of this on unscaled time, so a zero timeScale does not stall it.
        mainSequence.Play();
    }
    
    /// <summary>
    /// 设置动画的初始状态
    /// </summary>
    private void SetInitialAnimationState()
    {
        // 隐藏所有世界按钮内文本
        foreach (var button in worldButtons)
        {
            // Texts are hidden here and restored only in FinalizeAnimationState, so they stay
            // hidden for the whole fly-in.
            WorldButton wb = button.GetComponent<WorldButton>();
            if (wb != null)
            {
                wb.HideTexts();
            }
        }
        // 隐藏所有世界按钮
        foreach (var button in worldButtons)
        {
            // Each button is deactivated, scaled to zero and faded out.
            // AnimateWorldButtonsChainExplosion reactivates each one and animates it from this
            // state.
            button.SetActive(false);
            RectTransform rectTransform = button.GetComponent<RectTransform>();
            rectTransform.localScale = Vector3.zero;
            
            CanvasGroup canvasGroup = button.GetComponent<CanvasGroup>();
            if (canvasGroup != null)
            {
                canvasGroup.alpha = 0f;
            }
        }
        
        // 隐藏控制按钮
        if (nextworldButton != null)
        {
            nextworldButton.transform.localScale = Vector3.zero;
            // The controls are made non-clickable so the player cannot change worlds mid-intro.
            // The fly-in callbacks and FinalizeAnimationState enable them again.
            nextworldButton.interactable = false;
        }
        
        if (previousworldButton != null)
        {
            previousworldButton.transform.localScale = Vector3.zero;
            previousworldButton.interactable = false;
        }
        
        if (confirmButton != null)
        {
            confirmButton.transform.localScale = Vector3.zero;
            confirmButton.interactable = false;
        }
        
        // 标题初始状态
        if (startupTitleText != null)
        {
            // The title starts invisible, at zero scale and unrotated, which is the state the pop,
            // spin and fade in CreateAdvancedTextEffect expand from.
            startupTitleText.alpha = 0f;
            startupTitleText.transform.localScale = Vector3.zero;
            startupTitleText.transform.rotation = Quaternion.identity;
        }
        
        // 背景图片初始状态 - 巨大但完整的图片
        if (BGImage != null)
        {
            // The background starts enlarged (1.35 by default) and shrinks back to 1 in the
            // background stage.
            BGImage.transform.localScale = new Vector3(bgMaxScale, bgMaxScale, 1f);
        }
            
        // 全屏效果初始状态
        if (fullScreenEffectMaterial != null)
        {
            // The overlay starts opaque white, and the first burst step tweens from this value.
            fullScreenEffectMaterial.SetColor("_Color", Color.white);
        }
    }
    
    /// <summary>
    /// 创建全屏色彩爆发效果
    /// </summary>
    private Sequence CreateFullScreenColorBurst()
    {
        // Four tweens play back to back on the overlay colour, 0.1 + 0.3 + 0.5 + 0.3 = 1.2 s,
        // ending fully transparent. Each getter reads the material at tween start, so each step
        // begins where the previous one ended.
        var sequence = DOTween.Sequence().SetUpdate(true);
        
        if (fullScreenEffectImg != null && fullScreenEffectMaterial != null)
        {
            // 第一阶段：白色闪烁
            sequence.Append(DOTween.To(
                () => fullScreenEffectMaterial.GetColor("_Color"),
                color => fullScreenEffectMaterial.SetColor("_Color", color),
                new Color(1f, 1f, 1f, 0.95f),
                0.1f
            ).SetEase(Ease.Flash).SetUpdate(true));
            
            // 第二阶段：金色光芒
            sequence.Append(DOTween.To(
                () => fullScreenEffectMaterial.GetColor("_Color"),
                color => fullScreenEffectMaterial.SetColor("_Color", color),
                new Color(1f, 0.84f, 0.3f, 0.7f),
                0.3f
            ).SetEase(Ease.OutQuad).SetUpdate(true));
            // 第三阶段：与背景图片动画合并
            sequence.Append(DOTween.To(
                () => fullScreenEffectMaterial.GetColor("_Color"),
                color => fullScreenEffectMaterial.SetColor("_Color", color),
                new Color(0.6f, 0.3f, 1f, 0.4f),
                0.5f
            ).SetEase(Ease.InOutSine).SetUpdate(true));

            // 第四阶段：渐隐
            sequence.Append(DOTween.To(
                () => fullScreenEffectMaterial.GetColor("_Color"),
                color => fullScreenEffectMaterial.SetColor("_Color", color),
                new Color(1f, 1f, 1f, 0f),
                0.3f
            ).SetEase(Ease.OutQuad).SetUpdate(true));
        }
        
        // If the overlay image or its material is missing, the empty sequence adds no duration to
        // the main timeline.
        return sequence;
    }
    
    /// <summary>
    /// 创建背景图片震荡效果 - 从巨大缩放开始的弹跳动画
    /// </summary>
    private Sequence CreateBackgroundShakeEffect()
    {
        // All tweens here are joined, so they start together when the main sequence reaches 0.8 s.
        var sequence = DOTween.Sequence().SetUpdate(true);
        
        if (BGImage != null)
        {
            // 缩放动画，不低于原始大小
            var backgroundScaleTween = BGImage.transform.DOScale(Vector3.one, 0.8f)
                .SetEase(Ease.OutBack)
                .OnUpdate(() => {
                    // 强制保证不会缩小到1以下
                    Vector3 currentScale = BGImage.transform.localScale;
                    // OutBack overshoots its end value, so going from 1.35 toward 1 the scale
                    // would dip below 1. This clamp holds it at 1, so the image is never shown
                    // smaller than normal size.
                    if (currentScale.x < 1f)
                    {
                        BGImage.transform.localScale = new Vector3(1f, 1f, currentScale.z);
                    }
                });
            // Joining onto an empty sequence places the tween at time 0, like Append.
            sequence.Join(backgroundScaleTween);
            
            // 缩放弹跳
            sequence.Join(BGImage.transform.DOPunchScale(Vector3.one * 0.06f, 0.5f, 8, 0.5f)).SetUpdate(true);
            
            // 纯位置抖动效果 - 只在X,Y轴抖动，不影响Z轴
            sequence.Join(BGImage.transform.DOShakePosition(0.6f, new Vector3(10f, 10f, 0f), 20, 90f).SetUpdate(true));
            
            // 微妙的旋转抖动
            sequence.Join(BGImage.transform.DOShakeRotation(0.5f, new Vector3(0f, 0f, 3f), 15, 90f).SetUpdate(true));
        }
        
        // 背景图片材质效果与缩放同步
        if (BGImageMaterial != null)
        {
            // Starts 0.2 s into this sequence and raises "_EffectTime" to 1 over 0.8 s. It snaps
            // back to 0 on completion, leaving the shader effect off after the background stage.
            sequence.Insert(0.2f, DOTween.To(
                () => BGImageMaterial.GetFloat("_EffectTime"),
                x => BGImageMaterial.SetFloat("_EffectTime", x),
                1f,
                0.8f
            ).SetEase(Ease.OutCirc).OnComplete(() => {
                BGImageMaterial.SetFloat("_EffectTime", 0f);
            }).SetUpdate(true));
        }
        
        return sequence;
    }
    
    /// <summary>
    /// 创建粒子环形效果
    /// </summary>
    private void CreateParticleRingEffect()
    {
        // Spawns 24 temporary images under worldGroup's parent and sends each outward to a point
        // on a ring of radius about 300. Each image destroys itself when its sequence completes.
        int particleCount = 24;
        float ringRadius = 300f;
        
        // 创建粒子对象
        for (int i = 0; i < particleCount; i++)
        {
            GameObject particle = new GameObject($"Particle_{i}", typeof(RectTransform), typeof(Image));
            particle.transform.SetParent(worldGroup.parent, false);
            
            RectTransform ptRect = particle.GetComponent<RectTransform>();
            Image ptImage = particle.GetComponent<Image>();
            
            // 设置粒子随机大小
            ptRect.sizeDelta = new Vector2(Random.Range(15f, 30f), Random.Range(15f, 30f));
            
            // 设置粒子随机颜色
            ptImage.color = new Color(
                Random.Range(0.5f, 1f),
                Random.Range(0.3f, 1f),
                Random.Range(0.7f, 1f),
                0f
            );
            
            // 设置初始位置（中心且有随机偏移）
            float angle = (360f / particleCount) * i + Random.Range(-15f, 15f);
            // For i = 6 the base angle is 360 / 24 * 6 = 90°, plus up to ±15° of jitter, and the
            // distance is 300 ± 50. The target therefore lies about 250 to 350 units above centre.
            float distance = ringRadius + Random.Range(-50f, 50f);
            
            float targetX = Mathf.Cos(angle * Mathf.Deg2Rad) * distance;
            float targetY = Mathf.Sin(angle * Mathf.Deg2Rad) * distance;
            
            // 初始位置更靠近中心
            ptRect.anchoredPosition = new Vector2(targetX * 0.3f, targetY * 0.3f);
            // Each particle starts at 30% of its target offset and at zero scale, so it grows in
            // while travelling the remaining 70%.
            ptRect.localScale = Vector3.zero;
            
            // 创建粒子动画
            float delay = i * 0.03f;
            float duration = Random.Range(1.2f, 1.8f);
            
            var particleSequence = DOTween.Sequence().SetUpdate(true);
            // Each particle is delayed by 0.03 s per index, which sweeps the start around the
            // ring. The last of the 24 waits 0.69 s.
            particleSequence.Append(ptRect.DOScale(1f, 0.3f).SetEase(Ease.OutBack).SetDelay(delay));
            particleSequence.Join(ptImage.DOFade(1f, 0.2f).SetDelay(delay));
            particleSequence.Join(ptRect.DOAnchorPos(new Vector2(targetX, targetY), duration).SetEase(Ease.OutQuad).SetDelay(delay));
            particleSequence.Join(ptRect.DORotate(new Vector3(0f, 0f, Random.Range(-360f, 360f)), duration, RotateMode.FastBeyond360).SetEase(Ease.Linear).SetDelay(delay));
            // The fade-out is appended, so it starts only after the longest joined tween ends,
            // which is the move and spin lasting 1.2 to 1.8 s.
            particleSequence.Append(ptImage.DOFade(0f, 0.4f).SetEase(Ease.InQuad));
            particleSequence.OnComplete(() => {
                // Unity's null check also covers an image destroyed earlier, for example with its
                // parent.
                if (particle != null) Destroy(particle);
            });
            
            particleSequence.Play();
        }
    }
    
    /// <summary>
    /// 创建高级文字效果
    /// </summary>
    private Sequence CreateAdvancedTextEffect()
    {
        // Only called when startupTitleText is set. Stages: 0.5 s pop, spin and fade-in, 4 × 0.15
        // s yellow flash, 0.3 s settle to scale 1, then 6 × 0.15 s colour steps, about 2.3 s in
        // all.
        var sequence = DOTween.Sequence().SetUpdate(true);
        
        // 缩放弹跳
        sequence.Append(startupTitleText.transform.DOScale(1.2f, 0.5f).From(0.2f, true, false)
            .SetEase(Ease.OutElastic));
        
        // 逐渐显示并旋转
        sequence.Join(startupTitleText.transform.DORotate(new Vector3(0f, 0f, 720f), 0.5f, RotateMode.FastBeyond360)
            .From(new Vector3(0f, 0f, 0f), true, false).SetEase(Ease.OutCubic));
        
        // The alpha tween is joined and lasts 0.4 s, so the title is fully opaque before the 0.5 s
        // pop ends.
        sequence.Join(DOTween.To(
            () => startupTitleText.alpha,
            x => startupTitleText.alpha = x,
            1f,
            0.4f
        ).SetEase(Ease.OutQuad).SetUpdate(true));
        
        // 添加颜色闪光
        sequence.Append(startupTitleText.DOColor(new Color(1f, 1f, 0.5f), 0.15f).SetLoops(4, LoopType.Yoyo).SetUpdate(true));
        
        // 恢复正常大小
        sequence.Append(startupTitleText.transform.DOScale(1f, 0.3f).SetEase(Ease.OutBack).SetUpdate(true));
        
        // 添加彩色过渡效果
        Color[] bounceColors = new Color[] {
            new Color(1f, 0.3f, 0.3f),    // 红
            new Color(1f, 0.7f, 0.3f),    // 橙
            new Color(1f, 1f, 0.3f),      // 黄
            new Color(0.3f, 1f, 0.3f),      // 绿
            new Color(0.3f, 0.7f, 1f),      // 蓝
            Color.white                      // 白，颜色过度到标题颜色
        };

        // The colour steps end on white, the same colour FinalizeAnimationState sets, so the snap
        // at 5 s causes no visible jump.
        foreach (Color bounceColor in bounceColors)
        {
            sequence.Append(startupTitleText.DOColor(bounceColor, 0.15f));
        }
        
        return sequence;
    }
    
    /// <summary>
    /// 播放世界按钮连锁爆炸动画
    /// </summary>
    private void AnimateWorldButtonsChainExplosion()
    {
        // 按照距离当前选中世界的距离排序（由近到远）
        List<int> animationOrder = new List<int>();
        // Starts with every button index and is then reordered so that the animation delay grows
        // with distance from the selected world.
        for (int i = 0; i < worldButtons.Count; i++)
        {
            animationOrder.Add(i);
        }
        
        // 按照播放顺序先当前世界 左右世界 逐步向两侧 交替依次
        animationOrder.Sort((a, b) => 
        {
            // This is circular distance. With 5 worlds and index 0 selected, index 4 gets min(4,
            // 1) = 1, the same as index 1, so neighbours on both sides come next. List.Sort is
            // unstable, so the order within a tie is not fixed.
            int distA = Mathf.Min(Mathf.Abs(a - currentSelectedIndex), worldCount - Mathf.Abs(a - currentSelectedIndex));
            int distB = Mathf.Min(Mathf.Abs(b - currentSelectedIndex), worldCount - Mathf.Abs(b - currentSelectedIndex));
            return distA.CompareTo(distB);
        });
        
        // 依次播放按钮动画
        for (int j = 0; j < animationOrder.Count; j++)
        {
            int index = animationOrder[j];
            GameObject button = worldButtons[index];
            
            // 激活按钮对象
            button.SetActive(true);
            
            RectTransform rectTransform = button.GetComponent<RectTransform>();
            CanvasGroup canvasGroup = button.GetComponent<CanvasGroup>();
            
            // 计算相对于当前选中世界的位置
            int relativeIndex = (index - currentSelectedIndex + worldCount) % worldCount;
            // Relative index 0 gives angle 0, which is (0, -radiusY), the bottom of the ellipse.
            // With 5 worlds and the default radii, relative 1 sits at 72°: x = sin72 × 400 ≈ 380
            // and y = -cos72 × 200 ≈ -62.
            float angle = (360f / worldCount) * relativeIndex;
            float targetX = Mathf.Sin(angle * Mathf.Deg2Rad) * radiusX;
            float targetY = -Mathf.Cos(angle * Mathf.Deg2Rad) * radiusY;
            Vector2 targetPosition = new Vector2(targetX, targetY);
            
            // 计算最终缩放和透明度
            float distanceFromCenter = (float)Mathf.Min(relativeIndex,
                worldCount - relativeIndex) / Mathf.Max(1, worldCount / 2);
            // Circular distance is divided by half the count using integer division. With 5
            // worlds, relative 1 gives 1/2 = 0.5, so alpha 0.65 and scale 0.9. Relative 2 gives
            // 2/2 = 1, so alpha 0.3 and scale 0.8. Mathf.Max keeps the divisor at least 1 when
            // there is a single world.
            float targetAlpha = Mathf.Lerp(1f, 0.3f, distanceFromCenter);
            float targetScale = Mathf.Lerp(1f, 0.8f, distanceFromCenter);
            
            // 设置初始状态（全部重叠在中心）
            rectTransform.anchoredPosition = Vector2.zero;
            // Every button starts stacked at the centre with zero scale, so the burst appears to
            // come from one point.
            rectTransform.localScale = Vector3.zero;
            
            if (canvasGroup != null)
            {
                canvasGroup.alpha = 0f;
            }
            
            // 按播放顺序依次延迟
            float delay = j * 0.06f;
            
            // 创建动画序列
            var buttonSequence = DOTween.Sequence().SetUpdate(true);
            
            // 添加随机爆炸效果
            Vector2 explosionDirection = targetPosition.normalized;
            // The overshoot point lies along the direction of the final position, 150 to 250 units
            // from the centre. For the selected world that direction is straight down, since its
            // target is (0, -radiusY).
            float explosionDistance = Random.Range(150f, 250f);
            Vector2 explosionTarget = explosionDirection * explosionDistance;
            
            // 第一阶段：爆炸展开
            buttonSequence.Append(rectTransform.DOAnchorPos(explosionTarget, 0.3f)
                .SetEase(Ease.OutCubic).SetDelay(delay));
                
            // In the first phase the button grows to 1.3 times its final scale and spins to a
            // random angle over 0.3 s.
            buttonSequence.Join(rectTransform.DOScale(targetScale * 1.3f, 0.3f)
                .SetEase(Ease.OutCubic).SetDelay(delay));
                
            buttonSequence.Join(rectTransform.DORotate(
                new Vector3(0f, 0f, Random.Range(-180f, 180f)), 0.3f, RotateMode.FastBeyond360)
                .SetEase(Ease.OutCubic).SetDelay(delay));
                
            if (canvasGroup != null)
            {
                // The fade-in is joined and lasts 0.2 s, so the button is opaque before the 0.3 s
                // burst ends.
                buttonSequence.Join(canvasGroup.DOFade(1f, 0.2f).SetDelay(delay));
            }
            
            // 第二阶段：回归原位
            buttonSequence.Append(rectTransform.DOAnchorPos(targetPosition, 0.5f)
                .SetEase(Ease.OutBack));
                
            // The second phase is appended. It moves the button to its true ellipse position and
            // scale while the rotation unwinds to zero, then a 0.3 s punch runs while alpha drops
            // to the distance-based value.
            buttonSequence.Join(rectTransform.DOScale(targetScale, 0.5f)
                .SetEase(Ease.OutBack));
                
            buttonSequence.Join(rectTransform.DORotate(Vector3.zero, 0.4f)
                .SetEase(Ease.OutBack));
                
            // 添加弹跳效果
            buttonSequence.Append(rectTransform.DOPunchScale(Vector3.one * 0.15f, 0.3f, 8, 0.5f));
            
            if (canvasGroup != null)
            {
                buttonSequence.Join(
                    canvasGroup.DOFade(targetAlpha, 0.2f));
            }
            
            buttonSequence.Play();
        }
        
        // 在所有按钮动画播放一段时间后更新显示顺序
        DOVirtual.DelayedCall(2.5f, () =>
        {
            // Display order is recomputed 2.5 s after the chain starts. By then, each of the first
            // 24 buttons (delays up to 1.38 s) has finished its 1.1 s sequence.
            UpdateDisplayOrder();
        }).SetUpdate(true);
    }
    
    /// <summary>
    /// 创建控制按钮反弹动画
    /// </summary>
    private Sequence AnimateControlButtonsPulse()
    {
        // Each control button is moved off its resting spot at once and flies back in. Next comes
        // from the right, previous from the left 0.15 s later, and confirm from below at 0.4 s.
        var sequence = DOTween.Sequence().SetUpdate(true);
        
        // 底栏控制按钮——炸裂出现
        // 下一个世界按钮从右侧飞入
        if (nextworldButton != null)
        {
            // The current local position is taken as the resting spot, then the button is pushed
            // 300 units right at once. SetInitialAnimationState already scaled it to zero, so the
            // jump is not visible.
            Vector3 targetPosition = nextworldButton.transform.localPosition;
            // 将按钮移到屏幕右侧外面
            nextworldButton.transform.localPosition = targetPosition + new Vector3(300f, 0f, 0f);
            
            // 飞入动画
            sequence.Append(nextworldButton.transform.DOLocalMove(targetPosition, 0.6f)
                .SetEase(Ease.OutBack));
                
            // 同时进行缩放动画
            sequence.Join(nextworldButton.transform.DOScale(1f, 0.6f)
                .SetEase(Ease.OutElastic));
                
            // 添加炫酷旋转效果
            sequence.Join(nextworldButton.transform.DORotate(new Vector3(0f, 0f, 360f), 0.5f, RotateMode.FastBeyond360)
                .SetEase(Ease.OutQuad));
                
            // 结束时弹跳效果
            sequence.Append(nextworldButton.transform.DOPunchScale(Vector3.one * 0.25f, 0.4f, 10, 0.5f));
            
            // 设置可交互状态
            sequence.OnComplete(() => 
            {
                // OnComplete belongs to the whole sequence, so Next becomes clickable only at its
                // end. That is 1.45 s in when all three buttons exist, after the confirm callback.
                nextworldButton.interactable = true;
                nextworldButton.transform.rotation = Quaternion.identity;
            });
        }
        
        // 上一个世界按钮从左侧飞入
        if (previousworldButton != null)
        {
            // This mirrors the next button on the left side, with every tween offset by 0.15 s.
            Vector3 targetPosition = previousworldButton.transform.localPosition;
            // 将按钮移到屏幕左侧外面
            previousworldButton.transform.localPosition = targetPosition + new Vector3(-300f, 0f, 0f);
            
            // 飞入动画，比右侧稍慢一点，产生流畅的视觉效果
            sequence.Insert(0.15f, previousworldButton.transform.DOLocalMove(targetPosition, 0.6f)
                .SetEase(Ease.OutBack));
                
            // 同时进行缩放动画
            sequence.Insert(0.15f, previousworldButton.transform.DOScale(1f, 0.6f)
                .SetEase(Ease.OutElastic));
                
            // 添加炫酷旋转效果
            sequence.Insert(0.15f, previousworldButton.transform.DORotate(new Vector3(0f, 0f, -360f), 0.5f, RotateMode.FastBeyond360)
                .SetEase(Ease.OutQuad));
                
            // 结束时弹跳效果
            sequence.Insert(0.75f, previousworldButton.transform.DOPunchScale(Vector3.one * 0.25f, 0.4f, 10, 0.5f));
            
            // 设置可交互状态
            DOVirtual.DelayedCall(1.2f, () => 
            {
                previousworldButton.interactable = true;
                previousworldButton.transform.rotation = Quaternion.identity;
            }).SetUpdate(true);
        }
        
        // 确认按钮从下方弹出
        if (confirmButton != null)
        {
            Vector3 targetPosition = confirmButton.transform.localPosition;
            // 将按钮移到下方
            confirmButton.transform.localPosition = targetPosition + new Vector3(0f, -220f, 0f);
            // Confirm starts moving 0.4 s in. Its punch at 1.0 s follows the 0.6 s rise, and the
            // callback at 1.45 s lands just after the 0.4 s punch ends.
            float confirmDelay = 0.4f;
            
            // 弹出动画
            sequence.Insert(confirmDelay, confirmButton.transform.DOLocalMove(targetPosition, 0.6f)
                .SetEase(Ease.OutBack));
                
            // 同时进行缩放动画
            sequence.Insert(confirmDelay, confirmButton.transform.DOScale(1f, 0.6f)
                .SetEase(Ease.OutElastic));
                
            // 添加炫酷旋转效果
            sequence.Insert(confirmDelay, confirmButton.transform.DORotate(new Vector3(0f, 0f, 360f), 0.5f, RotateMode.FastBeyond360)
                .SetEase(Ease.OutQuad));
                
            // 结束时弹跳效果
            sequence.Insert(confirmDelay + 0.6f, confirmButton.transform.DOPunchScale(Vector3.one * 0.22f, 0.4f, 10, 0.5f));
            
            // 设置可交互状态
            sequence.InsertCallback(confirmDelay + 1.05f, () => 
            {
                // Unlike the arrow buttons, confirm is enabled only if the selected world is
                // unlocked.
                confirmButton.interactable = IsCurrentWorldUnlocked();
                confirmButton.transform.rotation = Quaternion.identity;
            });
        }
        
        return sequence;
    }
    
    /// <summary>
    /// 创建最终颜色过渡
    /// </summary>
    private Sequence CreateFinalColorTransition()
    {
        // Tweens the overlay over 1 s from the burst's transparent white to the selected world's
        // colour, the same tint SetInitialWorldEffect and moves apply.
        var sequence = DOTween.Sequence().SetUpdate(true);
        
        if (targetWorldConfig != null && fullScreenEffectMaterial != null)
        {
            // 从当前颜色平滑过渡到目标世界配置的颜色
            sequence.Append(DOTween.To(
                () => fullScreenEffectMaterial.GetColor("_Color"),
                color => fullScreenEffectMaterial.SetColor("_Color", color),
                targetWorldConfig.worldColor,
                1f
            ).SetEase(Ease.InOutCubic));
        }
        
        return sequence;
    }
    
    /// <summary>
    /// 确保启动动画完成后的最终状态
    /// </summary>
    private void FinalizeAnimationState()
    {
        // Sets every element straight to the values the tweens aim for, so the final state does
        // not depend on each tween having run to completion.
        Debug.Log("=== 启动动画完成，开始最终状态校正 ===");
        
        // 首先恢复世界按钮到正常状态
        for (int i = 0; i < worldButtons.Count; i++)
        {
            GameObject button = worldButtons[i];
            RectTransform rectTransform = button.GetComponent<RectTransform>();
            CanvasGroup canvasGroup = button.GetComponent<CanvasGroup>();
            
            // 恢复文字显示
            WorldButton wb = button.GetComponent<WorldButton>();
            if (wb != null)
            {
                wb.ShowTexts();
            }
            // 计算相对于当前选中世界的位置
            int relativeIndex = (i - currentSelectedIndex + worldCount) % worldCount;
            float angle = (360f / worldCount) * relativeIndex;
            // Uses the same ellipse and distance formulas as UpdateButtonPositions, so these
            // values match the non-animated layout.
            float targetX = Mathf.Sin(angle * Mathf.Deg2Rad) * radiusX;
            float targetY = -Mathf.Cos(angle * Mathf.Deg2Rad) * radiusY;
            
            // 计算最终缩放和透明度
            float distanceFromCenter = (float)Mathf.Min(relativeIndex,
                worldCount - relativeIndex) / Mathf.Max(1, worldCount / 2);
            float targetAlpha = Mathf.Lerp(1f, 0.3f, distanceFromCenter);
            float targetScale = Mathf.Lerp(1f, 0.8f, distanceFromCenter);
            
            // 重置位置
            rectTransform.anchoredPosition = new Vector2(targetX, targetY);
            rectTransform.localScale = new Vector3(targetScale, targetScale, targetScale);
            // Sets world rotation to identity, clearing the random spin left by the first burst
            // phase.
            rectTransform.rotation = Quaternion.identity;
            
            // 重置透明度
            if (canvasGroup != null)
            {
                canvasGroup.alpha = targetAlpha;
            }
            
            // 确保按钮可见
            button.SetActive(true);
        }
        
        // 重置背景图片状态 - 完全归位防止任何旋转残留
        if (BGImage != null)
        {
            // Scale, rotation and local position are all reset, clearing any residue from the
            // punch, shake and rotation tweens.
            BGImage.transform.localScale = Vector3.one;
            BGImage.transform.rotation = Quaternion.identity;
            // 确保背景图片位置也归零
            BGImage.transform.localPosition = Vector3.zero;
        }
        
        // 重置标题状态
        if (startupTitleText != null)
        {
            startupTitleText.transform.localScale = Vector3.one;
            startupTitleText.transform.rotation = Quaternion.identity;
            startupTitleText.alpha = 1f;
            startupTitleText.color = Color.white;
        }
        
        // 重置控制按钮
        if (nextworldButton != null)
        {
            nextworldButton.transform.localScale = Vector3.one;
            nextworldButton.transform.rotation = Quaternion.identity;
            // Both arrow buttons are made clickable, whatever state the fly-in callbacks left them
            // in.
            nextworldButton.interactable = true;
        }
        
        if (previousworldButton != null)
        {
            previousworldButton.transform.localScale = Vector3.one;
            previousworldButton.transform.rotation = Quaternion.identity;
            previousworldButton.interactable = true;
        }
        
        if (confirmButton != null)
        {
            confirmButton.transform.localScale = Vector3.one;
            confirmButton.transform.rotation = Quaternion.identity;
            if (confirmButton != null)
            {
                confirmButton.transform.localScale = Vector3.one;
                confirmButton.transform.rotation = Quaternion.identity;
                confirmButton.interactable = IsCurrentWorldUnlocked();
            }
        }
        
        // Buttons were just repositioned, so the hierarchy order is refreshed to match their new y
        // values.
        UpdateDisplayOrder();
    }
    #endregion

    void LoadWorldConfigs()
    {
        // 如果没有指定配置文件，则加载所有WorldConfig
        if (worldConfigs == null || worldConfigs.Count == 0)
        {
            worldConfigs = new List<WorldConfig>();

            // 从Resources文件夹加载所有WorldConfig资源
            WorldConfig[] loadedConfigs = Resources.LoadAll<WorldConfig>("Data_SO/World");
            // Loads every WorldConfig asset under this Resources path. A list assigned in the
            // inspector or through SetWorldConfigs skips this step.
            worldConfigs.AddRange(loadedConfigs);
        }
        // 按解锁等级排序
        worldConfigs.Sort((a, b) => a.unlockLevel.CompareTo(b.unlockLevel));

        // Sorting applies to both sources, so index 0 holds a world with the lowest unlockLevel,
        // which is the default selection.
        worldCount = worldConfigs.Count;
        if (worldCount == 0)
        {
            Debug.LogError("未找到任何WorldConfig配置文件");
            // With no configs, targetWorldConfig is left as it was and no event is raised.
            // InitializeWorldSelector then stops at its own check.
            return;
        }

        // 初始化目标世界配置
        targetWorldConfig = worldConfigs[0];

        // Raises the select event for the first config. currentSelectedIndex is not changed here;
        // it is 0 at startup and is reset to 0 before a refresh.
        ConfirmCurrentSlectedWorld();
    }

    void InitializeWorldSelector()
    {
        if (worldCount <= 0)
        {
            Debug.LogError("世界数量为0");
            return;
        }

        // 动态创建材质实例 - 确保不影响其他地方的材质
        BGImageMaterial = new Material(BGImage.material);
        // Copies are made so that tweening "_Color" and "_EffectTime" changes only these two
        // images, not the shared material assets. BGImage and fullScreenEffectImg are used without
        // null checks, so they must be assigned.
        fullScreenEffectMaterial = new Material(fullScreenEffectImg.material);
        
        // 应用新创建的材质实例
        BGImage.material = BGImageMaterial;
        fullScreenEffectImg.material = fullScreenEffectMaterial;

        // 获取材质实例
        effectColor = fullScreenEffectMaterial.GetColor("_Color");
        originalEffectColor = effectColor;

        // 创建世界按钮
        for (int i = 0; i < worldCount; i++)
        {
            // Button i is named after its index and given config i, so worldButtons, worldConfigs
            // and the button names share one index.
            GameObject button = Instantiate(worldButtonPrefab, worldGroup);
            button.gameObject.name = i.ToString();
            WorldButton wb = button.GetComponent<WorldButton>();
            if (wb != null)
            {
                // The button gets a reference back to this selector before it is initialized with
                // its config and index.
                wb.RegisterWorldSelector(this);
                wb.InitializeWorldButton(worldConfigs[i], i);
            }
            else
            {
                Debug.LogError("缺少WorldButton");
            }

            // The button is added even when WorldButton is missing, which keeps indices aligned
            // with worldConfigs.
            worldButtons.Add(button);
        }

        // Places the buttons for the current selection with no animation, then applies that
        // world's background and tint.
        UpdateButtonPositions();
        SetInitialWorldEffect();

        // 添加按钮事件监听
        if (nextworldButton != null)
        {
            nextworldButton.onClick.AddListener(OnNextworldButtonClicked);
        }

        if (previousworldButton != null)
        {
            previousworldButton.onClick.AddListener(OnPreviousworldButtonClicked);
        }

        // Confirm starts enabled only if the selected world is unlocked.
        UpdateConfirmButtonInteractable();
    }

    public WorldConfig GetWorldConfig(int index)
    {
        // Returns null for any index outside the list instead of throwing. Callers such as
        // IsCurrentWorldUnlocked treat null as no selection.
        if (index >= 0 && index < worldConfigs.Count)
        {
            return worldConfigs[index];
        }
        return null;
    }

    // 获取当前选中的世界配置
    public WorldConfig GetCurrentSelectedWorld()
    {
        return GetWorldConfig(currentSelectedIndex);
    }

    // 获取当前选中的世界索引
    public int GetCurrentSelectedIndex()
    {
        return currentSelectedIndex;
    }

    /// <summary>
    /// Sets the layout with no animation. AnimateToNewPositions computes the same targets but
    /// tweens to them.
    /// </summary>
    void UpdateButtonPositions()
    {
        for (int i = 0; i < worldButtons.Count; i++)
        {
            // 计算相对于当前选中世界的位置
            int relativeIndex = (i - currentSelectedIndex + worldCount) % worldCount;
            float angle = (360f / worldCount) * relativeIndex;

            // 计算按钮在椭圆上的位置
            float x = Mathf.Sin(angle * Mathf.Deg2Rad) * radiusX;
            float y = -Mathf.Cos(angle * Mathf.Deg2Rad) * radiusY;

            RectTransform rt = worldButtons[i].GetComponent<RectTransform>();
            rt.anchoredPosition = new Vector2(x, y);

            // 设置按钮的缩放和透明度
            SetButtonAppearance(worldButtons[i], relativeIndex);
        }

        // Positions have just changed, so the drawing order is recomputed from the new y values.
        UpdateDisplayOrder();
    }

    // 按钮点击事件处理
    void OnNextworldButtonClicked()
    {
        MoveToNextWorld();
    }

    void OnPreviousworldButtonClicked()
    {
        MoveToPreviousWorld();
    }

    // 移动到下一个世界
    public void MoveToNextWorld()
    {
        if (isAnimating) return;

        // With 5 worlds, Next from index 4 wraps to 0, and Previous from 0 gives (0 - 1 + 5) % 5 =
        // 4.
        int nextIndex = (currentSelectedIndex + 1) % worldCount;
        MoveToWorld(nextIndex);
    }

    // 移动到上一个世界
    public void MoveToPreviousWorld()
    {
        if (isAnimating) return;

        int prevIndex = (currentSelectedIndex - 1 + worldCount) % worldCount;
        MoveToWorld(prevIndex);
    }

    // 移动到指定世界
    public void MoveToWorld(int targetIndex)
    {
        // Ignored while a move is running, for an index outside the list, or for the world already
        // selected.
        if (isAnimating) return;
        if (targetIndex < 0 || targetIndex >= worldCount) return;
        if (targetIndex == currentSelectedIndex) return; // 如果是当前世界，不做任何操作

        // Set before any work, so clicks that arrive during the move are ignored. It is cleared
        // only when the last move tween in AnimateToNewPositions completes.
        isAnimating = true;

        // 按钮进入CD状态
        if (nextworldButton != null) nextworldButton.interactable = false;
        if (previousworldButton != null) previousworldButton.interactable = false;
        if (confirmButton != null) confirmButton.interactable = false;

        // 更新当前选中世界
        currentSelectedIndex = targetIndex;
        // The index was validated above, so this lookup returns a config.
        targetWorldConfig = GetWorldConfig(targetIndex);
        ConfirmCurrentSlectedWorld();
        AudioManager.Instance.PlaySound("切球");
        // The event and sound happen before the move animation starts, not after it ends.
        AnimateToNewPositions();
    }

    public void ConfirmCurrentSlectedWorld()
    {
        // Broadcasts targetWorldConfig through EventHandler.CallSelectWorldEvent. It runs after
        // configs load and on every move.
        EventHandler.CallSelectWorldEvent(targetWorldConfig);
    }

    /// <summary>
    /// 检查当前选中世界是否已解锁
    /// </summary>
    /// <returns>如果已解锁返回true，否则返回false</returns>
    private bool IsCurrentWorldUnlocked()
    {
        WorldConfig currentWorld = GetCurrentSelectedWorld();
        // No selection or no save data counts as locked. For example, player level 3 unlocks every
        // world whose unlockLevel is 3 or lower.
        if (currentWorld == null) return false;
        
        // 通过SaveSystem检查当前世界是否已解锁
        if (SaveSystem.Instance == null || SaveSystem.Instance.accountData == null) return false;
        
        // 检查玩家等级是否达到世界解锁等级
        return SaveSystem.Instance.accountData.playerLevel >= currentWorld.unlockLevel;
    }
    
    /// <summary>
    /// 更新确认按钮的可交互状态
    /// </summary>
    private void UpdateConfirmButtonInteractable()
    {
        // Disables confirm during a move, and otherwise enables it only for an unlocked world.
        if (confirmButton == null) return;
        
        // 如果正在播放动画，禁用按钮
        if (isAnimating)
        {
            confirmButton.interactable = false;
            return;
        }
        
        // 根据世界是否已解锁来设置按钮状态
        confirmButton.interactable = IsCurrentWorldUnlocked();
    }

    // 将指定世界移动到底部（保持兼容性）
    public void MoveWorldToBottom(int worldIndex)
    {
        // Bringing a world to the bottom is the same as selecting it, because relative index 0 is
        // placed at (0, -radiusY).
        MoveToWorld(worldIndex);
    }

    /// <summary>
    /// Starts the background and tint effect, then tweens each button to its new ellipse position,
    /// scale and alpha over moveDuration.
    /// </summary>
    void AnimateToNewPositions()
    {
        // 启动世界切换时的特效
        StartWorldTransitionEffect();

        // 动画完成计数器
        int completedAnimations = 0;

        // completedAnimations is captured by every OnComplete lambda, so all buttons share one
        // counter. The tween that brings it to worldButtons.Count ends the move.
        for (int i = 0; i < worldButtons.Count; i++)
        {
            int relativeIndex = (i - currentSelectedIndex + worldCount) % worldCount;
            float angle = (360f / worldCount) * relativeIndex;

            float targetX = Mathf.Sin(angle * Mathf.Deg2Rad) * radiusX;
            float targetY = -Mathf.Cos(angle * Mathf.Deg2Rad) * radiusY;

            RectTransform rt = worldButtons[i].GetComponent<RectTransform>();
            Vector2 targetPosition = new Vector2(targetX, targetY);

            // 在移动到新最底部时更新displayOrder
            rt.DOAnchorPos(targetPosition, moveDuration).SetEase(Ease.OutCubic).SetUpdate(true).OnUpdate(() => {
                // Drawing order is recomputed every frame of the move, so overlap stays correct as
                // buttons pass each other vertically.
                UpdateDisplayOrder();
            }).OnComplete(() => {
                completedAnimations++;
                if (completedAnimations == worldButtons.Count) {
                    Debug.Log("完成移动到世界: " + GetCurrentSelectedWorld()?.worldName);
                    isAnimating = false;

                    // 重新启用按钮
                    if (nextworldButton != null) nextworldButton.interactable = true;
                    if (previousworldButton != null) previousworldButton.interactable = true;
                    // Confirm is re-evaluated against the unlock rule instead of simply being
                    // enabled like the arrows.
                    UpdateConfirmButtonInteractable();

                    // 确保在动画完成后，按钮显示顺序正确
                    UpdateDisplayOrder();
                }
            });

            // 更新按钮外观
            AnimateButtonAppearance(worldButtons[i], relativeIndex);
        }
    }

    // 设置初始世界特效
    void SetInitialWorldEffect()
    {
        // Applies the selected world's background sprite and tint at once, with no tween, and
        // resets the ripple value to 0.
        WorldConfig currentWorld = GetCurrentSelectedWorld();
        if (currentWorld != null)
        {
            // 初始化背景图片
            if (currentWorld.worldBGSprite != null)
            {
                BGImage.sprite = currentWorld.worldBGSprite;
            }

            // 设置初始颜色
            fullScreenEffectMaterial.SetColor("_Color", currentWorld.worldColor);

            // 重置特效时间
            BGImageMaterial.SetFloat("_EffectTime", 0f);

            Debug.Log("设置初始世界效果: " + currentWorld.worldName);
        }
    }

    // 启动世界切换特效
    void StartWorldTransitionEffect()
    {
        if (targetWorldConfig == null) return;

        // 调整动画时间以加快切换过程
        float colorTransitionDuration = moveDuration * 0.8f;
        // With moveDuration 1, the tint takes 0.8 s and each ripple half takes 0.4 s.
        float messageTransitionDuration = colorTransitionDuration * 0.5f; // 缩短消息过渡时间

        // 创建颜色、背景图和特效材质动画序列
        Sequence transitionSequence = DOTween.Sequence().SetUpdate(true);

        // 先将特效时间增加到0.2，模拟波纹效果开始
        transitionSequence.Append(DOTween.To(
            () => BGImageMaterial.GetFloat("_EffectTime"),
            x => BGImageMaterial.SetFloat("_EffectTime", x),
            0.2f,
            messageTransitionDuration
        ).SetEase(Ease.OutCubic));

        // 同时开始颜色转换
        transitionSequence.Join(DOTween.To(
            () => fullScreenEffectMaterial.GetColor("_Color"),
            color => fullScreenEffectMaterial.SetColor("_Color", color),
            targetWorldConfig.worldColor,
            colorTransitionDuration
        ).SetEase(Ease.InOutCubic));

        // 在特效和颜色转换完成后切换背景图片
        transitionSequence.AppendCallback(() => {
            // This callback runs after both joined tweens finish (0.8 s with the defaults), so the
            // sprite is swapped once the tint change is complete.
            if (targetWorldConfig.worldBGSprite != null)
            {
                BGImage.sprite = targetWorldConfig.worldBGSprite;
                Debug.Log("切换背景图片到: " + targetWorldConfig.worldName);
            }
        });

        // 最后将特效时间减少到0，完成波纹效果
        transitionSequence.Append(DOTween.To(
            () => BGImageMaterial.GetFloat("_EffectTime"),
            x => BGImageMaterial.SetFloat("_EffectTime", x),
            0f,
            messageTransitionDuration
        ).SetEase(Ease.InCubic));

        // The whole transition lasts 0.8 + 0.4 = 1.2 s with the defaults, so it ends after the 1 s
        // button move.
        transitionSequence.Play();
    }

    // 设置按钮外观
    void SetButtonAppearance(GameObject button, int relativeIndex)
    {
        // 计算距离中心的距离（决定透明度和缩放）
        float distanceFromCenter = (float)Mathf.Min(relativeIndex,
            worldCount - relativeIndex) / Mathf.Max(1, worldCount / 2);

        // 设置透明度（最底部完全透明）
        float alpha = Mathf.Lerp(1f, 0.3f, distanceFromCenter);
        // Same scale as the ring layout: with 4 worlds, relative 2 gives min(2, 2) / 2 = 1, so
        // alpha 0.3 and scale 0.8; the selected world gets 1 and 1.
        float scale = Mathf.Lerp(1f, 0.8f, distanceFromCenter);

        // 添加CanvasGroup组件来控制透明度
        CanvasGroup canvasGroup = button.GetComponent<CanvasGroup>();
        if (canvasGroup != null)
        {
            canvasGroup.alpha = alpha;
        }

        // 设置缩放
        RectTransform rt = button.GetComponent<RectTransform>();
        if (rt != null)
        {
            rt.localScale = new Vector3(scale, scale, scale);
        }
    }

    /// <summary>
    /// Sorts the buttons by y, lowest first, and gives the lowest the last sibling index. Children
    /// later in the hierarchy are drawn on top, so lower buttons cover higher ones.
    /// </summary>
    void UpdateDisplayOrder()
    {
        // 创建按钮数组和对应的Y坐标
        var buttonsWithYPos = new List<(GameObject button, float yPos)>();

        for (int i = 0; i < worldButtons.Count; i++)
        {
            RectTransform rt = worldButtons[i].GetComponent<RectTransform>();
            float yPos = rt.anchoredPosition.y;
            buttonsWithYPos.Add((worldButtons[i], yPos));
        }

        // 按Y坐标排序
        buttonsWithYPos.Sort((a, b) => a.yPos.CompareTo(b.yPos));

        // 根据按钮的Y坐标设置层级：Y坐标越小的按钮越靠后，显示在越前面
        for (int i = 0; i < buttonsWithYPos.Count; i++)
        {
            // Example: y values -200, -62 and 162 get sibling indices 2, 1 and 0, so the bottom
            // button is drawn last.
            int layoutIndex = buttonsWithYPos.Count - 1 - i;
            buttonsWithYPos[i].button.transform.SetSiblingIndex(layoutIndex);
        }
    }
    
    /// <summary>
    /// Animated version of SetButtonAppearance. It tweens alpha and scale to the same
    /// distance-based targets over moveDuration, and nothing waits on these tweens.
    /// </summary>
    void AnimateButtonAppearance(GameObject button, int relativeIndex)
    {
        // 计算最终状态
        float distanceFromCenter = (float)Mathf.Min(relativeIndex,
            worldCount - relativeIndex) / Mathf.Max(1, worldCount / 2);

        float alpha = Mathf.Lerp(1f, 0.3f, distanceFromCenter);
        float scale = Mathf.Lerp(1f, 0.8f, distanceFromCenter);

        // 动画透明度
        CanvasGroup canvasGroup = button.GetComponent<CanvasGroup>();
        if (canvasGroup != null)
        {
            DOTween.To(() => canvasGroup.alpha,
                      x => canvasGroup.alpha = x,
                      alpha,
                      moveDuration).SetEase(Ease.OutCubic).SetUpdate(true);
        }

        // 动画缩放
        RectTransform rt = button.GetComponent<RectTransform>();
        if (rt != null)
        {
            rt.DOScale(new Vector3(scale, scale, scale),
                      moveDuration).SetEase(Ease.OutCubic).SetUpdate(true);
        }
    }
    
    // 设置世界配置列表
    public void SetWorldConfigs(List<WorldConfig> configs)
    {
        // Only replaces the data and resets the selection; buttons are rebuilt by
        // RefreshWorldSelector. The list is kept by reference, so LoadWorldConfigs sorts the
        // caller's list in place.
        worldConfigs = configs;
        worldCount = worldConfigs.Count;
        currentSelectedIndex = 0;
    }

    // 刷新世界选择器
    public void RefreshWorldSelector()
    {
        // 移除现有按钮
        foreach (var button in worldButtons)
        {
            if (button != null)
            {
                // DestroyImmediate removes the buttons now, so the rebuild below fills an emptied
                // worldGroup in the same call.
                DestroyImmediate(button);
            }
        }
        worldButtons.Clear();

        // 重置状态
        currentSelectedIndex = 0;

        // 重新加载配置
        LoadWorldConfigs();

        // 重新初始化
        InitializeWorldSelector();
    }
    
    void OnDestroy()
    {
        // 清理DOTween动画
        DOTween.Kill(this);
        
        // 清理材质实例
        if (BGImageMaterial != null)
        {
            // Destroys the material copies made in InitializeWorldSelector. They are owned by this
            // component, not shared assets.
            DestroyImmediate(BGImageMaterial);
        }
        
        if (fullScreenEffectMaterial != null)
        {
            DestroyImmediate(fullScreenEffectMaterial);
        }
    }

    #region 生命周期管理接口实现
    
    /// <summary>
    /// 场景恢复时调用
    /// </summary>
    public void OnSceneResumed()
    {
    }
    
    /// <summary>
    /// 场景暂停时调用
    /// </summary>
    public void OnScenePaused()
    {
    }
    
    #endregion
}
