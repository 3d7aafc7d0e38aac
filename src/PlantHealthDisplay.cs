/*
 * Pooled UI label that shows a plant's current and maximum health, plus the summed HP of its
 * attached shields, placed over the plant on a canvas. A manager takes it from the pool and calls
 * Bind, which subscribes to the plant's CustomPosition change event, positions the label once and
 * writes the text. LateUpdate then re-reads the values each frame but rewrites the text only when
 * one of them differs from the cached last values. Returning to the pool runs Unbind, which drops
 * the subscription and references before the object is deactivated.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

// 植物血量显示组件，挂载在对象池生成的 UI 预制体上
public class PlantHealthDisplay : MonoBehaviour, IPoolable
{
    [SerializeField] private TextMeshProUGUI healthText;

    private Plant _trackedPlant;
    private Camera _uiCamera;
    private Canvas _canvas;
    private RectTransform _rectTransform;

    // 本地缓存，避免每帧重复刷新相同数据
    private int _lastHealth = -1;
    private int _lastMaxHealth = -1;
    private int _lastShield = -1;

    private void Awake()
    {
        _rectTransform = GetComponent<RectTransform>();
        // Falls back to the first TextMeshProUGUI under this object when none is assigned.
        if (healthText == null)
        {
            healthText = GetComponentInChildren<TextMeshProUGUI>();
        }
    }

    // 绑定目标植物和 UI 引用；必须在 Get 之后立刻调用
    public void Bind(Plant plant, Canvas canvas, Camera uiCamera)
    {
        _trackedPlant = plant;
        _canvas = canvas;
        _uiCamera = uiCamera;
        _lastHealth = -1;
        _lastMaxHealth = -1;
        _lastShield = -1;

        // 订阅位置变化，只在植物移动时更新 UI 坐标
        var posComponent = plant.GetComponent<CustomPosition>();
        if (posComponent != null)
            posComponent.OnPositionChanged += OnPlantPositionChanged;

        // Needed because the event fires only on later moves.
        UpdateUIPosition(plant.transform.position);
        RefreshText();
    }

    // 解除绑定；必须在 Return 之前调用，防止悬空引用
    public void Unbind()
    {
        if (_trackedPlant != null)
        {
            var posComponent = _trackedPlant.GetComponent<CustomPosition>();
            // Must find the same component the handler was added to. Otherwise the pooled label
            // keeps receiving moves of its old plant.
            if (posComponent != null)
                posComponent.OnPositionChanged -= OnPlantPositionChanged;
        }
        _trackedPlant = null;
        _canvas = null;
        _uiCamera = null;
    }

    private void OnPlantPositionChanged(Vector3 worldPos)
    {
        UpdateUIPosition(worldPos);
    }

    private void LateUpdate()
    {
        if (_trackedPlant == null)
            return;

        // 只在血量数据发生变化时更新文字，避免每帧重设文本
        RefreshText();
    }

    private void RefreshText()
    {
        if (_trackedPlant == null || healthText == null)
            return;

        int currentHealth = _trackedPlant.CurrentHealth;
        int maxHealth = _trackedPlant.Health;

        // 计算总护盾值
        int totalShield = 0;
        // A null list or null entries add nothing to the total.
        var shields = _trackedPlant.GetAttachedShields();
        if (shields != null)
        {
            foreach (var shield in shields)
            {
                if (shield != null)
                    totalShield += shield.CurrentHP;
            }
        }

        // 如果所有数值都没变化，直接返回不更新
        if (currentHealth == _lastHealth && maxHealth == _lastMaxHealth && totalShield == _lastShield)
            return;

        _lastHealth = currentHealth;
        _lastMaxHealth = maxHealth;
        _lastShield = totalShield;

        // Example: health 80, max 100 and shield 30 give "80/100" with a green "30" on a second
        // line; with shield 0 only "80/100" is shown.
        if (totalShield > 0)
            healthText.text = $"{currentHealth}/{maxHealth}\n<color=#00FF66>{totalShield}</color>";
        else
            healthText.text = $"{currentHealth}/{maxHealth}";
    }

    // 将世界坐标转换为 Canvas 本地坐标
    private void UpdateUIPosition(Vector3 worldPos)
    {
        if (_canvas == null || _uiCamera == null || _rectTransform == null)
            return;

        // The world point goes to screen pixels through uiCamera, then into the canvas rect's
        // local space. For a ScreenSpaceOverlay canvas that second step needs a null camera.
        Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(_uiCamera, worldPos);
        Vector2 localPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            _canvas.GetComponent<RectTransform>(),
            screenPoint,
            _canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : _uiCamera,
            out localPoint
        );
        _rectTransform.anchoredPosition = localPoint;
    }

    // ---- IPoolable 实现 ----

    public void OnPoolGet()
    {
        gameObject.SetActive(true);
        // Resetting here as well makes a reused label redraw even if Bind gets a plant with the
        // same numbers as before.
        _lastHealth = -1;
        _lastMaxHealth = -1;
        _lastShield = -1;
    }

    public void OnPoolReturn()
    {
        // Unbinding before deactivation keeps a pooled label from reacting to its old plant.
        Unbind();
        gameObject.SetActive(false);
    }

    public void OnPoolDestroy() { }

    public bool CanReturn() => true;
}
