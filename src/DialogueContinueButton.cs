/*
 * Pointer clicks on this UI object raise the dialogue-continue event.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DialogueContinueButton : MonoBehaviour, IPointerClickHandler
{
    public void OnPointerClick(PointerEventData eventData)
    {
        EventHandler.CallDialogueContinueEvent();
    }
}
