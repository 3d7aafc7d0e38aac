/*
 * Shows one dialogue choice as a clickable row. Init stores the choice's target node id and reads
 * EventManager's transition duration; before Init the duration is 0, so fades would be instant.
 * Hover fades a highlight image in and out on unscaled time, and a click sends the target id
 * through ChoiceSelectedEvent to EventManager, which clears the choices and moves the flow.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 事件选项UI组件
/// </summary>
public class EventOption : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [Header("UI组件")] public TextMeshProUGUI choiceText;
    public Image highlightImage;

    //选择的下一个节点
    private string targetNodeId;

    // 转换持续时间
    private float transitionDuration;

    public void Init(ChoiceDialogueNodeSO.DialogueChoice choice)
    {
        targetNodeId = choice.targetNodeId;
        // 获取事件管理器的转换持续时间
        transitionDuration = EventManager.Instance.GetTransitionDuration();

        // 设置文本
        if (choiceText != null)
        {
            choiceText.text = choice.choiceText;
        }

        // 初始化高亮效果
        if (highlightImage != null)
        {
            Color color = highlightImage.color;
            // Alpha starts at 0 so the first pointer enter fades the highlight in from invisible.
            color.a = 0; // 初始透明
            highlightImage.color = color;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // 显示高亮效果
        if (highlightImage != null)
        {
            // An independent update lets the fade run while timeScale is 0.
            highlightImage.DOFade(1f, transitionDuration).SetUpdate(isIndependentUpdate:true);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // 隐藏高亮效果
        if (highlightImage != null)
        {
            highlightImage.DOFade(0f, transitionDuration).SetUpdate(isIndependentUpdate:true);
        }
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Sends only the target node id; EventManager's OnChoiceSelected resolves it within the
        // current event.
        EventHandler.CallChoiceSelectedEvent(targetNodeId);
    }
}
