/*
 * Shows a hidden panel that announces the player's path. Show fills the tip text, icon and
 * description from a PathSO and an effect name, activates the object, and fades its CanvasGroup
 * from 0 to 1 with DOTween.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

/// <summary>
/// 命途入口菜单 UI 管理器
/// 负责接收事件、设置文案与图标、进行淡入显示
/// </summary>
public class PathEntryMenuUIManager : MonoBehaviour, ISceneLifecycle
{
    [Header("UI 引用")]
    public TMP_Text TMP_Tip;          // 提示文本
    public Image Img_PathIcon;        // 命途图标
    public TMP_Text TMP_Description;  // 命途描述/效果说明

    [Header("动画 / 显示配置")]
    public CanvasGroup canvasGroup;   // 用于淡入淡出
    public float fadeDuration = 0.25f;

    private void Awake()
    {
        if (canvasGroup == null)
        {
            // Falls back to a CanvasGroup on the same object. Without one, the panel still shows
            // but appears instantly with no fade.
            canvasGroup = GetComponent<CanvasGroup>();
        }

        // 初始状态：不可见
        if (canvasGroup != null)
        {
            // Starting transparent and inactive means the first Show always fades in from nothing.
            canvasGroup.alpha = 0f;
        }

        // 初始隐藏
        gameObject.SetActive(false);
    }

    /// <summary>
    /// 事件回调：进入命途入口菜单（显示 UI）
    /// </summary>
    /// <param name="path">选中的命途</param>
    /// <param name="effectName">命途效果名称（用于替换“命途效果”占位）</param>
    public void OnPathEntryMenuRequest(PathSO path, string effectName)
    {
        if (path == null)
        {
            return;
        }

        Show(path, effectName);
    }

    /// <summary>
    /// 显示命途入口菜单 UI
    /// </summary>
    public void Show(PathSO path, string effectName)
    {
        if (path == null) return;

        // 文本内容
        string effect = string.IsNullOrEmpty(effectName) ? "" : effectName;
        // A null or empty effect name becomes "", so the sentence still renders with nothing
        // between the colon and the closing mark.
        TMP_Tip.text = "你为「" + path.PathName + "」命途行者，获得" + path.PathName + "命途效果：" + effect + "！";

        // 命途图标
        Img_PathIcon.sprite = path.PathIcon;
        // The Image is disabled when the path has no icon, rather than showing an empty sprite.
        Img_PathIcon.enabled = path.PathIcon != null;

        // 命途描述：根据效果名称从 TextExplanationManager 中查找解释，
        // 如果找不到，则退回使用路径自身的 PathDescription
        string description = null;
        if (TextExplanationManager.Instance != null)
        {
            description = TextExplanationManager.Instance.GetExplanationForText(effectName);
        }
        // PathDescription is used when TextExplanationManager is absent or has no explanation for
        // effectName. A null PathDescription gives an empty description.
        if (string.IsNullOrEmpty(description))
        {
            description = path.PathDescription ?? "";
        }
        TMP_Description.text = description;

        // 先确保物体是激活状态
        gameObject.SetActive(true);

        // 从 0 淡入到 1
        if (canvasGroup != null)
        {
            // DOKill stops any fade still running from an earlier Show, so calling Show again
            // restarts cleanly from 0. SetUpdate(true) makes the fade ignore Time.timeScale, so it
            // still plays while the game is paused.
            canvasGroup.DOKill();
            canvasGroup.alpha = 0f;
            canvasGroup
                .DOFade(1f, fadeDuration)
                .SetUpdate(true);
        }
    }

    #region ISceneLifecycle 实现（预留生命周期钩子）

    public void OnSceneLoaded() { }
    public void OnSceneReady() { }
    public void OnSceneUnloading() { }
    public void OnSceneResumed() { }
    public void OnScenePaused() { }

    #endregion
}
