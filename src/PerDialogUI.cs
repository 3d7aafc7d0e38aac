/*
 * Shows one dialogue node's speaker and text, fades it in and sizes its own RectTransform to fit.
 * Awake sets alpha to 0; Init stores the node, writes both texts, calls UpdateHeight, then fades
 * to 1. EventUIManager may call UpdateHeight again and uses the height it returns to stack
 * dialogues.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;
using UnityEngine.UI;

/// <summary>
/// 单个对话UI控制器
/// 负责对话的显示、淡入和高度动态调整
/// </summary>
public class PerDialogUI : MonoBehaviour
{
    [Header("UI组件")]
    public TMP_Text speakerText;
    public TMP_Text contentText;

    [Header("动画")]
    public CanvasGroup canvasGroup;

    [Header("高度计算")]
    public RectTransform speakerImageRect;
    [Tooltip("间距")]
    public float extraPadding = 4f;

    private DialogueNodeSO dialogueData;
    private RectTransform _rectTransform;

    /// <summary>
    /// Default fade time, used only when EventManager.Instance is missing when the fade starts.
    /// </summary>
    private float transitionDuration = 1f;

    private void Awake()
    {
        _rectTransform = GetComponent<RectTransform>();
        
        if (canvasGroup == null)
        {
            canvasGroup = GetComponent<CanvasGroup>();
            if (canvasGroup == null)
            {
                canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }
        }
        
        // Awake runs when the prefab is instantiated, before Init, so the fade in Init starts from
        // invisible.
        canvasGroup.alpha = 0f;
    }

    /// <summary>
    /// 初始化对话UI
    /// </summary>
    public void Init(DialogueNodeSO dialogueNode)
    {
        dialogueData = dialogueNode;
        UpdateUI();
        PlayFadeInAnimation();
    }

    /// <summary>
    /// 更新UI显示
    /// </summary>
    private void UpdateUI()
    {
        if (dialogueData == null) return;

        if (speakerText != null)
        {
            speakerText.text = dialogueData.speaker;
        }

        if (contentText != null)
        {
            contentText.text = dialogueData.dialogueContent;
        }

        // 计算并设置高度
        UpdateHeight();
    }

    /// <summary>
    /// 播放淡入动画
    /// </summary>
    private void PlayFadeInAnimation()
    {
        if (canvasGroup == null) return;
        if (EventManager.Instance != null)
        {
            transitionDuration = EventManager.Instance.GetTransitionDuration();
        }
        canvasGroup.DOKill();
        canvasGroup.DOFade(1f, transitionDuration).SetEase(Ease.OutSine).SetUpdate(true);
    }

    /// <summary>
    /// 更新对话的高度
    /// 计算公式：高度 = speaker高度 + 文本内容高度 + 间距
    /// </summary>
    [ContextMenu("计算高度")]
    public float UpdateHeight()
    {
        // Fetched again in case this runs from the context menu before Awake has run.
        if (_rectTransform == null)
        {
            _rectTransform = GetComponent<RectTransform>();
        }

        // 计算高度
        float speakerHeight = 0f;
        // An assigned speaker image sets the speaker height; otherwise the speaker text's layout
        // is rebuilt so its rect reflects the new name.
        if (speakerImageRect != null)
        {
            speakerHeight = speakerImageRect.rect.height;
        }
        else if (speakerText != null)
        {
            // 如果没有指定image，用文本高度代替
            LayoutRebuilder.ForceRebuildLayoutImmediate(speakerText.rectTransform);
            speakerHeight = speakerText.rectTransform.rect.height;
        }

        float contentHeight = 0f;
        if (contentText != null)
        {
            contentHeight = contentText.preferredHeight;
            // If preferredHeight reports 0 or less, the text is measured at the current width
            // instead.
            if (contentHeight <= 0)
            {
                // 备选方案：使用GetPreferredValues
                contentHeight = contentText.GetPreferredValues(contentText.text, contentText.rectTransform.rect.width, 0).y;
            }
        }

        // For example, speaker 40 + content 56 + padding 4 = 100.
        float totalHeight = speakerHeight + contentHeight + extraPadding;

        // A negative padding could push the sum below 0, so it is clamped.
        if (totalHeight < 0)
        {
            totalHeight = 0;
        }

        // 设置高度
        _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, totalHeight);

        return totalHeight;
    }

    private void OnDestroy()
    {
        // Stops the fade so it does not keep updating a destroyed object.
        if (canvasGroup != null)
        {
            canvasGroup.DOKill();
        }
    }
}
