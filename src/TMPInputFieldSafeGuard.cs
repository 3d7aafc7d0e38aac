/*
 * When this object is disabled or destroyed, takes focus from the TMP_InputField on the same
 * object and clears the EventSystem selection; without such a field it does nothing.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class TMPInputFieldSafeGuard : MonoBehaviour
{
    private TMP_InputField input;

    void Awake()
    {
        input = GetComponent<TMP_InputField>();
    }

    void OnDisable()
    {
        ForceEndDrag();
    }

    void OnDestroy()
    {
        ForceEndDrag();
    }

    private void ForceEndDrag()
    {
        if (input == null)
            return;

        // 强制失焦
        input.DeactivateInputField(false);

        // 清除 EventSystem 选中状态
        if (EventSystem.current != null)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }
    }
}
