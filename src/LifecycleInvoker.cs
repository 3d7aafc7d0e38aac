/*
 * Coroutine helpers that call the matching ISceneLifecycle method on every component under a
 * scene's root objects or under one prefab root, inactive objects included. The prefab path reuses
 * the scene dispatcher by casting its phase enum.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 生命周期调用器：把场景或 Prefab 的生命周期阶段分发给其下所有 ISceneLifecycle 组件
/// </summary>
public static class LifecycleInvoker
{
    public static IEnumerator InvokeSceneLifecycle(Scene scene, SceneLifecyclePhase phase)
    {
        // An invalid or not-yet-loaded scene ends the coroutine at once, with no frame wait.
        if (!scene.IsValid() || !scene.isLoaded) yield break;

        foreach (GameObject root in scene.GetRootGameObjects())
        {
            Invoke(root, phase);
        }
        // All callbacks run synchronously in the first step; the single yield only makes a caller
        // that yields on this coroutine resume a frame later.
        yield return null;
    }

    public static IEnumerator InvokePrefabLifecycle(GameObject root, PrefabLifecyclePhase phase)
    {
        if (root == null) yield break;

        Invoke(root, (SceneLifecyclePhase)phase);
        yield return null;
    }

    // The two phase enums share their order, so a prefab phase casts to its scene phase.
    private static void Invoke(GameObject root, SceneLifecyclePhase phase)
    {
        foreach (ISceneLifecycle lifecycle in root.GetComponentsInChildren<ISceneLifecycle>(true))
        {
            switch (phase)
            {
                case SceneLifecyclePhase.Loaded: lifecycle.OnSceneLoaded(); break;
                case SceneLifecyclePhase.Ready: lifecycle.OnSceneReady(); break;
                case SceneLifecyclePhase.Unloading: lifecycle.OnSceneUnloading(); break;
                case SceneLifecyclePhase.Resumed: lifecycle.OnSceneResumed(); break;
                case SceneLifecyclePhase.Paused: lifecycle.OnScenePaused(); break;
            }
        }
    }
}
