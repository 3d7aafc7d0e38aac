// Stand-in glue (no Unity counterpart): sets up what an animator controller or audio asset would hold.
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

        public static AudioClip CreateAudioClip(string name, float length)
        {
            return new AudioClip { name = name, length = length };
        }
    }
}
