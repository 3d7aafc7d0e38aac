// Stand-in only (no Unity counterpart): the host-side setters for input, paths and logs.
using System;

namespace UnityEngine
{
    public static partial class Engine
    {
        /// <summary>Raised with each line that Debug writes, and its kind.</summary>
        public static event Action<string, LogType> LogReceived;

        /// <summary>Presses or releases a key; Input sees it from the next frame's start.</summary>
        public static void SetKey(KeyCode key, bool down) => Input.SetPendingKey(key, down);

        /// <summary>Presses or releases a mouse button (0 left, 1 right, 2 middle) from the next frame's start.</summary>
        public static void SetMouseButton(int button, bool down) => Input.SetPendingMouseButton(button, down);

        /// <summary>Moves the mouse (screen pixels, origin bottom left) from the next frame's start.</summary>
        public static void SetMousePosition(Vector3 position) => Input.SetPendingMousePosition(position);

        /// <summary>Points Application.persistentDataPath at the folder, creating it.</summary>
        public static void SetPersistentDataPath(string path) => Application.SetPersistentDataPath(path);

        internal static void RaiseLog(string text, LogType type) => LogReceived?.Invoke(text, type);
    }
}
