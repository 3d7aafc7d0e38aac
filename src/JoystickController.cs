/*
 * Turns pointer presses and drags on a joystick UI into a direction vector of length at most 1. It
 * moves and rotates the handle to match, and broadcasts move and stop events through
 * MovementEventHandler. When overlay checking is on, Update polls SceneLayerManager each frame to
 * see whether movement is blocked. It hides the joystick through its CanvasGroup only when that
 * state changes, and cancels any active drag. Pointer down shows the handle and delegates to
 * OnDrag, while pointer up and blocking both end in ForceReset.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class JoystickController : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    [Header("摇杆UI组件")]
    [SerializeField] private RectTransform joystickBackground;
    [SerializeField] private RectTransform joystickHandle;
    [SerializeField] private CanvasGroup joystickCanvasGroup;
    
    [Header("摇杆设置")]
    [SerializeField] private float handleRange;
    
    [Header("遮盖场景设置")]
    [SerializeField] private bool checkOverlayScenes = true;
    [SerializeField] private bool hideWhenBlocked = true;

    private Vector2 inputDirection = Vector2.zero;
    /// <summary>
    /// True from an accepted pointer down until ForceReset.
    /// </summary>
    private bool isActive = false;
    private bool isBlocked = false;

    void Start()
    {
        if (joystickHandle != null)
        {
            // The handle stays hidden until the first accepted press.
            joystickHandle.gameObject.SetActive(false);
        }
        
        if (joystickCanvasGroup == null && joystickBackground != null)
        {
            joystickCanvasGroup = joystickBackground.GetComponent<CanvasGroup>();
        }

        UpdateUIVisibility();
    }

    void Update()
    {
        if (checkOverlayScenes)
        {
            // The previous state is kept so the CanvasGroup is rewritten only on a change, not
            // every frame.
            bool wasBlocked = isBlocked;
            UpdateBlockState();
            
            if (wasBlocked != isBlocked)
            {
                UpdateUIVisibility();
            }

            if (isBlocked && isActive)
            {
                // ForceReset clears isActive, so this runs once per interrupted drag rather than
                // every blocked frame.
                ForceReset();
            }
        }
    }

    private void UpdateBlockState()
    {
        if (Singleton<SceneLayerManager>.Instance != null)
        {
            isBlocked = Singleton<SceneLayerManager>.Instance.IsMovementBlocked();
        }
        else
        {
            // With no manager instance, movement counts as unblocked.
            isBlocked = false;
        }
    }

    private void UpdateUIVisibility()
    {
        // With hiding off, the group is left untouched, so a joystick already hidden stays hidden
        // unless restored elsewhere.
        if (joystickCanvasGroup != null && hideWhenBlocked)
        {
            if (isBlocked)
            {
                joystickCanvasGroup.alpha = 0f;
                joystickCanvasGroup.interactable = false;
                joystickCanvasGroup.blocksRaycasts = false;
            }
            else
            {
                joystickCanvasGroup.alpha = 1f;
                joystickCanvasGroup.interactable = true;
                joystickCanvasGroup.blocksRaycasts = true;
            }
        }
    }

    private void ForceReset()
    {
        isActive = false;
        inputDirection = Vector2.zero;
        
        if (joystickHandle != null)
        {
            joystickHandle.anchoredPosition = Vector2.zero;
            joystickHandle.rotation = Quaternion.identity;
            joystickHandle.gameObject.SetActive(false);
        }

        //  使用统一的 MovementEventHandler
        MovementEventHandler.CallPlayerStopMoveEvent();
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (isBlocked) return;

        isActive = true;

        if (joystickHandle != null)
        {
            joystickHandle.gameObject.SetActive(true);
        }

        // Running OnDrag at once lets the first touch point set the direction before any movement.
        OnDrag(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (isBlocked)
        {
            ForceReset();
            return;
        }

        if (!isActive || joystickBackground == null || joystickHandle == null) return;

        Vector2 localPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            joystickBackground,
            eventData.position,
            eventData.pressEventCamera,
            out localPoint
        );

        // Example with handleRange 100: local point (30,0) gives (0.3,0); (120,160) has magnitude
        // 200, so it normalizes to (0.6,0.8).
        inputDirection = localPoint.magnitude > handleRange
            ? localPoint.normalized
            : localPoint / handleRange;

        Vector2 handlePosition = inputDirection * handleRange;
        joystickHandle.anchoredPosition = handlePosition;

        // Near the centre the last rotation is kept, so tiny offsets don't swing the handle.
        if (inputDirection.magnitude > 0.1f)
        {
            float angle = Mathf.Atan2(inputDirection.y, inputDirection.x) * Mathf.Rad2Deg;
            // The 90 degree offset turns the handle's up axis toward the direction; for example,
            // (1,0) gives angle 0 and z rotation -90.
            joystickHandle.localRotation = Quaternion.Euler(0f, 0f, angle - 90f);
        }
        
        // 发送统一的移动事件
        MovementEventHandler.CallPlayerMoveEvent(inputDirection);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        ForceReset();
    }
    
    public Vector2 GetInputDirection()
    {
        return inputDirection;
    }
    
    public bool IsBlocked()
    {
        return isBlocked;
    }
    
    public void SetCheckOverlayScenes(bool check)
    {
        checkOverlayScenes = check;
        if (check)
        {
            UpdateBlockState();
            UpdateUIVisibility();
        }
        else
        {
            // Polling stops and the blocked flag clears at once, so the joystick becomes visible
            // and usable.
            isBlocked = false;
            UpdateUIVisibility();
        }
    }
    
    public void SetHideWhenBlocked(bool hide)
    {
        // The group is restored before the flag changes, because UpdateUIVisibility does nothing
        // once hiding is off.
        if (!hide && hideWhenBlocked && isBlocked && joystickCanvasGroup != null)
        {
            joystickCanvasGroup.alpha = 1f;
            joystickCanvasGroup.interactable = true;
            joystickCanvasGroup.blocksRaycasts = true;
        }
        hideWhenBlocked = hide;
        UpdateUIVisibility();
    }
    
    public void SetCanvasGroup(CanvasGroup canvasGroup)
    {
        joystickCanvasGroup = canvasGroup;
        // The new group gets the current blocked state at once.
        UpdateUIVisibility();
    }
}
