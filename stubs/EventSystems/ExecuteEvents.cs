// Stand-in for Unity's UnityEngine.EventSystems: ExecuteEvents.
using System;

namespace UnityEngine.EventSystems
{
    public static partial class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } =
            (handler, eventData) => handler.OnPointerClick((PointerEventData)eventData);

        // Calls functor on every component of target that implements T and is enabled on an active
        // GameObject (components that are not Behaviours count as enabled). A handler that throws
        // is logged and the rest still run. Returns whether any handler was found.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor)
            where T : IEventSystemHandler
        {
            if (target == null || !target.activeInHierarchy)
                return false;
            bool found = false;
            foreach (Component component in target.ComponentList.ToArray())
            {
                if (component == null || !(component is T handler))
                    continue;
                if (component is Behaviour behaviour && !behaviour.isActiveAndEnabled)
                    continue;
                found = true;
                try
                {
                    functor(handler, eventData);
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
            return found;
        }
    }
}
