/*
 * On each left mouse press, turns the cursor into a world point, collects every 2D collider under
 * it, and reports them through EventHandler events. The first instance becomes the static
 * Instance, and any later one destroys its own GameObject.
 */
using UnityEngine;

public class ClickDetectionManager : MonoBehaviour
{
    [SerializeField]
    [Header("检测设置")]
    private Camera mainCamera;

    [SerializeField]
    private float maxRaycastDistance = 100f;

    public static ClickDetectionManager Instance { get; private set; }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        if (mainCamera == null)
        {
            mainCamera = Camera.main;
        }
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            DetectClick();
        }
    }

    private void DetectClick()
    {
        if (mainCamera == null) return;

        Vector3 mouseWorldPos = mainCamera.ScreenToWorldPoint(Input.mousePosition);

        // A zero direction makes this a point query that returns every collider overlapping the
        // cursor, not just the first.
        RaycastHit2D[] hits = Physics2D.RaycastAll(mouseWorldPos, Vector2.zero);

        if (hits.Length == 0)
        {
            // With no hits, only the object event fires, with a null object and the Default layer;
            // the layer event is not raised.
            EventHandler.CallObjectClickedEvent(null, LayerMask.NameToLayer("Default"));
            return;
        }

        // Ordering by hit distance sets the order in which the events fire for each collider.
        System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

        foreach (RaycastHit2D hit in hits)
        {
            GameObject hitObject = hit.collider.gameObject;
            int layer = hitObject.layer;

            // Each hit raises both events, the second carrying the layer's name instead of its
            // index.
            EventHandler.CallObjectClickedEvent(hitObject, layer);

            string layerName = LayerMask.LayerToName(layer);
            EventHandler.CallLayerClickedEvent(hitObject, layerName);
        }
    }

    public void SetCamera(Camera camera)
    {
        mainCamera = camera;
    }

    [DebugCommand("click/info", "显示点击检测信息")]
    public void DebugClickInfo()
    {
        DebugConsole.Instance.Log($"点击检测管理器状态:");
        DebugConsole.Instance.Log($"- 摄像机: {(mainCamera != null ? mainCamera.name : "未设置")}");
        DebugConsole.Instance.Log($"- 最大检测距离: {maxRaycastDistance}");
    }
}
