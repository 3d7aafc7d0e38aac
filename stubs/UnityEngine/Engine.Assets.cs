// Stand-in glue (no Unity counterpart): sets up what an animator controller or audio asset would hold.
namespace UnityEngine
{
    public static partial class Engine
    {
        public static void SetAnimatorParameters(Animator animator, params AnimatorControllerParameter[] parameters)
        {
            animator.controllerParameters = (AnimatorControllerParameter[])parameters.Clone();
        }

        public static AudioClip CreateAudioClip(string name, float length)
        {
            return new AudioClip { name = name, length = length };
        }
    }
}
