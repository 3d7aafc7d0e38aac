/*
 * Opens the curio collection when the button is clicked, adding its listener in OnEnable and
 * removing it in OnDisable so each enabled period holds one subscription.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 奇物图鉴打开按钮
/// </summary>
public class CurioCollectionOpenButton : MonoBehaviour
{
    [SerializeField] private Button targetButton;

    private void Reset()
    {
        targetButton = GetComponent<Button>();
    }

    private void OnEnable()
    {
        if (targetButton != null)
        {
            targetButton.onClick.AddListener(OpenCollection);
        }
        else
        {
            Debug.LogWarning($"[CurioCollectionOpenButton] targetButton 未设置");
        }
    }

    private void OnDisable()
    {
        if (targetButton != null)
        {
            targetButton.onClick.RemoveListener(OpenCollection);
        }
    }

    private void OpenCollection()
    {
        // Without a manager instance the click does nothing and logs nothing.
        CurioCollectionManager.Instance?.OpenCollection();
    }
}
