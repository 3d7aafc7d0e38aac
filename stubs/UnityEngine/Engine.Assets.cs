// Stand-in glue (no Unity counterpart): sets up what an animator controller, an animation clip, a Spine export or an Inspector-wired event would hold.
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Engine
    {
        public static void SetAnimatorParameters(Animator animator, params AnimatorControllerParameter[] parameters)
        {
            animator.controllerParameters = (AnimatorControllerParameter[])parameters.Clone();
        }

        /// <summary>Adds an event to the clip that the trigger plays: SetTrigger then calls function on the Animator's GameObject.</summary>
        public static void AddAnimationEvent(Animator animator, string trigger, string function, object parameter = null)
        {
            if (!animator.triggerEvents.TryGetValue(trigger, out var events)) animator.triggerEvents[trigger] = events = new List<(string, object)>();
            events.Add((function, parameter));
        }

        /// <summary>Gives the exported skeleton its skins, as Spine's export would; the one named "default" is its default skin.</summary>
        public static void SetSkins(Spine.Unity.SkeletonDataAsset asset, params string[] skinNames)
        {
            asset.data.skins.Clear();
            foreach (string name in skinNames) asset.data.skins.Add(new Spine.Skin(name));
            asset.data.DefaultSkin = asset.data.FindSkin("default");
        }

        /// <summary>Wires a public method of target to the event as the Inspector does; a copy made by Instantiate calls the copy's target.</summary>
        public static void AddPersistentListener(Events.UnityEvent unityEvent, Object target, string methodName)
        {
            unityEvent.AddPersistentCall(target, methodName);
        }
    }
}
