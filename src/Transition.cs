/*
 * Lets a scene object request a switch to its configured scene by raising the shared transition
 * event.
 */
using UnityEngine;

public class Transition : MonoBehaviour
{
    [SceneName]
    public string targetScene;
    
    public void translateToTargetScene()
    {
        // 系统动画完成后请求场景切换
        Debug.Log(gameObject.name + "请求切换到场景" + targetScene);
        EventHandler.CallTransitionEvent(targetScene, true, null);
    }
}
