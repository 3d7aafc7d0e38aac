/*
 * Connects a UI button to the blessing collection: the click listener is added in OnEnable and
 * removed in OnDisable, so disabling and re-enabling does not stack duplicates. A click calls
 * OpenCollection on the BlessingCollectionManager singleton.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 祝福图鉴打开按钮
/// 将此脚本附加到UI按钮上，用于打开祝福图鉴
/// </summary>
public class BlessingCollectionOpenButton : MonoBehaviour
{
    [SerializeField] private Button targetButton;
    
    private void Reset()
    {
        // Reset runs in the editor when the component is added or reset, taking the Button from
        // the same GameObject.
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
            Debug.LogWarning("[BlessingCollectionOpenButton] targetButton 未设置");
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
        BlessingCollectionManager.Instance?.OpenCollection();
    }
}
