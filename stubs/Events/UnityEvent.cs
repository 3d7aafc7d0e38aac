// Stand-in for Unity's UnityEngine.Events: UnityAction, UnityEventBase, UnityEvent, UnityEvent<T0>.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract partial class UnityEventBase
    {
        // Runtime listeners live outside the event's fields, so Object.Instantiate (which copies
        // fields) gives the copy an event without them, as Unity does.
        private static readonly ConditionalWeakTable<UnityEventBase, List<Delegate>> runtimeListeners =
            new ConditionalWeakTable<UnityEventBase, List<Delegate>>();

        private List<Delegate> listeners => runtimeListeners.GetValue(this, _ => new List<Delegate>());

        // Listeners wired in the Inspector: kept in the event's serialized data, so Instantiate copies
        // them and points them at the copy's own objects.
        private List<PersistentCall> persistentCalls = new List<PersistentCall>();

        internal void AddPersistentCall(Object target, string methodName) =>
            persistentCalls.Add(new PersistentCall { target = target, methodName = methodName });

        // A listener's exception comes out as its own, not wrapped, as from a direct call.
        private protected void InvokePersistentCalls()
        {
            foreach (PersistentCall call in persistentCalls.ToArray())
                if (call.target != null)
                    call.target.GetType().GetMethod(call.methodName, Type.EmptyTypes)?.Invoke(call.target, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        public void RemoveAllListeners() => listeners.Clear();

        private protected void AddDelegate(Delegate call)
        {
            if (call != null)
                listeners.Add(call);
        }

        private protected void RemoveDelegate(Delegate call) => listeners.RemoveAll(d => d.Equals(call));

        // A copy is walked, so listeners added or removed by a listener take effect from the next Invoke.
        private protected Delegate[] Snapshot() => listeners.ToArray();
    }

    [Serializable]
    public partial class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddDelegate(call);

        public void RemoveListener(UnityAction call) => RemoveDelegate(call);

        public void Invoke()
        {
            InvokePersistentCalls();
            foreach (var call in Snapshot())
                ((UnityAction)call)();
        }
    }

    [Serializable]
    public partial class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddDelegate(call);

        public void RemoveListener(UnityAction<T0> call) => RemoveDelegate(call);

        public void Invoke(T0 arg0)
        {
            foreach (var call in Snapshot())
                ((UnityAction<T0>)call)(arg0);
        }
    }

    [Serializable]
    internal sealed class PersistentCall
    {
        public Object target;
        public string methodName;
    }
}
