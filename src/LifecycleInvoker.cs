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
        if (!scene.IsValid() || !scene.isLoaded) yield break;

        foreach (GameObject root in scene.GetRootGameObjects())
        {
            Invoke(root, (int)phase);
        }
        yield return null;
    }

    public static IEnumerator InvokePrefabLifecycle(GameObject root, PrefabLifecyclePhase phase)
    {
        if (root == null) yield break;

        Invoke(root, (int)phase);
        yield return null;
    }

    // The two phase enums share their order, so one index serves both.
    private static void Invoke(GameObject root, int phase)
    {
        foreach (ISceneLifecycle lifecycle in root.GetComponentsInChildren<ISceneLifecycle>(true))
        {
            switch (phase)
            {
                case 0: lifecycle.OnSceneLoaded(); break;
                case 1: lifecycle.OnSceneReady(); break;
                case 2: lifecycle.OnSceneUnloading(); break;
                case 3: lifecycle.OnSceneResumed(); break;
                case 4: lifecycle.OnScenePaused(); break;
            }
        }
    }
}
