/*
 * Sets this object's SpriteRenderer to the ground sprite chosen by the player's groundGraphicIndex
 * setting. It reads the index from SaveSystem.Instance.playerSettings and asks GroundGraphicsSO
 * for the sprite. The sprite is applied once in Start and again on every GameSettingsChangedEvent.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 地面图形应用器
/// 根据玩家设置自动应用对应的地面图形贴图
/// 挂载在地面六边形网格对象上，自动响应图形设置变化
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
public class GroundGraphicsApplier : MonoBehaviour
{
    [Header("配置")]
    [Tooltip("地面图形配置SO")]
    [SerializeField] private GroundGraphicsSO groundGraphicsConfig;

    private SpriteRenderer spriteRenderer;

    private void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        // 订阅设置变更事件
        EventHandler.GameSettingsChangedEvent += UpdateGroundGraphic;
    }

    /// <summary>
    /// The subscription is made in Awake and removed only here, so the object still reacts to
    /// setting changes while disabled.
    /// </summary>
    private void OnDestroy()
    {
        // 取消订阅，避免内存泄漏
        EventHandler.GameSettingsChangedEvent -= UpdateGroundGraphic;
    }

    private void Start()
    {
        UpdateGroundGraphic();
    }
    private void UpdateGroundGraphic()
    {
        // Each missing piece logs a warning and leaves the current sprite as it is.
        if (groundGraphicsConfig == null)
        {
            Debug.LogWarning($"GroundGraphicsApplier ({gameObject.name}): 地面图形配置SO未设置!");
            return;
        }

        if (SaveSystem.Instance == null || SaveSystem.Instance.playerSettings == null)
        {
            Debug.LogWarning($"GroundGraphicsApplier ({gameObject.name}): SaveSystem或PlayerSettings未初始化!");
            return;
        }

        int graphicIndex = SaveSystem.Instance.playerSettings.groundGraphicIndex;
        Sprite selectedSprite = groundGraphicsConfig.GetGroundGraphicByIndex(graphicIndex);

        // The SO maps unknown indices to a default sprite, so null here means the chosen slot has
        // no sprite assigned.
        if (selectedSprite == null)
        {
            Debug.LogWarning($"GroundGraphicsApplier ({gameObject.name}): 索引 {graphicIndex} 对应的地面图形为空!");
            return;
        }

        spriteRenderer.sprite = selectedSprite;
    }
}
