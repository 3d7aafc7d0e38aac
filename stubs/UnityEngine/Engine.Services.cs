// Stand-in only (no Unity counterpart): the host-side setters for input, GUI input, paths and logs.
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

        /// <summary>Clicks a GUILayout control in the next GUI pass: a button by its label, or a text field by the name GUI.SetNextControlName gave it, which then has focus.</summary>
        public static void ClickGuiControl(string labelOrName) => GUI.clickedControl = labelOrName;

        /// <summary>Types the characters into the GUILayout text field that has focus in the next GUI pass.</summary>
        public static void TypeGuiText(string characters) => GUI.typedText += characters;

        /// <summary>Points Application.persistentDataPath at the folder, creating it.</summary>
        public static void SetPersistentDataPath(string path) => Application.SetPersistentDataPath(path);

        internal static void RaiseLog(string text, LogType type) => LogReceived?.Invoke(text, type);
    }
}
