// Stand-in for Unity's UnityEngine.UI: Selectable and Button.
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public partial class Selectable : UIBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
    {
        protected enum SelectionState
        {
            Normal,
            Highlighted,
            Pressed,
            Selected,
            Disabled
        }

        private bool interactableValue = true;
        private bool isPointerInside;
        private bool isPointerDown;

        public bool interactable
        {
            get => interactableValue;
            set
            {
                if (interactableValue == value)
                    return;
                interactableValue = value;
                DoStateTransition(currentSelectionState, false);
            }
        }

        /// <summary>
        /// Only this component's own flag counts here; Unity also gives false when a parent
        /// CanvasGroup has interactable turned off.
        /// </summary>
        public virtual bool IsInteractable() => interactableValue;

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable())
                    return SelectionState.Disabled;
                if (isPointerDown)
                    return SelectionState.Pressed;
                var eventSystem = EventSystem.current;
                if (eventSystem != null && eventSystem.currentSelectedGameObject == gameObject)
                    return SelectionState.Selected;
                return isPointerInside ? SelectionState.Highlighted : SelectionState.Normal;
            }
        }

        // Unity tints or swaps the target graphic here; the stand-in has nothing to draw.
        protected virtual void DoStateTransition(SelectionState state, bool instant) { }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            isPointerInside = true;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            isPointerInside = false;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            if (IsInteractable())
                EventSystem.current?.SetSelectedGameObject(gameObject);
            isPointerDown = true;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            isPointerDown = false;
            DoStateTransition(currentSelectionState, false);
        }
    }

    public partial class Button : Selectable, IPointerClickHandler
    {
        [System.Serializable]
        public partial class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        // A left click on an active, interactable button raises onClick.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
                return;
            if (!isActiveAndEnabled || !IsInteractable())
                return;
            onClick.Invoke();
        }
    }
}
