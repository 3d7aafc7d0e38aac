// Stand-in for Unity's Animator, AnimatorControllerParameter, AnimatorStateInfo, AnimatorUpdateMode and StateMachineBehaviour.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Bool = 4,
        Trigger = 9
    }

    public partial class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
    }

    public enum AnimatorUpdateMode
    {
        UnscaledTime = 2
    }

    public partial struct AnimatorStateInfo
    {
        public int shortNameHash { get; internal set; }
    }

    // Holds the values set on it; no animation is played, but a trigger runs its clip's events (Engine.AddAnimationEvent).
    public partial class Animator : Behaviour
    {
        internal AnimatorControllerParameter[] controllerParameters = new AnimatorControllerParameter[0];
        internal readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        internal readonly List<string> triggers = new List<string>();
        internal string stateName;
        // Events of the clips that each trigger plays, as an animator controller asset holds them.
        internal readonly Dictionary<string, List<(string function, object parameter)>> triggerEvents = new Dictionary<string, List<(string function, object parameter)>>();

        public AnimatorControllerParameter[] parameters => (AnimatorControllerParameter[])controllerParameters.Clone();
        public float speed { get; set; } = 1f;
        public AnimatorUpdateMode updateMode { get; set; }

        public void SetBool(string name, bool value) => bools[name] = value;
        public void SetTrigger(string name)
        {
            if (!triggers.Contains(name)) triggers.Add(name);
            // The clip plays at once and its events call the named methods on this GameObject (as SendMessage).
            if (!isActiveAndEnabled || speed <= 0f || !triggerEvents.TryGetValue(name, out var events)) return;
            foreach (var (function, parameter) in events.ToArray())
                foreach (MonoBehaviour mb in gameObject.GetComponents<MonoBehaviour>())
                    if (mb != null && mb.isActiveAndEnabled) Engine.CallMessage(mb, function, parameter);
        }

        public void Play(string stateName) => this.stateName = stateName;

        public void Rebind()
        {
            bools.Clear();
            triggers.Clear();
            stateName = null;
        }
    }

    public abstract partial class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }
}
