/*
 * Draws an in-game debug console with Unity's immediate-mode GUI, laid out on a 1920x1080 design
 * and scaled to the real screen through GUI.matrix. A toggle button is always drawn; it switches
 * the cheat mode flag, and the console window is drawn only while that flag is on and its fade
 * alpha is above 0.01. Update advances the fade and the hover animations, and OnGUI draws the
 * button and the window. Inside the window, ConsoleWindowFunc shows the output of the shared
 * DebugConsole singleton, takes typed commands, offers name completion from the registered
 * commands, and steps through a history of past input. Submitted text is echoed, then passed to
 * the singleton to run, and errors are written back into the same output.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DebugConsoleUI : MonoBehaviour
{
    /// <summary>
    /// Only acts while cheat mode is on (see Update). Pressing it also turns cheat mode off, and
    /// OnGUI then stops drawing the window.
    /// </summary>
    public KeyCode toggleKey = KeyCode.BackQuote;
    /// <summary>
    /// The window draws at most this many of the newest output lines. The console may hold more
    /// than this.
    /// </summary>
    public int maxOutputLines = 200;
    /// <summary>
    /// Sets visible in Awake. The window still stays hidden until the toggle button turns cheat
    /// mode on.
    /// </summary>
    public bool startHidden = false;

    private bool visible;
    /// <summary>
    /// The main gate for the window. OnGUI returns right after the toggle button while this is
    /// false, whatever visible says.
    /// </summary>
    private bool cheatModeEnabled = false;
    private string input = "";
    private Vector2 scroll;
    private List<string> history = new List<string>();
    /// <summary>
    /// This is -1 when not browsing history. 0 is the newest entry, and higher values step back
    /// toward older ones.
    /// </summary>
    private int historyIndex = -1;

    private DebugConsole console;

    // 基准分辨率（1920x1080）
    private const float BASE_WIDTH = 1920f;
    private const float BASE_HEIGHT = 1080f;
    
    // UI位置和大小（基于1920x1080设计）
    private Rect baseWindowRect = new Rect(360, 140, 1200, 700);
    /// <summary>
    /// These scaled copies are recomputed every frame. Drawing and hit tests use the base rects
    /// instead, because GUI.matrix already applies the scale.
    /// </summary>
    private Rect windowRect;
    
    private Rect toggleButtonRect;
    private Rect baseToggleButtonRect = new Rect(30, 960, 220, 70);
    
    private List<string> suggestions = new List<string>();
    /// <summary>
    /// This is -1 when there is no selection. It is kept between rebuilds while it is still in
    /// range, and otherwise reset to 0.
    /// </summary>
    private int suggestionIndex = -1;
    private bool suggestionsVisible;
    private const int maxSuggestionCount = 10;
    
    private float uiScale = 1f;
    /// <summary>
    /// The TextField is registered under this name so the Return check and the FocusControl calls
    /// can find the input box.
    /// </summary>
    private const string InputControlName = "调试输入";
    
    // 样式缓存
    private GUIStyle windowStyle, headerStyle, buttonStyle, buttonActiveStyle, toggleButtonStyle;
    private GUIStyle inputStyle, outputStyle, suggestionStyle, suggestionSelectedStyle;
    private GUIStyle scrollViewStyle, labelStyle;
    private bool stylesInitialized;
    
    // 动画和视觉效果
    private float windowAlpha = 0f;
    /// <summary>
    /// Update overwrites this every frame from visible, so windowAlpha eases toward 0 or 1.
    /// </summary>
    private float targetAlpha = 0f;
    /// <summary>
    /// Goes from 0 to 1 as the mouse stays over the toggle button. DrawToggleButton uses it to
    /// brighten the button's tint.
    /// </summary>
    private float toggleButtonHover = 0f;
    private Matrix4x4 scaledMatrix = Matrix4x4.identity;
    
    // 输出选项
    private bool autoScroll = true;
    private bool wordWrap = true;
    private bool showTimestamp = false;
    private int fontSize = 13;

    void Awake()
    {
        console = Singleton<DebugConsole>.Instance;
        visible = !startHidden;
        UpdateUIScale();
    }

    void Update()
    {
        if (Input.GetKeyDown(toggleKey) && cheatModeEnabled)
        {
            visible = !visible;
            cheatModeEnabled = false;
            if (visible)
            {
                targetAlpha = 1f;
            }
        }

        // 更新动画
        targetAlpha = visible ? 1f : 0f;
        // Eases windowAlpha toward its target. At 60 fps the factor is about 0.2, so each frame
        // closes roughly a fifth of the remaining gap.
        windowAlpha = Mathf.Lerp(windowAlpha, targetAlpha, Time.deltaTime * 12f);
        
        
        // 更新UI缩放
        UpdateUIScale();
        
        // 检测鼠标悬停
        Vector2 mousePos = GetScaledMousePosition();
        // The mouse is first mapped into design coordinates, so it can be tested against the
        // unscaled rect.
        bool isHoveringToggle = baseToggleButtonRect.Contains(mousePos);
        toggleButtonHover = Mathf.Lerp(toggleButtonHover, isHoveringToggle ? 1f : 0f, Time.deltaTime * 10f);
    }

    /// <summary>
    /// Recomputed every frame so a change in resolution or window size is picked up without any
    /// event.
    /// </summary>
    void UpdateUIScale()
    {
        // 计算当前分辨率相对于基准分辨率的缩放比例
        // 保持宽高比，使用较小的缩放比例确保UI完全显示
        float scaleX = Screen.width / BASE_WIDTH;
        float scaleY = Screen.height / BASE_HEIGHT;
        // Using the smaller factor keeps the 16:9 design inside the screen. For example, 1280x720
        // gives min(0.667, 0.667) = 0.667, while 2560x1080 gives min(1.333, 1.0) = 1.0.
        uiScale = Mathf.Min(scaleX, scaleY); // 使用较小值以保持宽高比
        
        // 缩放窗口位置和大小
        windowRect = ScaleRect(baseWindowRect);
        toggleButtonRect = ScaleRect(baseToggleButtonRect);
        
        // 创建缩放矩阵
        scaledMatrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(uiScale, uiScale, 1f));
    }
    
    Rect ScaleRect(Rect baseRect)
    {
        return new Rect(
            baseRect.x * uiScale,
            baseRect.y * uiScale,
            baseRect.width * uiScale,
            baseRect.height * uiScale
        );
    }
    
    /// <summary>
    /// Input.mousePosition has its origin at the bottom left, but IMGUI measures from the top left,
    /// so y is flipped before dividing by the scale. For example, on a 960x540 screen (scale 0.5),
    /// a mouse at (100, 500) becomes (200, 80).
    /// </summary>
    Vector2 GetScaledMousePosition()
    {
        // 将鼠标位置转换到基准坐标系
        float mouseX = Input.mousePosition.x / uiScale;
        float mouseY = (Screen.height - Input.mousePosition.y) / uiScale;
        return new Vector2(mouseX, mouseY);
    }

    /// <summary>
    /// The scale matrix is set before any drawing and is restored on both exit paths, so other
    /// OnGUI handlers see an unscaled matrix.
    /// </summary>
    void OnGUI()
    {
        // 缓存原始矩阵
        Matrix4x4 originalMatrix = GUI.matrix;
        
        // 设置UI缩放矩阵
        GUI.matrix = scaledMatrix;
        
        // Must run inside OnGUI, because GUI.skin is only usable there. The stylesInitialized flag
        // makes every call after the first do nothing.
        InitializeStyles();
        DrawToggleButton();

        if (!cheatModeEnabled)
        {
            GUI.matrix = originalMatrix;
            return;
        }

        // 检测点击窗口外部，失去焦点
        Event evt = Event.current;
        // A left click outside the window clears keyboard focus. Because ConsoleWindowFunc only
        // refocuses the input while some control is focused, the input then stays unfocused until
        // it is clicked again.
        if (evt.type == EventType.MouseDown && evt.button == 0)
        {
            Vector2 mousePos = GetScaledMousePosition();
            if (!baseWindowRect.Contains(mousePos))
            {
                GUIUtility.keyboardControl = 0;
            }
        }

        // 绘制透明度动画的窗口
        if (windowAlpha > 0.01f)
        {
            Color oldColor = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, windowAlpha);
            
            // The window id must stay the same from frame to frame. The returned rect is written
            // back, so any dragging done by GUI.DragWindow is kept.
            baseWindowRect = GUILayout.Window(123456, baseWindowRect, ConsoleWindowFunc, "", windowStyle);
            
            GUI.color = oldColor;
        }
        
        // 恢复原始矩阵
        GUI.matrix = originalMatrix;
    }

    /// <summary>
    /// Builds every cached style once. Each background is a 2x2 texture filled with one solid
    /// colour.
    /// </summary>
    void InitializeStyles()
    {
        if (stylesInitialized) return;
        stylesInitialized = true;

        // 窗口样式
        windowStyle = new GUIStyle(GUI.skin.window);
        Texture2D windowBg = MakeTexture(2, 2, new Color(0.05f, 0.08f, 0.12f, 0.95f));
        windowStyle.normal.background = windowBg;
        windowStyle.border = new RectOffset(3, 3, 3, 3);
        windowStyle.padding = new RectOffset(15, 15, 25, 15);

        // 标题样式
        headerStyle = new GUIStyle(GUI.skin.label);
        headerStyle.fontSize = 20;
        headerStyle.fontStyle = FontStyle.Bold;
        headerStyle.normal.textColor = new Color(0.3f, 0.95f, 1f, 1f);  // 青蓝色
        headerStyle.alignment = TextAnchor.MiddleLeft;

        // 标签样式（小标签）
        labelStyle = new GUIStyle(GUI.skin.label);
        labelStyle.fontSize = 12;
        labelStyle.normal.textColor = new Color(0.7f, 0.8f, 0.9f, 1f);
        labelStyle.alignment = TextAnchor.MiddleLeft;

        // 按钮样式
        buttonStyle = new GUIStyle(GUI.skin.button);
        buttonStyle.fontSize = 14;
        buttonStyle.fontStyle = FontStyle.Bold;
        Texture2D btnNormal = MakeTexture(2, 2, new Color(0.15f, 0.25f, 0.35f, 0.9f));
        Texture2D btnHover = MakeTexture(2, 2, new Color(0.25f, 0.4f, 0.55f, 1f));
        buttonStyle.normal.background = btnNormal;
        buttonStyle.hover.background = btnHover;
        buttonStyle.normal.textColor = new Color(0.8f, 0.95f, 1f, 1f);
        buttonStyle.padding = new RectOffset(10, 10, 8, 8);

        // 活跃按钮样式
        buttonActiveStyle = new GUIStyle(buttonStyle);
        Texture2D btnActive = MakeTexture(2, 2, new Color(0.6f, 0.85f, 0.95f, 1f));
        buttonActiveStyle.normal.background = btnActive;
        buttonActiveStyle.hover.background = btnActive;
        buttonActiveStyle.normal.textColor = new Color(1f, 1f, 1f, 1f);

        // 切换按钮样式
        toggleButtonStyle = new GUIStyle(GUI.skin.button);
        toggleButtonStyle.fontSize = 16;
        toggleButtonStyle.fontStyle = FontStyle.Bold;
        toggleButtonStyle.alignment = TextAnchor.MiddleCenter;
        Texture2D toggleBtnNormal = MakeTexture(2, 2, new Color(0.1f, 0.15f, 0.2f, 0.85f));
        toggleButtonStyle.normal.background = toggleBtnNormal;
        toggleButtonStyle.hover.background = toggleBtnNormal;
        toggleButtonStyle.normal.textColor = new Color(0.85f, 0.9f, 0.95f, 1f);

        // 输入框样式
        inputStyle = new GUIStyle(GUI.skin.textField);
        inputStyle.fontSize = 16;
        Texture2D inputBg = MakeTexture(2, 2, new Color(0.08f, 0.12f, 0.18f, 0.95f));
        inputStyle.normal.background = inputBg;
        inputStyle.focused.background = inputBg;
        inputStyle.normal.textColor = new Color(0.9f, 1f, 0.95f, 1f);
        inputStyle.focused.textColor = new Color(0.9f, 1f, 0.95f, 1f);
        inputStyle.padding = new RectOffset(10, 10, 8, 8);

        // 输出样式
        UpdateOutputStyle();

        // 滚动视图样式
        scrollViewStyle = new GUIStyle(GUI.skin.scrollView);
        Texture2D scrollBg = MakeTexture(2, 2, new Color(0.03f, 0.05f, 0.08f, 0.8f));
        scrollViewStyle.normal.background = scrollBg;

        // 建议样式
        suggestionStyle = new GUIStyle(GUI.skin.button);
        suggestionStyle.fontSize = 13;
        suggestionStyle.alignment = TextAnchor.MiddleLeft;
        Texture2D sugNormal = MakeTexture(2, 2, new Color(0.12f, 0.18f, 0.25f, 0.85f));
        Texture2D sugHover = MakeTexture(2, 2, new Color(0.16f, 0.24f, 0.32f, 0.95f));
        suggestionStyle.normal.background = sugNormal;
        suggestionStyle.hover.background = sugHover;
        suggestionStyle.normal.textColor = new Color(0.75f, 0.85f, 0.95f, 1f);
        suggestionStyle.padding = new RectOffset(10, 10, 6, 6);

        // 选中的建议样式
        suggestionSelectedStyle = new GUIStyle(suggestionStyle);
        Texture2D sugSelected = MakeTexture(2, 2, new Color(0.15f, 0.4f, 0.5f, 0.9f));
        suggestionSelectedStyle.normal.background = sugSelected;
        suggestionSelectedStyle.hover.background = sugSelected;
        suggestionSelectedStyle.normal.textColor = new Color(0.85f, 0.95f, 1f, 1f);
    }
    
    /// <summary>
    /// Rebuilt whenever fontSize or wordWrap changes, since the output style stores both. richText
    /// must be on so that the &lt;color&gt; tags in lines are rendered and not shown as text.
    /// </summary>
    void UpdateOutputStyle()
    {
        outputStyle = new GUIStyle(GUI.skin.label);
        outputStyle.fontSize = fontSize;
        outputStyle.normal.textColor = new Color(0.85f, 0.9f, 0.85f, 1f);
        outputStyle.wordWrap = wordWrap;
        outputStyle.richText = true;
    }

    void DrawToggleButton()
    {
        // 切换按钮永远显示
        string buttonText = cheatModeEnabled ? "作弊模式：开启" : "作弊模式：关闭";
        
        Color originalColor = GUI.color;
        // Both tints grow with hover. For example, with cheat mode off and hover at 1, each RGB
        // channel becomes 0.65 and alpha becomes 0.9.
        Color btnColor = cheatModeEnabled 
            ? new Color(0.3f + toggleButtonHover * 0.2f, 0.95f, 1f, 0.85f + toggleButtonHover * 0.15f)
            : new Color(0.5f + toggleButtonHover * 0.15f, 0.5f + toggleButtonHover * 0.15f, 0.5f + toggleButtonHover * 0.15f, 0.7f + toggleButtonHover * 0.2f);
        GUI.color = btnColor;
        
        if (GUI.Button(baseToggleButtonRect, buttonText, toggleButtonStyle))
        {
            cheatModeEnabled = !cheatModeEnabled;
            // Turning cheat mode off zeroes the alpha at once, so the window vanishes with no
            // fade. Turning it on fades the window in from its current alpha.
            if (!cheatModeEnabled)
            {
                visible = false;
                windowAlpha = 0f;
                targetAlpha = 0f;
            }
            else
            {
                visible = true;
                targetAlpha = 1f;
            }
        }
        
        GUI.color = originalColor;
        
        // 添加发光边框效果
        if (cheatModeEnabled)
        {
            // Grows the button rect by 2 on every side, so the border sits just outside the
            // button.
            Rect glowRect = new Rect(
                baseToggleButtonRect.x - 2,
                baseToggleButtonRect.y - 2,
                baseToggleButtonRect.width + 4,
                baseToggleButtonRect.height + 4
            );
            // Pulses the alpha between 0.1 and 0.3, with a period of π seconds.
            float glowIntensity = 0.2f + Mathf.Sin(Time.time * 2f) * 0.1f;
            DrawGlowBorder(glowRect, new Color(0.3f, 0.95f, 1f, glowIntensity));
        }
    }

    /// <summary>
    /// Runs once for each GUI event while the window is shown. The suggestion list is rebuilt, and
    /// the keyboard is handled, inside this call.
    /// </summary>
    void ConsoleWindowFunc(int id)
    {
        GUILayout.BeginVertical();
        
        // 标题栏
        GUILayout.BeginHorizontal();
        GUILayout.Label("⚡ DEBUG CONSOLE", headerStyle);
        GUILayout.FlexibleSpace();

        if (GUILayout.Button("清空", buttonStyle, GUILayout.Width(70), GUILayout.Height(28)))
        {
            ClearOutput();
        }

        if (GUILayout.Button("帮助", buttonStyle, GUILayout.Width(70), GUILayout.Height(28)))
        {
            ShowHelp();
        }

        if (GUILayout.Button("扫描", buttonStyle, GUILayout.Width(70), GUILayout.Height(28)))
        {
            console.ScanAndRegisterAllCommands();
            console.Log("<color=#55FF88>✓ 命令扫描完成</color>");
        }

        if (GUILayout.Button("设置", buttonStyle, GUILayout.Width(70), GUILayout.Height(28)))
        {
            ShowSettings();
        }

        // Clearing cheatModeEnabled is enough to close the window, because OnGUI stops drawing it
        // on the next pass.
        if (GUILayout.Button("✕", buttonStyle, GUILayout.Width(35), GUILayout.Height(28)))
        {
            visible = false;
            cheatModeEnabled = false;
        }
        
        GUILayout.EndHorizontal();
        GUILayout.Space(8);

        // 第二排：显示选项
        GUILayout.BeginHorizontal();
        
        // The style is chosen from the value before this click, so a change shows its new look on
        // the next pass.
        autoScroll = GUILayout.Toggle(autoScroll, " 自动滚动", autoScroll ? buttonActiveStyle : buttonStyle);
        
        showTimestamp = GUILayout.Toggle(showTimestamp, " 时间戳", showTimestamp ? buttonActiveStyle : buttonStyle);
        
        bool prevWordWrap = wordWrap;
        wordWrap = GUILayout.Toggle(wordWrap, " 自动换行", wordWrap ? buttonActiveStyle : buttonStyle);
        // The style is rebuilt only on a real change, so a new GUIStyle is not made on every
        // event.
        if (prevWordWrap != wordWrap)
        {
            UpdateOutputStyle();
        }
        
        GUILayout.Space(10);
        GUILayout.Label("字体:", labelStyle, GUILayout.Width(40));
        if (GUILayout.Button("-", buttonStyle, GUILayout.Width(30), GUILayout.Height(24)))
        {
            // Font size is kept between 10 and 20 inclusive.
            fontSize = Mathf.Max(10, fontSize - 1);
            UpdateOutputStyle();
        }
        GUILayout.Label(fontSize.ToString(), labelStyle, GUILayout.Width(25));
        if (GUILayout.Button("+", buttonStyle, GUILayout.Width(30), GUILayout.Height(24)))
        {
            fontSize = Mathf.Min(20, fontSize + 1);
            UpdateOutputStyle();
        }
        
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
        GUILayout.Space(8);

        // 输出区域
        var outputEnumerable = console.GetOutputLines();
        GUILayout.BeginVertical(scrollViewStyle, GUILayout.ExpandHeight(true));
        scroll = GUILayout.BeginScrollView(scroll, GUILayout.ExpandHeight(true));
        
        if (outputEnumerable != null)
        {
            var outputList = outputEnumerable.ToList();
            if (outputList.Count > 0)
            {
                // Shows only the newest lines. For example, with 350 lines and maxOutputLines at
                // 200, drawing starts at index 150.
                int startIndex = Mathf.Max(0, outputList.Count - maxOutputLines);
                for (int i = startIndex; i < outputList.Count; i++)
                {
                    if (!string.IsNullOrEmpty(outputList[i]))
                    {
                        // 添加时间戳
                        string displayText = outputList[i];
                        if (showTimestamp)
                        {
                            // The stamp is the current clock at draw time, so every line shows the
                            // same time, and that time moves forward on each repaint.
                            displayText = $"<color=#666666>[{DateTime.Now:HH:mm:ss}]</color> {displayText}";
                        }
                        
                        // 彩色显示
                        string coloredLine = FormatOutputLine(displayText);
                        GUILayout.Label(coloredLine, outputStyle);
                    }
                }
                
                // Sets the scroll far past the end on every repaint, and the scroll view clamps it
                // to the bottom. While autoScroll is on, this pins the view there.
                if (autoScroll && Event.current.type == EventType.Repaint)
                {
                    scroll.y = float.MaxValue;
                }
            }
            else
            {
                GUILayout.Label("<color=#888888>控制台已准备就绪，输入命令并按回车执行...</color>", outputStyle);
            }
        }
        else
        {
            GUILayout.Label("<color=#888888>控制台已准备就绪，输入命令并按回车执行...</color>", outputStyle);
            GUILayout.Label("<color=#FFAA55>提示: 输入命令后按回车键执行</color>", outputStyle);
            GUILayout.Label("<color=#888888>点击'扫描'按钮可以扫描所有可用命令</color>", outputStyle);
        }
        
        GUILayout.EndScrollView();
        GUILayout.EndVertical();

        GUILayout.Space(8);

        // 输入区
        GUILayout.BeginHorizontal();
        GUILayout.Label("►", headerStyle, GUILayout.Width(25));
        GUI.SetNextControlName(InputControlName);
        // HandleKeyboardInput, further down, inspects the same event after this TextField has
        // handled it.
        input = GUILayout.TextField(input, inputStyle, GUILayout.ExpandWidth(true), GUILayout.Height(35));
        
        if (GUILayout.Button("执行", buttonStyle, GUILayout.Width(100), GUILayout.Height(35)))
        {
            SubmitInput();
        }
        GUILayout.EndHorizontal();

        // 自动补全提示
        UpdateSuggestions();
        
        if (suggestionsVisible && suggestions.Count > 0)
        {
            GUILayout.Space(5);
            GUILayout.BeginVertical(scrollViewStyle, GUILayout.MaxHeight(280));
            // The scroll position is always passed as zero, so this list never keeps a scroll
            // offset. Capping the rows at maxSuggestionCount keeps them mostly within the height
            // limit.
            GUILayout.BeginScrollView(Vector2.zero, GUILayout.MaxHeight(280));
            
            int display = Math.Min(suggestions.Count, maxSuggestionCount);
            for(int i=0;i<display;i++)
            {
                bool isSelected = i == suggestionIndex;
                GUIStyle style = isSelected ? suggestionSelectedStyle : suggestionStyle;
                string text = isSelected ? "  ► " + suggestions[i] : "    " + suggestions[i];
                
                if (GUILayout.Button(text, style, GUILayout.Height(28)))
                {
                    ApplySuggestion(i);
                }
            }
            
            if (suggestions.Count > maxSuggestionCount)
            {
                GUILayout.Space(5);
                GUILayout.Label($"<color=#888888>... 还有 {suggestions.Count - maxSuggestionCount} 项候选</color>", outputStyle);
            }
            
            GUILayout.EndScrollView();
            GUILayout.EndVertical();
        }
        
        // 处理键盘输入
        HandleKeyboardInput();
        
        // 保持输入框焦点
        if (visible && GUIUtility.keyboardControl != 0)
        {
            GUI.FocusControl(InputControlName);
        }
        
        GUILayout.EndVertical();
        // Only the top 25 units, which match the window's top padding, act as the drag handle. The
        // very wide width covers any window size.
        GUI.DragWindow(new Rect(0, 0, 10000, 25));
    }
    
    /// <summary>
    /// Handles only KeyDown. Each key that is handled calls e.Use(), so later controls do not act
    /// on it again.
    /// </summary>
    void HandleKeyboardInput()
    {
        Event e = Event.current;
        if (e.type != EventType.KeyDown) return;

        // Return submits only when the named input field has focus, so pressing Return on another
        // control does not submit the command.
        if (e.keyCode == KeyCode.Return && GUI.GetNameOfFocusedControl() == InputControlName)
        {
            SubmitInput();
            e.Use();
            return;
        }

        if (e.keyCode == KeyCode.Tab && suggestionsVisible && suggestions.Count > 0)
        {
            if (suggestionIndex < 0) suggestionIndex = 0;
            ApplySuggestion(suggestionIndex);
            e.Use();
            return;
        }

        if (e.keyCode == KeyCode.UpArrow)
        {
            if (suggestionsVisible && suggestions.Count > 0)
            {
                // Moves up through the list and wraps around. For example, with 3 suggestions,
                // pressing Up at index 0 moves to index 2.
                suggestionIndex = (suggestionIndex - 1 + suggestions.Count) % suggestions.Count;
            }
            else if (history.Count > 0)
            {
                // Moves toward older entries and stops at the oldest one. Index 0 maps to the last
                // item in the list, which is the newest.
                historyIndex = Mathf.Clamp(historyIndex + 1, 0, history.Count - 1);
                input = history[history.Count - 1 - historyIndex];
                // The recalled text may match commands. If it does, the next arrow keys cycle
                // through suggestions instead of history.
                UpdateSuggestionsImmediate();
            }
            e.Use();
            return;
        }

        if (e.keyCode == KeyCode.DownArrow)
        {
            if (suggestionsVisible && suggestions.Count > 0)
            {
                suggestionIndex = (suggestionIndex + 1) % suggestions.Count;
            }
            else if (history.Count > 0)
            {
                historyIndex = Mathf.Clamp(historyIndex - 1, -1, history.Count - 1);
                // Stepping below the newest entry brings historyIndex back to -1 and empties the
                // input.
                input = historyIndex == -1 ? "" : history[history.Count - 1 - historyIndex];
                UpdateSuggestionsImmediate();
            }
            e.Use();
            return;
        }

        if (e.keyCode == KeyCode.Escape)
        {
            cheatModeEnabled = false;
            visible = false;
            e.Use();
            return;
        }
    }

    // 自动补全逻辑
    void UpdateSuggestions()
    {
        string trimmed = input.TrimStart();
        string token = trimmed;
        int spaceIndex = trimmed.IndexOf(' ');
        if (spaceIndex >= 0) token = trimmed.Substring(0, spaceIndex);

        if (string.IsNullOrEmpty(token))
        {
            suggestionsVisible = false;
            suggestions.Clear();
            suggestionIndex = -1;
            return;
        }

        var commandsEnumerable = console.GetAllCommands();
        
        if (commandsEnumerable == null)
        {
            suggestionsVisible = false;
            suggestions.Clear();
            suggestionIndex = -1;
            return;
        }

        var commands = commandsEnumerable.ToList();
        var matches = new List<string>();
        
        foreach (var cmd in commands)
        {
            if (cmd == null || string.IsNullOrEmpty(cmd.Name))
                continue;
                
            // The IndexOf test also covers every StartsWith case, so a command matches when its
            // name contains the word anywhere, ignoring case. For example, "sp" matches both
            // "spawn" and "despawn".
            if (cmd.Name.StartsWith(token, StringComparison.OrdinalIgnoreCase) ||
                cmd.Name.IndexOf(token, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                matches.Add(cmd.Name);
            }
        }
        
        matches.Sort(StringComparer.OrdinalIgnoreCase);
        // The list is replaced, not changed in place. This also drops suggestions for commands
        // that have since been unregistered.
        this.suggestions = matches;
        suggestionsVisible = suggestions.Count > 0;

        if (suggestionsVisible)
        {
            if (suggestionIndex < 0 || suggestionIndex >= suggestions.Count)
            {
                suggestionIndex = 0;
            }
        }
        else
        {
            suggestionIndex = -1;
        }
    }

    void UpdateSuggestionsImmediate()
    {
        UpdateSuggestions();
    }

    /// <summary>
    /// Replaces the first word and keeps any leading whitespace and everything after the first
    /// space. For example, "  sp 10 20" becomes "  spawn 10 20", and "sp" becomes "spawn " with a
    /// trailing space ready for arguments.
    /// </summary>
    void ApplySuggestion(int index)
    {
        if (index < 0 || index >= suggestions.Count) return;
        string token = suggestions[index];

        var original = input ?? "";
        int leadWs = 0;
        while (leadWs < original.Length && char.IsWhiteSpace(original[leadWs])) leadWs++;
        string lead = original.Substring(0, leadWs);
        string body = original.Substring(leadWs);

        int sp = body.IndexOf(' ');
        if (sp >= 0)
        {
            string rest = body.Substring(sp + 1);
            input = lead + token + " " + rest;
        }
        else
        {
            input = lead + token + " ";
        }

        historyIndex = -1;
        // The next pass of UpdateSuggestions recomputes the list from the new input, so this only
        // hides it until then.
        suggestionsVisible = false;
        suggestionIndex = -1;
        GUI.FocusControl(InputControlName);
    }

    void SubmitInput()
    {
        // Input that is only whitespace is cleared and is not stored or run.
        if (string.IsNullOrWhiteSpace(input))
        {
            input = "";
            return;
        }

        string userInput = input;

        // 记录历史
        history.Add(input);
        // History keeps at most 200 entries, and the oldest one is dropped first.
        if (history.Count > 200)
        {
            history.RemoveAt(0);
        }
        historyIndex = -1;

        // 显示用户输入
        console.Log("> " + userInput);

        try
        {
            // Any exception from the command is caught and logged both into the console and into
            // Unity's log. The input is still cleared afterwards.
            console.ExecuteCommandString(userInput);
            
            // 执行后自动滚动到底部
            if (autoScroll)
            {
                StartCoroutine(ScrollToBottomNextFrame());
            }
        }
        catch (Exception ex)
        {
            console.Log("<color=#FF5555>执行错误: " + ex.Message + "</color>");
            Debug.LogError($"Console command error: {ex}");
        }

        input = "";
        suggestionsVisible = false;
        suggestionIndex = -1;
        GUI.FocusControl(InputControlName);
    }
    
    /// <summary>
    /// Waits one frame, so the lines produced by the command have been laid out before the view
    /// jumps to the bottom.
    /// </summary>
    IEnumerator ScrollToBottomNextFrame()
    {
        yield return null;
        scroll.y = float.MaxValue;
    }

    /// <summary>
    /// Looks up a public method named ClearOutput, or else Clear, and calls it with no arguments.
    /// If neither exists, nothing is removed. If the lookup is ambiguous, or the method needs
    /// arguments, the exception is caught and logged as a warning.
    /// </summary>
    void ClearOutput()
    {
        // 通过反射清空输出
        try
        {
            var method = console.GetType().GetMethod("ClearOutput") ?? console.GetType().GetMethod("Clear");
            if (method != null)
            {
                method.Invoke(console, null);
            }
        }
        catch (Exception ex)
        {
            Debug.LogWarning("无法清空控制台: " + ex.Message);
        }
        
        // The banner is written even when nothing was cleared.
        console.Log("<color=#3FF5FF>━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━</color>");
        console.Log("<color=#3FF5FF>[控制台已清空]</color>");
        console.Log("<color=#3FF5FF>━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━</color>");
        
        if (autoScroll)
        {
            scroll.y = float.MaxValue;
        }
    }

    /// <summary>
    /// Logs each registered command with its Name and Description. Null entries are skipped.
    /// </summary>
    void ShowHelp()
    {
        console.Log("<color=#3FF5FF>━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━</color>");
        console.Log("<color=#3FF5FF>已注册的命令列表：</color>");
        
        var commandsEnumerable = console.GetAllCommands();
        if (commandsEnumerable != null)
        {
            var commandsList = commandsEnumerable.ToList();
            if (commandsList.Count > 0)
            {
                foreach (var cmd in commandsList)
                {
                    if (cmd != null)
                    {
                        console.Log("<color=#5FD5FF> ► " + cmd.Name + "</color> <color=#888888>: " + cmd.Description + "</color>");
                    }
                }
            }
            else
            {
                console.Log("<color=#FFAA55>暂无已注册的命令</color>");
            }
        }
        else
        {
            console.Log("<color=#FFAA55>暂无已注册的命令</color>");
        }
        
        console.Log("<color=#3FF5FF>━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━</color>");
        console.Log("<color=#888888>快捷键: ` 切换 | Tab 补全 | ↑↓ 历史/候选 | Esc 关闭</color>");
        console.Log("<color=#3FF5FF>━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━</color>");
        
        if (autoScroll)
        {
            scroll.y = float.MaxValue;
        }
    }

    /// <summary>
    /// Only reports the settings. The values are changed through the toggle and font buttons in the
    /// window.
    /// </summary>
    void ShowSettings()
    {
        console.Log("<color=#3FF5FF>━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━</color>");
        console.Log("<color=#3FF5FF>当前设置：</color>");
        console.Log("<color=#5FD5FF> • 自动滚动:</color> <color=#FFFFFF>" + (autoScroll ? "开启" : "关闭") + "</color>");
        console.Log("<color=#5FD5FF> • 显示时间戳:</color> <color=#FFFFFF>" + (showTimestamp ? "开启" : "关闭") + "</color>");
        console.Log("<color=#5FD5FF> • 自动换行:</color> <color=#FFFFFF>" + (wordWrap ? "开启" : "关闭") + "</color>");
        console.Log($"<color=#5FD5FF> • 字体大小:</color> <color=#FFFFFF>{fontSize}</color>");
        console.Log($"<color=#5FD5FF> • 最大输出行数:</color> <color=#FFFFFF>{maxOutputLines}</color>");
        console.Log($"<color=#5FD5FF> • 历史记录数:</color> <color=#FFFFFF>{history.Count}/200</color>");
        console.Log("<color=#888888>使用顶部的按钮来调整这些设置</color>");
        console.Log("<color=#3FF5FF>━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━</color>");
        
        if (autoScroll)
        {
            scroll.y = float.MaxValue;
        }
    }
    
    // 格式化彩色输出
    string FormatOutputLine(string line)
    {
        if (string.IsNullOrEmpty(line)) return "";
        
        if (line.StartsWith(">")) return $"<color=#3FF5FF>{line}</color>";
        if (line.Contains("错误") || line.ToLower().Contains("error")) return $"<color=#FF5555>{line}</color>";
        if (line.Contains("警告") || line.ToLower().Contains("warning")) return $"<color=#FFAA55>{line}</color>";
        if (line.Contains("成功") || line.ToLower().Contains("success")) return $"<color=#55FF88>{line}</color>";
        
        return line;
    }

    // 绘制发光边框效果
    void DrawGlowBorder(Rect rect, Color color)
    {
        Color originalColor = GUI.color;
        GUI.color = color;
        
        float borderWidth = 2f;
        // 上边框
        GUI.DrawTexture(new Rect(rect.x, rect.y, rect.width, borderWidth), Texture2D.whiteTexture);
        // 下边框
        GUI.DrawTexture(new Rect(rect.x, rect.y + rect.height - borderWidth, rect.width, borderWidth), Texture2D.whiteTexture);
        // 左边框
        GUI.DrawTexture(new Rect(rect.x, rect.y, borderWidth, rect.height), Texture2D.whiteTexture);
        // 右边框
        GUI.DrawTexture(new Rect(rect.x + rect.width - borderWidth, rect.y, borderWidth, rect.height), Texture2D.whiteTexture);
        
        GUI.color = originalColor;
    }

    /// <summary>
    /// Fills every pixel with one colour. Apply uploads the pixels so the texture can be drawn.
    /// </summary>
    Texture2D MakeTexture(int width, int height, Color color)
    {
        Color[] pixels = new Color[width * height];
        for (int i = 0; i < pixels.Length; i++)
        {
            pixels[i] = color;
        }
        Texture2D texture = new Texture2D(width, height);
        texture.SetPixels(pixels);
        texture.Apply();
        return texture;
    }
}
