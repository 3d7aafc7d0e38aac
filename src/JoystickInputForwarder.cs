/*
 * Relays pointer down, drag and up events received on this object to a JoystickController, so
 * another UI area can drive it. Positions are still mapped inside the controller's background
 * rect. With no controller assigned, each handler does nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class JoystickInputForwarder : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    [SerializeField] private JoystickController joystick;

    public void OnPointerDown(PointerEventData eventData)
    {
        if (joystick != null)
        {
            joystick.OnPointerDown(eventData);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (joystick != null)
        {
            joystick.OnDrag(eventData);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (joystick != null)
        {
            joystick.OnPointerUp(eventData);
        }
    }
}
