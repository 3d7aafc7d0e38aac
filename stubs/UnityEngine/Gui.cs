// Stand-in for Unity's immediate-mode GUI (UnityEngine.GUI, GUILayout, GUIStyle, GUISkin, Event, ...): holds values, draws
// nothing; buttons take clicks and text fields take typing.
namespace UnityEngine
{
    public enum FontStyle
    {
        Bold = 1,
    }

    public enum TextAnchor
    {
        MiddleLeft = 3,
        MiddleCenter = 4,
    }

    public enum EventType
    {
        MouseDown = 0,
        KeyDown = 4,
        Repaint = 7,
        Layout = 8,
        Used = 12,
    }

    public sealed partial class Event
    {
        /// <summary>A plain holder; hosts may set type, button and keyCode before calling OnGUI.</summary>
        public static Event current { get; set; } = new Event();

        public EventType type { get; set; } = EventType.Layout;
        public int button { get; set; }
        public KeyCode keyCode { get; set; }

        // Where a mouse event happened, in screen pixels with y from the top.
        internal Vector2 position;

        public void Use() => type = EventType.Used;
    }

    public partial class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }
    }

    public partial class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; }

        internal GUIStyleState Copy() => new GUIStyleState { background = background, textColor = textColor };
    }

    public partial class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public GUIStyleState focused { get; set; } = new GUIStyleState();
        public RectOffset border { get; set; } = new RectOffset(0, 0, 0, 0);
        public RectOffset padding { get; set; } = new RectOffset(0, 0, 0, 0);
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            normal = other.normal.Copy();
            hover = other.hover.Copy();
            focused = other.focused.Copy();
            border = new RectOffset(other.border.left, other.border.right, other.border.top, other.border.bottom);
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            richText = other.richText;
        }
    }

    public partial class GUISkin
    {
        public GUIStyle window { get; set; } = new GUIStyle();
        public GUIStyle label { get; set; } = new GUIStyle();
        public GUIStyle button { get; set; } = new GUIStyle();
        public GUIStyle textField { get; set; } = new GUIStyle();
        public GUIStyle scrollView { get; set; } = new GUIStyle();
    }

    public static partial class GUIUtility
    {
        public static int keyboardControl { get; set; }
    }

    public partial class GUI
    {
        public delegate void WindowFunction(int id);

        private static string focusedControl = "";
        // The name given to the next control drawn; it holds for that one control.
        internal static string nextControlName = "";

        // What the host feeds the next GUI pass: the GUILayout control clicked and the characters typed.
        internal static string clickedControl;
        internal static string typedText = "";

        static GUI()
        {
            EngineHooks.Reset += () =>
            {
                focusedControl = nextControlName = typedText = "";
                clickedControl = null;
            };
        }

        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static GUISkin skin { get; set; } = new GUISkin();

        /// <summary>Pressed by a left click inside its rect, the click taken back through GUI.matrix.</summary>
        public static bool Button(Rect position, string text, GUIStyle style)
        {
            Event e = Event.current;
            if (e.type != EventType.MouseDown || e.button != 0) return false;
            Matrix4x4 m = matrix;
            float x = e.position.x - m.m03, y = e.position.y - m.m13;
            float det = m.m00 * m.m11 - m.m01 * m.m10;
            if (!position.Contains(new Vector2((m.m11 * x - m.m01 * y) / det, (m.m00 * y - m.m10 * x) / det))) return false;
            e.Use();
            return true;
        }

        public static void DrawTexture(Rect position, Texture image) { }
        public static void DragWindow(Rect position) { }

        public static void SetNextControlName(string name) => nextControlName = name ?? "";
        public static void FocusControl(string name) => focusedControl = name ?? "";
        public static string GetNameOfFocusedControl() => focusedControl;

        // A click names one control, so the first drawn with that name takes it.
        internal static bool TakeClick(string name)
        {
            if (name.Length == 0 || name != clickedControl) return false;
            clickedControl = null;
            return true;
        }
    }

    public sealed partial class GUILayoutOption
    {
    }

    /// <summary>
    /// Layout calls do nothing; Window runs its function once so the window's own logic still runs. With no
    /// layout there are no rects, so a control is clicked by its label or control name (Engine.ClickGuiControl).
    /// </summary>
    public partial class GUILayout
    {
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, GUIStyle style, params GUILayoutOption[] options)
        {
            func(id);
            return screenRect;
        }

        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }
        public static void FlexibleSpace() { }
        public static void Space(float pixels) { }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.TakeClick(text);
        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) => value;

        /// <summary>A click on the field focuses it; while it has focus, the characters typed are appended.</summary>
        public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            string name = GUI.nextControlName;
            GUI.nextControlName = "";
            if (GUI.TakeClick(name)) GUI.FocusControl(name);
            if (name.Length == 0 || name != GUI.GetNameOfFocusedControl()) return text;
            text += GUI.typedText;
            GUI.typedText = "";
            return text;
        }

        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();
        public static GUILayoutOption MaxHeight(float maxHeight) => new GUILayoutOption();
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption();
        public static GUILayoutOption ExpandHeight(bool expand) => new GUILayoutOption();
    }
}
