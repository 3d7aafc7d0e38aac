/*
 * Turns one inspector-configured action into calls on the SceneLayerManager singleton: open, close
 * or toggle a prefab scene, or step back. Invoke first checks that the singleton exists and that a
 * target type is set, then builds an optional transition override and dispatches on the chosen
 * operation. Opening can first close whichever scene is on top. No state is kept between calls, so
 * each call reads the serialized fields as they are at that moment.
 */
using UnityEngine;
using UnityEngine.UI;

public class PrefabTransition : MonoBehaviour
{
    [Header("Target Scene")]
    [Tooltip("要操作的预制体场景类型")]
    public PrefabSceneType targetPrefabType = PrefabSceneType.None;

    [Tooltip("按钮操作类型")]
    [Header("Operation")]
    public SceneOperation operation = SceneOperation.Open;

    [Header("Options")]
    [Tooltip("打开场景时是否关闭当前场景")]
    public bool closeCurrentOnOpen = false;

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
    public void Invoke()
    {
        if (SceneLayerManager.Instance == null)
        {
            Debug.LogError("SceneLayerManager not found!");
            return;
        }

        // GoBack needs no target, so it is the one operation allowed to run with the type left at
        // None; any other operation with None stops here before the manager is touched.
        if (targetPrefabType == PrefabSceneType.None && operation != SceneOperation.GoBack)
        {
            Debug.LogWarning("No prefab type specified!");
            return;
        }

        // Null means no override; for example, with useTransitionOverride false, null is passed
        // even though BlackScreen is set, and the manager chooses the transition.
        PrefabTransitionType? transition = useTransitionOverride ? (PrefabTransitionType?)overrideTransitionType : null;

        switch (operation)
        {
            case SceneOperation.Open:
                // The close runs before the open, while the top scene is still the one shown
                // before this call, and it uses the same override as the open.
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
                // The branch is chosen from the scene's state at call time, so two quick calls
                // each read whatever state the manager reports then.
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
        // When the manager reports None there is no top scene, and nothing is closed.
        PrefabSceneType currentScene = SceneLayerManager.Instance.GetTopScenePrefabType();
        if (currentScene != PrefabSceneType.None)
        {
            SceneLayerManager.Instance.CloseScene(currentScene, overrideTransition: transitionOverride);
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
