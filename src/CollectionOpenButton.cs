/*
 * A UI button that opens one of several collection screens and shows its completion percentage.
 * Which screen depends on the collectionType set in the Inspector. Enabling it subscribes the
 * click handler and refreshes the label, and disabling it unsubscribes. A click goes to the
 * matching manager singleton's OpenCollection, and UpdateProgress asks the same manager for its
 * collection data and formats the percentage. Product has no manager behind it, so clicking only
 * logs a warning and its label stays at 0.0%.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// 通用图鉴打开按钮
/// 支持分类型设置（奇物、事件、祝福、产物、植物）
/// </summary>
public class CollectionOpenButton : MonoBehaviour
{
    /// <summary>
    /// Selects which manager both the click and the progress label use; it is read on every call,
    /// so a change at runtime applies from the next click or refresh.
    /// </summary>
    public enum CollectionType
    {
        Curio,      // 奇物图鉴
        Event,      // 事件图鉴
        Blessing,   // 祝福图鉴
        Product,    // 产物图鉴
        Plant       // 植物图鉴
    }

    [SerializeField] private Button targetButton;
    [SerializeField] private TMP_Text progressText;
    [SerializeField] private CollectionType collectionType;

    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor, so the Button on the
    /// same GameObject is picked up by default.
    /// </summary>
    private void Reset()
    {
        targetButton = GetComponent<Button>();
    }

    /// <summary>
    /// Adding here and removing in OnDisable keeps one subscription per enabled period; without the
    /// removal each re-enable would add another listener and one click would open the collection
    /// several times.
    /// </summary>
    private void OnEnable()
    {
        if (targetButton != null)
        {
            targetButton.onClick.AddListener(OpenCollection);
        }
        else
        {
            Debug.LogWarning($"[CollectionOpenButton] targetButton 未设置");
        }

        UpdateProgress();
    }

    private void OnDisable()
    {
        if (targetButton != null)
        {
            targetButton.onClick.RemoveListener(OpenCollection);
        }
    }

    /// <summary>
    /// Start runs once, after the first OnEnable, so the first activation refreshes the label
    /// twice; later re-enables refresh only through OnEnable.
    /// </summary>
    private void Start()
    {
        UpdateProgress();
    }

    /// <summary>
    /// 打开图鉴
    /// </summary>
    private void OpenCollection()
    {
        // A missing singleton is logged instead of dereferenced.
        switch (collectionType)
        {
            case CollectionType.Curio:
                if (CurioCollectionManager.Instance != null)
                {
                    CurioCollectionManager.Instance.OpenCollection();
                }
                else
                {
                    Debug.LogWarning($"[CollectionOpenButton] CurioCollectionManager.Instance 为空");
                }
                break;

            case CollectionType.Event:
                if (EventCollectionManager.Instance != null)
                {
                    EventCollectionManager.Instance.OpenCollection();
                }
                else
                {
                    Debug.LogWarning($"[CollectionOpenButton] EventCollectionManager.Instance 为空");
                }
                break;

            case CollectionType.Blessing:
                if (BlessingCollectionManager.Instance != null)
                {
                    BlessingCollectionManager.Instance.OpenCollection();
                }
                else
                {
                    Debug.LogWarning($"[CollectionOpenButton] BlessingCollectionManager.Instance 为空");
                }
                break;

            case CollectionType.Plant:
                if (PlantCollectionManager.Instance != null)
                {
                    PlantCollectionManager.Instance.OpenCollection();
                }
                else
                {
                    Debug.LogWarning($"[CollectionOpenButton] PlantCollectionManager.Instance 为空");
                }
                break;

            case CollectionType.Product:
                Debug.LogWarning($"[CollectionOpenButton] Product 图鉴尚未实现");
                break;
        }
    }

    /// <summary>
    /// 更新进度文本
    /// </summary>
    public void UpdateProgress()
    {
        if (progressText == null)
        {
            Debug.LogWarning($"[CollectionOpenButton] progressText 未设置");
            return;
        }

        // Stays 0 for Product, for a missing manager, or when the manager returns null data, so
        // the label then reads 0.0%.
        float progress = 0f;

        switch (collectionType)
        {
            case CollectionType.Curio:
                if (CurioCollectionManager.Instance != null)
                {
                    var data = CurioCollectionManager.Instance.GetCollectionData();
                    progress = data?.GetProgressPercentage() ?? 0f;
                }
                break;

            case CollectionType.Event:
                if (EventCollectionManager.Instance != null)
                {
                    var data = EventCollectionManager.Instance.GetCollectionData();
                    progress = data?.GetProgressPercentage() ?? 0f;
                }
                break;

            case CollectionType.Blessing:
                if (BlessingCollectionManager.Instance != null)
                {
                    var data = BlessingCollectionManager.Instance.GetCollectionData();
                    progress = data?.GetProgressPercentage() ?? 0f;
                }
                break;

            case CollectionType.Plant:
                if (PlantCollectionManager.Instance != null)
                {
                    var data = PlantCollectionManager.Instance.GetCollectionData();
                    progress = data?.GetProgressPercentage() ?? 0f;
                }
                break;
        }

        // F1 keeps one decimal, so 42.857 is shown as 42.9%.
        progressText.text = $"{progress:F1}%";
    }
}
