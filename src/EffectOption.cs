/*
 * Drives one selectable option row in a choice-effect UI. Init copies text from an EffectChoice,
 * checks its conditions, and dims and locks the row when they fail. Hovering fades a highlight in
 * and out, and clicking the row toggles selection. Selecting a row clears any other selected
 * option under the same parent, and the confirm button then raises the confirmed event with the
 * choice's target node id. Every tween uses SetUpdate(true), so it still plays while time scale is
 * zero.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class EffectOption : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [Header("UI组件")] public TMP_Text choiceText;
    public TMP_Text effectDescriptionText;

    public Image highlightImage;

    public CanvasGroup selectedCanvasGroup;

    public Button confirmButton;

    [Header("条件相关")]
    public CanvasGroup optionCanvasGroup;

    public TMP_Text conditionHintText;

    private string targetNodeId;
    private bool isConditionMet = true;
    private float transitionDuration;
    private bool isSelected;
    private ChoiceEffectNodeSO.EffectChoice currentChoice;

    public void Init(ChoiceEffectNodeSO.EffectChoice choice)
    {
        currentChoice = choice;
        targetNodeId = choice.targetNodeId;
        // The duration is read once here, so later changes in EventManager don't reach this
        // option.
        transitionDuration = EventManager.Instance.GetTransitionDuration();

        if (choiceText != null)
        {
            choiceText.text = choice.choiceText;
        }

        if (effectDescriptionText != null)
        {
            effectDescriptionText.text = choice.effectDescription;
        }

        // Conditions are evaluated before SetConditionState, so an unmet option starts out dimmed
        // rather than flashing in at full opacity.
        isConditionMet = choice.CheckConditions();

        InitializeUIState();

        SetConditionState(isConditionMet);

        if (confirmButton != null)
        {
            confirmButton.onClick.AddListener(OnConfirmClicked);
        }
    }

    /// <summary>
    /// Hides the highlight and selected panel, and makes sure optionCanvasGroup is set. It uses the
    /// group on this object or adds a new one, so SetConditionState always has a group to dim.
    /// </summary>
    private void InitializeUIState()
    {
        if (highlightImage != null)
        {
            Color imgColor = highlightImage.color;
            imgColor.a = 0f;
            highlightImage.color = imgColor;
        }

        if (selectedCanvasGroup != null)
        {
            selectedCanvasGroup.alpha = 0f;
            selectedCanvasGroup.interactable = false;
            selectedCanvasGroup.blocksRaycasts = false;
        }

        if (optionCanvasGroup == null)
        {
            optionCanvasGroup = GetComponent<CanvasGroup>();
            if (optionCanvasGroup == null)
            {
                optionCanvasGroup = gameObject.AddComponent<CanvasGroup>();
            }
        }
    }

    /// <param name="conditionMet">Whether the condition is met</param>
    private void SetConditionState(bool conditionMet)
    {
        isConditionMet = conditionMet;

        if (optionCanvasGroup != null)
        {
            if (conditionMet)
            {
                optionCanvasGroup.alpha = 1;
                optionCanvasGroup.interactable = true;
                optionCanvasGroup.blocksRaycasts = true;
            }
            else
            {
                // With blocksRaycasts off, the row stops receiving pointer events at all, and the
                // isConditionMet guards in the handlers are a second check.
                optionCanvasGroup.alpha = 0.4f;
                optionCanvasGroup.interactable = false;
                optionCanvasGroup.blocksRaycasts = false;
            }
        }

        if (conditionHintText != null)
        {
            // The hint only changes visibility; its text is never written here.
            if (!conditionMet && currentChoice != null)
            {
                conditionHintText.gameObject.SetActive(true);
            }
            else
            {
                conditionHintText.gameObject.SetActive(false);
            }
        }
    }

    public bool IsSelected => isSelected;

    public bool IsConditionMet => isConditionMet;

    /// <summary>
    /// Called by MonoBehaviour - Event system callback
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!isConditionMet) return;

        if (highlightImage != null) highlightImage.DOFade(1f, transitionDuration).SetUpdate(true);
    }

    /// <summary>
    /// Called by MonoBehaviour - Event system callback
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        if (!isConditionMet) return;

        if (highlightImage != null) highlightImage.DOFade(0f, transitionDuration).SetUpdate(true);
    }

    /// <summary>
    /// Called by MonoBehaviour - Event system callback
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (!isConditionMet) return;

        // A click that lands on the confirm button is ignored, so confirming does not also toggle
        // the selection off.
        if (eventData.pointerCurrentRaycast.gameObject == confirmButton?.gameObject) return;

        SetSelected(!isSelected);
    }

    /// <summary>
    /// Sets the selection state of this option. Manages visibility of selected canvas group.
    /// </summary>
    private void SetSelected(bool selected)
    {
        // Selecting is refused while conditions are unmet, but deselecting is always allowed.
        if (!isConditionMet && selected) return;

        // Repeating the current state is a no-op, which avoids restarting tweens and notifying
        // siblings again.
        if (isSelected == selected) return;

        isSelected = selected;

        if (selected)
        {
            NotifyOtherOptionsDeselected();
            if (selectedCanvasGroup != null)
                selectedCanvasGroup.DOFade(1f, transitionDuration).SetUpdate(true)
                    .OnComplete(() =>
                    {
                        // Interaction is enabled only once the fade-in completes, so the confirm
                        // button can't be pressed while half visible.
                        selectedCanvasGroup.interactable = true;
                        selectedCanvasGroup.blocksRaycasts = true;
                    });
        }
        else
        {
            if (selectedCanvasGroup != null)
            {
                // On deselect, interaction is cut off immediately, before the fade-out begins.
                selectedCanvasGroup.interactable = false;
                selectedCanvasGroup.blocksRaycasts = false;
                selectedCanvasGroup.DOFade(0f, transitionDuration).SetUpdate(true);
            }
        }
    }

    /// <summary>
    /// Notifies other options to deselect
    /// </summary>
    private void NotifyOtherOptionsDeselected()
    {
        // The search starts from the parent, so it also finds this option, which the loop skips.
        // This option needs a parent.
        EffectOption[] options = transform.parent.GetComponentsInChildren<EffectOption>();
        foreach (var option in options)
            if (option != this && option.isSelected)
                option.SetSelected(false);
    }

    private void OnConfirmClicked()
    {
        if (!isConditionMet) return;

        // Nothing is raised unless the option is both eligible and selected.
        if (isSelected)
            EventHandler.CallEffectChoiceConfirmedEvent(targetNodeId);
    }

    /// <summary>
    /// Re-checks the choice's conditions and updates the row only if the result changed.
    /// SetConditionState runs first, so the following SetSelected(false) drops a selection that is
    /// no longer valid.
    /// </summary>
    public void RefreshConditionState()
    {
        if (currentChoice == null) return;
        bool newCond = currentChoice.CheckConditions();
        if (newCond != isConditionMet)
        {
            SetConditionState(newCond);
            if (!newCond && isSelected) SetSelected(false);
        }
    }

}
