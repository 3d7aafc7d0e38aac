// Stand-in for Unity's UnityEngine input: Input, KeyCode, Touch, TouchPhase.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        BackQuote = 96,
        A = 97,
        D = 100,
        F = 102,
        S = 115,
        W = 119,
        UpArrow = 273,
        DownArrow = 274,
    }

    public enum TouchPhase
    {
        Began = 0,
    }

    public partial struct Touch
    {
        public TouchPhase phase { get; set; }
    }

    /// <summary>
    /// Key and mouse state as fed by Engine.SetKey/SetMouseButton/SetMousePosition. The fed values
    /// are applied at the start of the next frame, so the Down forms hold for exactly one frame.
    /// </summary>
    public static partial class Input
    {
        private static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> heldKeys = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> downKeys = new HashSet<KeyCode>();

        private static readonly HashSet<int> pendingButtons = new HashSet<int>();
        private static readonly HashSet<int> heldButtons = new HashSet<int>();
        private static readonly HashSet<int> downButtons = new HashSet<int>();

        private static Vector3 pendingMousePosition;

        static Input()
        {
            EngineHooks.FrameStart += ApplyPending;
            EngineHooks.Reset += () =>
            {
                foreach (var set in new[] { pendingKeys, heldKeys, downKeys }) set.Clear();
                foreach (var set in new[] { pendingButtons, heldButtons, downButtons }) set.Clear();
                pendingMousePosition = mousePosition = Vector3.zero;
            };
        }

        public static Vector3 mousePosition { get; private set; }

        /// <summary>
        /// Always 0 in this stub, so code that reads touches never runs; Unity's Input.touchCount
        /// gives the number of touches on the screen in the current frame.
        /// </summary>
        public static int touchCount => 0;

        public static Touch GetTouch(int index)
        {
            throw new ArgumentOutOfRangeException(nameof(index), "Index out of bounds: there are no touches.");
        }

        public static bool GetKey(KeyCode key) => heldKeys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => downKeys.Contains(key);

        internal static KeyCode[] KeysDown() => new List<KeyCode>(downKeys).ToArray();

        public static bool GetMouseButton(int button) => heldButtons.Contains(button);
        public static bool GetMouseButtonDown(int button) => downButtons.Contains(button);

        internal static void SetPendingKey(KeyCode key, bool down)
        {
            if (down) pendingKeys.Add(key);
            else pendingKeys.Remove(key);
        }

        internal static void SetPendingMouseButton(int button, bool down)
        {
            if (down) pendingButtons.Add(button);
            else pendingButtons.Remove(button);
        }

        internal static void SetPendingMousePosition(Vector3 position)
        {
            pendingMousePosition = position;
        }

        private static void ApplyPending()
        {
            Apply(pendingKeys, heldKeys, downKeys);
            Apply(pendingButtons, heldButtons, downButtons);
            mousePosition = pendingMousePosition;
        }

        private static void Apply<T>(HashSet<T> pending, HashSet<T> held, HashSet<T> down)
        {
            down.Clear();
            foreach (T item in pending)
                if (!held.Contains(item)) down.Add(item);
            held.Clear();
            held.UnionWith(pending);
        }
    }
}
