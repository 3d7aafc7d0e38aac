/*
 * Displays one blessing as a selectable card. Initialize copies a BlessingSO's rarity background,
 * name, path and number-colored description into the UI, and shows the enhanced text and marker
 * only when the item asks for enhancement and the blessing allows it. Hovering fades the outline
 * to a faint alpha unless the card is selected, and a click reports the card through EventHandler.
 * BeSelected and CancelSelected pin or clear the full outline. The highlight glow is tweened on a
 * per-card material copy made in Awake and destroyed in OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BlessingCard : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, ISelectionCard
{
    public BlessingSO currentBlessingSO;
    public TMP_Text blsName;
    public Image blsPathIcon;
    public TMP_Text blsDescription;
    public TMP_Text blsPathName;
    public Image blsCardOutline;
    public Image highlight;   // 用于高亮效果的带 Sprite 图片

    [Header("强化显示")]
    public GameObject Enhanced; // 强化标识，子物体

    public List<RarityPair> rarityBackgrounds;
    /// <summary>
    /// While true, hover enter and exit leave the outline alone, so a selected card keeps alpha 1.
    /// </summary>
    bool beSelected = false;

    /// <summary>
    /// Per-card copy of the highlight material, so tweening its alpha changes only this card
    /// instead of every image sharing the material.
    /// </summary>
    private Material highlightMaterialInstance;
    
    // 是否显示为强化版本
    private bool showAsEnhanced = false;

    void Awake()
    {
        // 实例化高亮材质的副本，确保每个实例使用独立材质
        if (highlight != null && highlight.material != null)
        {
            // Awake runs before Start, so the copy already exists when Start zeroes the highlight
            // alpha.
            highlightMaterialInstance = Instantiate(highlight.material);
            highlight.material = highlightMaterialInstance;
        }
        else
        {
            Debug.LogWarning("[BlessingCard] highlight 或 highlight.material 为 null，无法实例化材质副本。");
        }
    }
    
    /// <summary>
    /// 实现 ISelectionCard 接口的 Initialize 方法
    /// </summary>
    public void Initialize(ISelectableItem item)
    {
        if (item is BlessingSelectableItem blessingItem)
        {
            // The flag is set before calling the BlessingSO overload so that SetCurrentTextAndIcon
            // and UpdateEnhancedDisplay read the new value; items of any other type leave the card
            // unchanged.
            showAsEnhanced = blessingItem.ShowAsEnhanced;
            Initialize(blessingItem.GetBlessing());
        }
    }
    
    /// <summary>
    /// 实现 ISelectionCard 接口的 GetCurrentItem 方法
    /// </summary>
    public ISelectableItem GetCurrentItem()
    {
        // Builds a new wrapper on each call from the current fields, so it reflects the last
        // Initialize.
        return new BlessingSelectableItem(currentBlessingSO, showAsEnhanced);
    }
    
    /// <summary>
    /// 实现 ISelectionCard 接口的 GetGameObject 方法
    /// </summary>
    public GameObject GetGameObject()
    {
        return gameObject;
    }

    private void OnDestroy()
    {
        // Instantiated materials are not released with the GameObject, so the copy from Awake is
        // destroyed here.
        Destroy(highlightMaterialInstance);
    }

    void Start()
    {
        // Both effects start hidden regardless of the alpha set in the inspector.
        SetOutlineAlpha(0f);
        SetHighlightAlpha(0f);
        
        // 更新强化显示
        UpdateEnhancedDisplay();
    }

    void SetOutlineAlpha(float alpha)
    {
        blsCardOutline.color = new Color(blsCardOutline.color.r, blsCardOutline.color.g, blsCardOutline.color.b, alpha);
    }

    void SetHighlightAlpha(float alpha)
    {
        if (highlight == null) return;

        // Only the per-card copy is written; if Awake could not create it, setting alpha does
        // nothing.
        Material mat = highlightMaterialInstance != null ? highlightMaterialInstance : null;
        if (mat != null && mat.HasProperty("_Color"))
        {
            Color c = mat.GetColor("_Color");
            c.a = alpha;
            mat.SetColor("_Color", c);
        }
        else
        {
            return;
        }
    }

    float GetCurrentHighlightAlpha()
    {
        if (highlight == null) return 0f;
        // Read order is the copy, then the shared material, checking _Color before _TintColor, and
        // finally the Image color's alpha.
        Material mat = highlightMaterialInstance != null ? highlightMaterialInstance : (highlight.material != null ? highlight.material : null);
        if (mat != null)
        {
            if (mat.HasProperty("_Color")) return mat.GetColor("_Color").a;
            if (mat.HasProperty("_TintColor")) return mat.GetColor("_TintColor").a;
        }
        return highlight.color.a;
    }

    [ContextMenu("触发高亮")]
    // 淡入，停留，然后淡出
    public void TriggerHighlight()
    {
        // Killing by the same target that SetTarget uses below stops a running sequence, so
        // retriggering fades in from the current alpha instead of stacking tweens.
        object target = (highlightMaterialInstance != null) ? (object)highlightMaterialInstance : (object)highlight;
        DOTween.Kill(target);

        // Durations are clamped to a tiny positive value so zero or negative inspector values
        // still give a valid tween; with the defaults the glow takes 1s in, waits 0.5s and takes
        // 2s out, 3.5s in all.
        float fadeIn = Mathf.Max(0.0001f, highlightDuration);
        float fadeOut = Mathf.Max(0.0001f, highlightFadeBackDuration);

        // SetUpdate(true) runs on unscaled time, so the glow still animates when Time.timeScale is
        // 0.
        Sequence seq = DOTween.Sequence().SetUpdate(true).SetTarget(target);
        seq.Append(DOTween.To(() => GetCurrentHighlightAlpha(), x => SetHighlightAlpha(x), 1f, fadeIn).SetUpdate(true));
        seq.AppendInterval(waitDuration);
        seq.Append(DOTween.To(() => GetCurrentHighlightAlpha(), x => SetHighlightAlpha(x), 0f, fadeOut).SetUpdate(true));
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!beSelected)
        {
            // Hover raises the outline to 0.2 alpha over 0.1s; it is skipped while selected so
            // hover cannot dim the full outline.
            DOTween.To(() => blsCardOutline.color.a, x => SetOutlineAlpha(x), 0.2f, 0.1f).SetUpdate(true);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!beSelected)
        {
            DOTween.To(() => blsCardOutline.color.a, x => SetOutlineAlpha(x), 0f, 0.1f).SetUpdate(true);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        OnCardClicked();
    }
    
    public void OnCardClicked()
    {
        // A click only reports this card; the outline changes come through BeSelected and
        // CancelSelected.
        EventHandler.CallChooseBls_CardClicked(this);
    }
    
    public void BeSelected()
    {
        beSelected = true;
        DOTween.To(() => blsCardOutline.color.a, x => SetOutlineAlpha(x), 1f, 0.1f).SetUpdate(true);
    }

    public void CancelSelected()
    {
        // Clearing the flag turns the hover fades back on.
        beSelected = false;
        DOTween.To(() => blsCardOutline.color.a, x => SetOutlineAlpha(x), 0f, 0.1f).SetUpdate(true);
    }

    /// <summary>
    /// Editor entry point that reuses the assigned currentBlessingSO and the current showAsEnhanced
    /// flag.
    /// </summary>
    [ContextMenu("加载初始化内容")]
    public void Initialize()
    {
        if (currentBlessingSO == null)
        {
            Debug.LogError("卡牌在初始化时没有对应的SO文件");
            return;
        }
        SetCurrentBG();
        SetCurrentTextAndIcon();
        UpdateEnhancedDisplay();
    }

    public void Initialize(BlessingSO blessingSO)
    {
        // The field is assigned before the null check, so a null argument still clears the stored
        // blessing.
        currentBlessingSO = blessingSO;
        if (currentBlessingSO == null)
        {
            Debug.LogError("卡牌在初始化时没有对应的SO文件");
            return;
        }
        SetCurrentBG();
        SetCurrentTextAndIcon();
        UpdateEnhancedDisplay();
    }
    
    /// <summary>
    /// 更新强化物体的显示状态
    /// 判断标准：只有 CanBeEnhanced 为 true 且 showAsEnhanced 为 true 时才显示 Enhanced 物体
    /// </summary>
    private void UpdateEnhancedDisplay()
    {
        // Without the marker object or a blessing, the marker keeps its previous state.
        if (Enhanced == null || currentBlessingSO == null)
        {
            return;
        }
        
        // 判断是否应该显示为强化状态
        // 条件1：祝福支持强化（currentBlessingSO.CanBeEnhanced == true）
        // 条件2：showAsEnhanced 为 true
        bool shouldShowEnhanced = currentBlessingSO.CanBeEnhanced && showAsEnhanced;
        
        Enhanced.SetActive(shouldShowEnhanced);
        
        if (shouldShowEnhanced)
        {
            Debug.Log($"[BlessingCard] 卡片 {currentBlessingSO.BlessingName} 显示为强化状态");
        }
    }

    void SetCurrentBG()
    {
        // Backgrounds are switched only once a matching rarity is found, and the first match wins;
        // if no pair matches, every background stays as it was.
        foreach (RarityPair pair in rarityBackgrounds)
        {
            if (pair.rarity == currentBlessingSO.rarity)
            {
                foreach (RarityPair pair2 in rarityBackgrounds)
                {
                    pair2.rarityBackground.SetActive(false);
                }
                pair.rarityBackground.SetActive(true);
                return;
            }
        }
    }

    void SetCurrentTextAndIcon()
    {
        blsName.SetText(currentBlessingSO.BlessingName);

        // 根据 showAsEnhanced 标志选择显示描述
        string description;
        // Uses the same condition as UpdateEnhancedDisplay so the text and the marker agree.
        if (showAsEnhanced && currentBlessingSO.CanBeEnhanced)
        {
            // 显示强化后的描述
            description = currentBlessingSO.EnhancedDescription;
        }
        else
        {
            // 显示强化前的描述（原始描述）
            description = currentBlessingSO.BlessingDescription;
        }

        // 格式化描述文本，对包含数字的文本进行颜色标记
        string formattedDescription = FormatDescriptionText(description);

        // 处理特殊解释文本
        if (TextExplanationManager.Instance != null)
        {
            Debug.Log($"开始处理指定文本");
            // Numbers are colored first, so the manager receives text that already contains color
            // tags.
            formattedDescription = TextExplanationManager.Instance.ProcessExplanationText(formattedDescription, blsDescription);
        }

        blsDescription.SetText(formattedDescription);
        blsPathName.SetText("「" + currentBlessingSO.PathSO.PathName + "」");

        // 强制立即更新mesh
        blsDescription.ForceMeshUpdate();

        blsPathIcon.sprite = currentBlessingSO.PathSO.PathIcon;
    }

    /// <summary>
    /// 格式化描述文本，对包含数字的文本进行特殊颜色标记
    /// </summary>
    /// <param name="description">原始描述文本</param>
    /// <returns>格式化后的文本</returns>
    private string FormatDescriptionText(string description)
    {
        // 匹配数字的正则表达式
        // 包括：带符号的整数、小数、百分比
        // 支持中文全角数字（０-９）和英文半角数字（0-9）
        string pattern = @"[+-]?(?:[\d\uFF10-\uFF19]+\.[\d\uFF10-\uFF19]+|\.[\d\uFF10-\uFF19]+|[\d\uFF10-\uFF19]+)(?:%|％)?";
        
        // 使用指定颜色进行标记
        string colorCode = "#A87638";
        
        // 替换匹配的数字为带颜色标记的版本
        string result = Regex.Replace(description, pattern, match =>
        {
            // Each match is an optional sign, then a full decimal, a leading-dot decimal or an
            // integer in half- or full-width digits, then an optional percent sign. The
            // full-decimal branch is tried first, so "+2.5%" is wrapped as one token rather than
            // "+2" and ".5%".
            return $"<color={colorCode}>{match.Value}</color>";
        });
        
        return result;
    }

    /// <summary>
    /// Fade-in, fade-out and hold times in seconds for TriggerHighlight.
    /// </summary>
    public float highlightDuration=1f;
    public float highlightFadeBackDuration=2f;
    public float waitDuration=0.5f;
}

// 定义一个可序列化的辅助类来存储键值对
[Serializable]
public class RarityPair
{
    public BlsRarity rarity;
    public GameObject rarityBackground;
}
