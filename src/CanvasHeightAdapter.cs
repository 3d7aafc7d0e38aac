/*
 * Sizes a RectTransform to a fixed height, taken from standardResolution.y, and to a width that
 * follows the screen's aspect ratio, in both edit and play mode. OnEnable resolves the target,
 * fixes a non-positive reference height and records the screen size. Update then calls Apply again
 * only when the screen width or height changes.
 */
using UnityEngine;

[ExecuteAlways]
public class CanvasHeightAdapter : MonoBehaviour
{
    public RectTransform target;
    public Vector2 standardResolution = new Vector2(1920, 1080);

    public bool autoUpdateOnResolutionChange = true;

    /// <summary>
    /// Size difference in units below which Apply leaves the rect alone.
    /// </summary>
    private const float EPSILON = 0.5f;
    private int _lastScreenW = -1;
    private int _lastScreenH = -1;

    void OnEnable()
    {
        if (target == null)
        {
            target = GetComponent<RectTransform>();
        }

        ValidateStandardResolution();

        _lastScreenW = Screen.width;
        _lastScreenH = Screen.height;

        Apply();
    }

    void Update()
    {
        if (!autoUpdateOnResolutionChange) return;
        if (_lastScreenW != Screen.width || _lastScreenH != Screen.height)
        {
            _lastScreenW = Screen.width;
            _lastScreenH = Screen.height;
            Apply();
        }
    }

    private void ValidateStandardResolution()
    {
        if (standardResolution.y <= 0f)
        {
            standardResolution.y = 1080f;
            Debug.Log("[CanvasHeightAdapter] standardResolution.y <= 0，已重置为 1080。");
        }
    }

    public void Apply()
    {
        if (target == null) return;

        // A floor of 1 keeps the aspect division finite when the screen reports zero size.
        int w = Mathf.Max(1, Screen.width);
        int h = Mathf.Max(1, Screen.height);
        float targetHeight = standardResolution.y;

        // Example: a 2560×1080 screen with a target height of 1080 gives a width of 2560, and a
        // 1280×1024 screen gives 1.25 × 1080 = 1350.
        float targetWidth = (w / (float)h) * targetHeight;

        if (float.IsNaN(targetWidth) || float.IsInfinity(targetWidth) ||
            float.IsNaN(targetHeight) || float.IsInfinity(targetHeight))
        {
            Debug.Log("[CanvasHeightAdapter] 计算到非法尺寸，已跳过应用。");
            return;
        }

        float curWidth = target.rect.width;
        float curHeight = target.rect.height;

        bool needWidth = Mathf.Abs(curWidth - targetWidth) > EPSILON;
        bool needHeight = Mathf.Abs(curHeight - targetHeight) > EPSILON;

        // Both axes are set together if either one is off by more than 0.5.
        if (!needWidth && !needHeight) return;

        // SetSizeWithCurrentAnchors changes the size relative to the current anchors, so the rect
        // reaches these dimensions whatever its anchor setup.
        target.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, targetWidth);
        target.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, targetHeight);
    }
}
