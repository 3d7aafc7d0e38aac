/*
 * Acts as a button handler that drives the SceneLayerManager singleton: it opens, closes or
 * toggles a prefab scene chosen in the inspector, or steps back. Awake subscribes OnButtonClick to
 * a Button on the same GameObject, if there is one. A click checks the singleton and the target
 * type, builds an optional transition override and dispatches on the chosen operation. Opening can
 * first close the scene currently on top. Apart from the cached button, nothing is kept between
 * clicks.
 */
using UnityEngine;
using UnityEngine.UI;

public class SceneUIHelper : MonoBehaviour
{
    [Header("Target Scene")]
    [Tooltip("要操作的预制体场景类型")]
    public PrefabSceneType targetPrefabType = PrefabSceneType.None;

    [Header("Operation")]
    [Tooltip("按钮操作类型")]
    public SceneOperation operation = SceneOperation.Open;

    [Header("Options")]
    [Tooltip("打开场景时是否关闭当前场景")]
    public bool closeCurrentOnOpen = false;

    /// <summary>
    /// Cached in Awake; it stays null when the GameObject has no Button component.
    /// </summary>
    private Button button;

    [Header("Transition Override")]
    [Tooltip("覆盖此次操作的过渡动画类型（可选）")]
    public bool useTransitionOverride = false;
    [Tooltip("指定的过渡动画类型")]
    public PrefabTransitionType overrideTransitionType = PrefabTransitionType.BlackScreen;

    public enum SceneOperation
    {
        Open,
        Close,
        Toggle,
        GoBack
    }

    // 这个方法可以绑定到按钮的OnClick事件
    public void OnButtonClick()
    {
        if (SceneLayerManager.Instance == null)
        {
            Debug.LogError("SceneLayerManager not found!");
            return;
        }

        // Only GoBack may run without a target type; any other operation left at None logs a
        // warning and does nothing.
        if (targetPrefabType == PrefabSceneType.None && operation != SceneOperation.GoBack)
        {
            Debug.LogWarning("No prefab type specified!");
            return;
        }

        // Passes the configured type only when the override is enabled, otherwise null, so a
        // BlackScreen value with the flag off has no effect.
        PrefabTransitionType? transition = useTransitionOverride ? (PrefabTransitionType?)overrideTransitionType : null;

        switch (operation)
        {
            case SceneOperation.Open:
                // The top scene is closed first, with the same override, and then the target
                // opens.
                if (closeCurrentOnOpen)
                {
                    CloseCurrentScene(transition);
                }
                SceneLayerManager.Instance.OpenScene(targetPrefabType, overrideTransition: transition);
                break;

            case SceneOperation.Close:
                SceneLayerManager.Instance.CloseScene(targetPrefabType, overrideTransition: transition);
                break;

            case SceneOperation.Toggle:
                // Toggle decides from IsSceneActive at click time: an active scene closes and an
                // inactive one opens.
                if (SceneLayerManager.Instance.IsSceneActive(targetPrefabType))
                {
                    SceneLayerManager.Instance.CloseScene(targetPrefabType, overrideTransition: transition);
                }
                else
                {
                    SceneLayerManager.Instance.OpenScene(targetPrefabType, overrideTransition: transition);
                }
                break;

            case SceneOperation.GoBack:
                SceneLayerManager.Instance.GoBack();
                break;
        }
    }

    private void CloseCurrentScene(PrefabTransitionType? transitionOverride)
    {
        // A result of None means no scene is on top, so the close is skipped.
        PrefabSceneType currentScene = SceneLayerManager.Instance.GetTopScenePrefabType();
        if (currentScene != PrefabSceneType.None)
        {
            SceneLayerManager.Instance.CloseScene(currentScene, overrideTransition: transitionOverride);
        }
    }

    private void Awake()
    {
        // The listener is added in addition to any OnClick entries set in the inspector, so
        // binding OnButtonClick there as well makes each click run it twice.
        button = GetComponent<Button>();
        if (button != null)
        {
            button.onClick.AddListener(OnButtonClick);
        }
    }

    private void CloseCurrentScene()
    {
        PrefabSceneType currentScene = SceneLayerManager.Instance.GetTopScenePrefabType();
        if (currentScene != PrefabSceneType.None)
        {
            SceneLayerManager.Instance.CloseScene(currentScene);
        }
    }
}
