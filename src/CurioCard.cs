/*
 * Fills a card from a CurioSO and drives its outline and highlight with DOTween fades on unscaled
 * time. Selection screens use the ISelectionCard members: Initialize unwraps the item, and
 * BeSelected and CancelSelected fade the outline. Clicks are reported through EventHandler and are
 * not acted on here. The description has its numbers colored before TextExplanationManager
 * processes it.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 奇物卡片：显示奇物名称、图标、描述、类型、稀有度与剩余使用次数，
/// 用于奇物列表、获得/失去展示和奇物选择界面。
/// </summary>
public class CurioCard : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, ISelectionCard
{
    public CurioSO currentCurioSO;
    public TMP_Text curioName;
    public Image curioIcon;
    public TMP_Text curioDescription;
    public TMP_Text curioTypeText;
    public Image cardOutline;
    public Image highlight;

    [Header("使用次数")]
    public TMP_Text usageCountText;

    public List<CurioRarityPair> rarityBackgrounds = new List<CurioRarityPair>();

    [Header("高亮时长")]
    public float highlightDuration = 1f;
    public float highlightFadeBackDuration = 2f;
    public float waitDuration = 0.5f;

    private bool beSelected = false;

    void Start()
    {
        // The outline shows only if the card was selected before Start; the highlight starts
        // hidden.
        SetImageAlpha(cardOutline, beSelected ? 1f : 0f);
        SetImageAlpha(highlight, 0f);
    }

    private void OnDestroy()
    {
        // Kills the tweens tagged with these images through SetTarget, so none keep running after
        // the card is destroyed.
        if (cardOutline != null) DOTween.Kill(cardOutline);
        if (highlight != null) DOTween.Kill(highlight);
    }

    #region ISelectionCard
    public void Initialize(ISelectableItem item)
    {
        // Non-curio items fall back to GetItemData; a null result reaches Initialize(CurioSO),
        // which logs an error.
        var curio = (item as CurioSelectableItem)?.GetCurio() ?? item?.GetItemData() as CurioSO;
        Initialize(curio);
    }

    public ISelectableItem GetCurrentItem()
    {
        // Builds a new wrapper on each call from whatever curio the card holds, which may be null.
        return new CurioSelectableItem(currentCurioSO);
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public void BeSelected()
    {
        beSelected = true;
        FadeImage(cardOutline, 1f, 0.1f);
    }

    public void CancelSelected()
    {
        beSelected = false;
        FadeImage(cardOutline, 0f, 0.1f);
    }

    /// <summary>
    /// 高亮淡入、停留、淡出
    /// </summary>
    public void TriggerHighlight()
    {
        if (highlight == null) return;

        // Killing the previous sequence restarts the highlight on repeated triggers; with the
        // defaults it lasts 1 + 0.5 + 2 = 3.5 s.
        DOTween.Kill(highlight);
        Sequence seq = DOTween.Sequence().SetUpdate(true).SetTarget(highlight);
        seq.Append(DOTween.To(() => highlight.color.a, a => SetImageAlpha(highlight, a), 1f, Mathf.Max(0.0001f, highlightDuration)).SetUpdate(true));
        seq.AppendInterval(waitDuration);
        seq.Append(DOTween.To(() => highlight.color.a, a => SetImageAlpha(highlight, a), 0f, Mathf.Max(0.0001f, highlightFadeBackDuration)).SetUpdate(true));
    }
    #endregion

    #region 指针事件
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!beSelected)
        {
            // Hover shows a faint 0.2 outline only on unselected cards, so a selected card keeps
            // full alpha.
            FadeImage(cardOutline, 0.2f, 0.1f);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (!beSelected)
        {
            FadeImage(cardOutline, 0f, 0.1f);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        EventHandler.CallChooseCurio_CardClicked(this);
    }
    #endregion

    #region 显示
    /// <summary>
    /// 用奇物数据填充卡片（默认不显示使用次数）
    /// </summary>
    public void Initialize(CurioSO curio)
    {
        // The curio is stored even when it is null, which lets GetCurrentItem wrap null
        // afterwards.
        currentCurioSO = curio;
        if (currentCurioSO == null)
        {
            Debug.LogError("[CurioCard] 卡牌在初始化时没有对应的SO文件");
            return;
        }

        SetCurrentBG();
        SetCurrentTextAndIcon();
        // The usage count is hidden by default; callers pass true to UpdateUsageCountDisplay to
        // show it.
        UpdateUsageCountDisplay(false);
    }

    /// <summary>
    /// 显示或隐藏剩余使用次数（只对有次数限制的奇物显示，如 2/3）
    /// </summary>
    public void UpdateUsageCountDisplay(bool show)
    {
        bool visible = show && currentCurioSO != null && currentCurioSO.HasUsageLimit;

        if (usageCountText != null)
        {
            usageCountText.gameObject.SetActive(visible);
            if (visible)
            {
                // The value is clamped into 0..MaxUsageCount; e.g. current 5 with max 3 shows 3/3,
                // and -1 shows 0/3.
                int current = Mathf.Clamp(currentCurioSO.CurrentUsageCount, 0, currentCurioSO.MaxUsageCount);
                usageCountText.SetText($"{current}/{currentCurioSO.MaxUsageCount}");
            }
        }
    }

    private void SetCurrentBG()
    {
        if (rarityBackgrounds == null) return;

        // The first pair with a matching rarity wins, and only then are all backgrounds hidden and
        // that one shown, so a rarity with no match leaves them unchanged.
        foreach (CurioRarityPair pair in rarityBackgrounds)
        {
            if (pair.rarity != currentCurioSO.rarity) continue;

            foreach (CurioRarityPair other in rarityBackgrounds)
            {
                if (other.rarityBackground != null) other.rarityBackground.SetActive(false);
            }
            if (pair.rarityBackground != null) pair.rarityBackground.SetActive(true);
            return;
        }
    }

    private void SetCurrentTextAndIcon()
    {
        if (curioName != null)
        {
            curioName.SetText(currentCurioSO.CurioName);
        }

        if (curioDescription != null)
        {
            // Numbers are colored before TextExplanationManager runs, so its processing sees the
            // color tags.
            string description = FormatDescriptionText(currentCurioSO.CurioDescription ?? string.Empty);
            if (TextExplanationManager.Instance != null)
            {
                description = TextExplanationManager.Instance.ProcessExplanationText(description, curioDescription);
            }
            curioDescription.SetText(description);
            curioDescription.ForceMeshUpdate();
        }

        if (curioTypeText != null)
        {
            // Any type other than Positive is labelled 负面奇物.
            curioTypeText.SetText(currentCurioSO.curioType == CurioType.Positive ? "正面奇物" : "负面奇物");
        }

        if (curioIcon != null)
        {
            curioIcon.sprite = currentCurioSO.CurioIcon;
        }
    }

    /// <summary>
    /// 描述中的数字（含小数、百分比、全角数字）标记颜色
    /// </summary>
    private string FormatDescriptionText(string description)
    {
        // Decimals are tried before plain integers, so "+12.5%" becomes one colored match instead
        // of "+12" and ".5%"; full-width digits and ％ also match.
        string pattern = @"[+-]?(?:[\d\uFF10-\uFF19]+\.[\d\uFF10-\uFF19]+|\.[\d\uFF10-\uFF19]+|[\d\uFF10-\uFF19]+)(?:%|％)?";
        return Regex.Replace(description, pattern, match => $"<color=#A87638>{match.Value}</color>");
    }

    private void FadeImage(Image image, float alpha, float duration)
    {
        if (image == null) return;
        // Each fade is tagged with its image, so DOTween.Kill on that image can stop it.
        DOTween.To(() => image.color.a, a => SetImageAlpha(image, a), alpha, duration).SetUpdate(true).SetTarget(image);
    }

    private void SetImageAlpha(Image image, float alpha)
    {
        if (image == null) return;
        Color c = image.color;
        image.color = new Color(c.r, c.g, c.b, alpha);
    }
    #endregion
}

/// <summary>
/// 奇物稀有度与其卡片背景的对应
/// </summary>
[Serializable]
public class CurioRarityPair
{
    public CurioRarity rarity;
    public GameObject rarityBackground;
}
