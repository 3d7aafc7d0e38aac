/*
 * Keeps a dictionary of terms and their explanations, built from a config asset. It rewrites text
 * so that each known term becomes an underlined TMP link, and turns clicks on those links into
 * requests to show the explanation UI. Text components passed to ProcessExplanationText are
 * registered and given a TMPTextClickHandler. That handler raises TextClickedEvent, which
 * OnTextClicked uses to find the link under the mouse. RequestShowExplanation fires the request
 * event at once when the explanation prefab is loaded; otherwise it queues the request, asks for
 * the prefab to load, and drains the queue when AfterPrefabLoadEvent reports that prefab.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

/// <summary>
/// 文本解释系统管理器 - 管理文本高亮和点击解释功能
/// </summary>
public class TextExplanationManager : Singleton<TextExplanationManager>
{
    /// <summary>
    /// Read only once, by InitializeExplanationDict in Awake. If it is unset, the dictionary stays
    /// empty and ProcessExplanationText returns every text unchanged.
    /// </summary>
    [Header("配置数据")]
    public TextExplanationConfigSO explanationConfig;

    // 解释数据字典 - key为目标文本，value为解释内容
    private Dictionary<string, string> explanationDict = new Dictionary<string, string>();

    // 已注册的文本组件
    private Dictionary<TMP_Text, bool> registeredTexts = new Dictionary<TMP_Text, bool>();

    // 等待UI加载的请求队列
    private Queue<ExplanationRequest> pendingRequests = new Queue<ExplanationRequest>();

    // 是否正在等待UI加载
    private bool isWaitingForUIManager = false;

    /// <summary>
    /// 解释请求数据结构
    /// </summary>
    private struct ExplanationRequest
    {
        /// <summary>
        /// Null for requests that come from the debug console or ShowTextExplanation, since those
        /// have no source text.
        /// </summary>
        public TMP_Text textComponent;
        public string targetText;

        public ExplanationRequest(TMP_Text textComponent, string targetText)
        {
            this.textComponent = textComponent;
            this.targetText = targetText;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        // The dictionary is filled here, so any text processed before this Awake runs comes back
        // without links.
        InitializeExplanationDict();
        
        //注册指令
        DebugConsole.Instance.RegisterCommand(
        "explain/show",
        args =>
        {
            if (args.Length >= 1)
            {
                // Passes no text component, because a console request has no clicked text behind
                // it.
                RequestShowExplanation(null,args[0]);
            }
            else
            {
                DebugConsole.Instance.Log("用法: explain/show <目标文本>");
            }
        },
        "手动显示文本解释: explain/show <目标文本>");

        DebugConsole.Instance.RegisterCommand(
        "explain/list",
        args =>
        {
            var allKeys = GetAllExplanationTexts();
            DebugConsole.Instance.Log($"所有可用的解释文本: {allKeys.Count}");
            foreach (var key in allKeys)
            {
                DebugConsole.Instance.Log($" - {key}");
            }
        },
        "列出所有可解释的文本");

        DebugConsole.Instance.RegisterCommand(
        "explain/get",
        args =>
        {
            if (args.Length >= 1)
            {
                string key = args[0];
                // An empty result means the term is missing, since entries with empty explanations
                // are never stored.
                string explanation = GetExplanationForText(key);
                if (!string.IsNullOrEmpty(explanation))
                {
                    DebugConsole.Instance.Log($"{key} -> {explanation}");
                }
                else
                {
                    DebugConsole.Instance.Log($"未找到解释: {key}");
                }
            }
            else
            {
                DebugConsole.Instance.Log("用法: explain/get <目标文本>");
            }
        },
        "获取某个文本的解释: explain/get <目标文本>");

    }

    void OnEnable()
    {
        // Clicks and prefab-load notifications are handled only while this component is enabled.
        EventHandler.TextClickedEvent += OnTextClicked;
        EventHandler.AfterPrefabLoadEvent += OnAfterPrefabLoad;
    }

    void OnDisable()
    {
        EventHandler.TextClickedEvent -= OnTextClicked;
        EventHandler.AfterPrefabLoadEvent -= OnAfterPrefabLoad;
    }

    /// <summary>
    /// 初始化解释字典
    /// </summary>
    private void InitializeExplanationDict()
    {
        if (explanationConfig == null)
        {
            return;
        }
        
        // Pairs with an empty term or an empty explanation are dropped. With duplicate terms, the
        // indexer below lets the last entry in the config win.
        explanationDict.Clear();
        
        foreach (var pair in explanationConfig.explanations)
        {
            if (!string.IsNullOrEmpty(pair.targetText) && !string.IsNullOrEmpty(pair.explanation))
            {
                explanationDict[pair.targetText] = pair.explanation;
            }
        }
    }

    /// <summary>
    /// 处理包含解释文本的字符串，为需要解释的文本添加链接标签
    /// </summary>
    /// <param name="originalText">原始文本</param>
    /// <param name="textComponent">文本组件，用于后续点击事件注册</param>
    /// <returns>包含链接标签的处理后文本</returns>
    public string ProcessExplanationText(string originalText, TMP_Text textComponent = null)
    {
        // When this returns early, no text component is registered either, so clicks on that text
        // are later logged as unregistered.
        if (explanationConfig == null || explanationDict.Count == 0)
        {
            return originalText;
        }
        
        // 注册文本组件以便后续处理点击事件
        if (textComponent != null)
        {
            // Registration happens even when the text contains none of the known terms.
            RegisterTextComponent(textComponent);
        }
        
        string result = originalText;
        
        // 按长度倒序排列，优先匹配较长的文本
        var sortedKeys = new List<string>(explanationDict.Keys);
        // Longer terms are linked first. With "fireball" and "fire", "fireball" becomes
        // <u><link="fireball">fireball</link></u>. On the "fire" pass, the copy inside link="…" is
        // rejected by the lookbehind, because it is inside an open tag. The copy in the link text
        // is rejected by the </link> lookahead, because "ball</link>" follows it with no "<" in
        // between.
        sortedKeys.Sort((a, b) => b.Length.CompareTo(a.Length));
        
        foreach (string targetText in sortedKeys)
        {
            // 跳过标签内部，以及较长词条已生成的链接文字
            string pattern = @"(?<!<[^>]*)" + System.Text.RegularExpressions.Regex.Escape(targetText) + @"(?![^<]*>)(?![^<]*</link>)";
            // 保持为link格式，让TMP基础系统可以识别
            string replacement = $"<u><link=\"{targetText}\">{targetText}</link></u>";
            
            // Each pass rewrites the previous pass's output, which is why the lookarounds must
            // skip tags and existing link text. Matching is case-sensitive and uses no word
            // boundaries, so a term also matches inside longer words.
            result = System.Text.RegularExpressions.Regex.Replace(result, pattern, replacement);
        }
        
        return result;
    }
    
    /// <summary>
    /// 注册文本组件以便监听点击事件
    /// </summary>
    private void RegisterTextComponent(TMP_Text textComponent)
    {
        // Works as a set; the stored bool is always true. Each component is set up once, however
        // often its text is processed.
        if (textComponent != null && !registeredTexts.ContainsKey(textComponent))
        {
            registeredTexts[textComponent] = true;
            Debug.Log($"[TextExplanationManager] 注册文本组件: {textComponent.name}");

            // 添加点击处理器组件
            var clickHandler = textComponent.GetComponent<TMPTextClickHandler>();
            if (clickHandler == null)
            {
                // Supplies the component whose OnPointerClick raises TextClickedEvent, which feeds
                // OnTextClicked.
                textComponent.gameObject.AddComponent<TMPTextClickHandler>();
                Debug.Log($"[TextExplanationManager] 为 {textComponent.name} 添加 TMPTextClickHandler");
            }

            // 确保组件可以接收射线
            if (!textComponent.raycastTarget)
            {
                // Without raycastTarget the EventSystem raycast misses the text and OnPointerClick
                // never fires.
                textComponent.raycastTarget = true;
                Debug.Log($"[TextExplanationManager] 设置 {textComponent.name} 的 raycastTarget");
            }
        }
    }
    
    /// <summary>
    /// 处理文本点击事件
    /// </summary>
    /// <param name="textComponent">被点击的文本组件</param>
    private void OnTextClicked(TMP_Text textComponent)
    {
        // Every TMPTextClickHandler raises this event, including those added by hand, so texts
        // this manager never registered are filtered out below.
        Debug.Log($"[TextExplanationManager] 收到文本点击事件: {textComponent.name}");

        // 检查是否是已注册的组件
        if (!registeredTexts.ContainsKey(textComponent))
        {
            Debug.LogWarning($"[TextExplanationManager] 文本组件 {textComponent.name} 未注册");
            return;
        }

        // 强制更新网格信息，确保获取链接信息时已更新
        textComponent.ForceMeshUpdate();

        // 获取点击位置
        Vector3 mousePosition = Input.mousePosition;

        // 获取当前canvas的camera
        Camera canvasCamera = GetCameraForCanvas(textComponent);

        Debug.Log($"[TextExplanationManager] 鼠标屏幕位置: {mousePosition}, 相机: {canvasCamera}");

        // 使用TMP的内置方法查找交点链接
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(textComponent, mousePosition, canvasCamera);

        // FindIntersectingLink returns -1 when the current mouse position is over no link. The
        // camera must match the canvas mode for the hit test to line up.
        Debug.Log($"[TextExplanationManager] 找到链接索引: {linkIndex}");

        if (linkIndex != -1)
        {
            // The link ID is the term itself, because ProcessExplanationText writes the term as
            // the link attribute, so it can be used directly as a dictionary key.
            TMP_LinkInfo linkInfo = textComponent.textInfo.linkInfo[linkIndex];
            string linkID = linkInfo.GetLinkID();

            Debug.Log($"[TextExplanationManager] 链接的ID: {linkID}");

            // 发送通知给TextExplanationUI管理器
            RequestShowExplanation(textComponent, linkID);
        }
        else
        {
            Debug.Log($"[TextExplanationManager] 未找到有效链接");
        }
    }
    
    /// <summary>
    /// 通知TextExplanationUI显示指定文本的解释
    /// </summary>
    /// <param name="textComponent">文本组件</param>
    /// <param name="targetText">目标文本</param>
    public void RequestShowExplanation(TMP_Text textComponent, string targetText)
    {
        // Unknown terms are dropped here, before anything is queued or loaded.
        if (!HasExplanation(targetText))
        {
            Debug.LogWarning($"[TextExplanationManager] 文本 '{targetText}' 没有找到解释");
            return;
        }

        // 检查TextExplanationUI是否已加载
        if (PrefabTransitionManager.Instance.IsPrefabLoaded(PrefabSceneType.TextExplanation))
        {
            // The UI is already loaded, so the request goes straight to its listener.
            EventHandler.CallTextExplanationRequest(textComponent, targetText);
            Debug.Log($"[TextExplanationManager] 直接显示文本解释: {targetText}");
        }
        else
        {
            // UI未加载，加入队列并触发加载
            var request = new ExplanationRequest(textComponent, targetText);
            // Requests are kept in arrival order and replayed once the prefab reports it has
            // loaded.
            pendingRequests.Enqueue(request);

            Debug.Log($"[TextExplanationManager] TextExplanationUI未加载，加入队列: {targetText}");

            // 触发加载TextExplanationUI
            if (!isWaitingForUIManager)
            {
                // Only one load is requested per wait. For example, if three clicks arrive before
                // loading finishes, all three are queued but only the first raises the load event,
                // and all three are sent in order afterwards.
                isWaitingForUIManager = true;
                EventHandler.CallPrefabSceneLoadEvent(PrefabSceneType.TextExplanation);
                Debug.Log($"[TextExplanationManager] 触发加载TextExplanation预制体");
            }
        }
    }
    
    /// <summary>
    /// 预制体加载完成事件回调
    /// </summary>
    private void OnAfterPrefabLoad(PrefabSceneType prefabType)
    {
        // Loads of other prefab types are ignored.
        if (prefabType == PrefabSceneType.TextExplanation)
        {
            Debug.Log($"[TextExplanationManager] TextExplanation预制体加载完成，处理等待请求");
            ProcessPendingRequests();
        }
    }
    
    /// <summary>
    /// 处理等待队列中的请求
    /// </summary>
    private void ProcessPendingRequests()
    {
        // Sends queued requests first in, first out, then clears the flag so the next request made
        // while the prefab is unloaded starts a new load.
        while (pendingRequests.Count > 0)
        {
            var request = pendingRequests.Dequeue();
            EventHandler.CallTextExplanationRequest(request.textComponent, request.targetText);
            Debug.Log($"[TextExplanationManager] 处理等待请求: {request.targetText}");
        }

        isWaitingForUIManager = false;
    }
    
    /// <summary>
    /// 获取合适的相机，考虑Canvas渲染模式
    /// </summary>
    private Camera GetCameraForCanvas(TMP_Text textComponent)
    {
        // Uses the nearest Canvas on this object or its parents; with no canvas, a null camera is
        // returned.
        Canvas textCanvas = textComponent.GetComponentInParent<Canvas>();
        
        if (textCanvas != null)
        {
            Debug.Log($"[TextExplanationManager] Canvas渲染模式: {textCanvas.renderMode}, worldCamera: {textCanvas.worldCamera}");
            
            // 如果是Overlay模式，不需要camera
            if (textCanvas.renderMode == RenderMode.ScreenSpaceOverlay)
            {
                // For overlay canvases, screen points map directly, and TMP expects a null camera.
                return null;
            }
            
            // 如果是Camera模式，使用指定的camera
            if (textCanvas.renderMode == RenderMode.ScreenSpaceCamera)
            {
                // This can be null if no camera is assigned to the canvas.
                return textCanvas.worldCamera;
            }
            
            // 如果是WorldSpace模式，使用worldCamera或main camera
            return textCanvas.worldCamera ?? Camera.main;
        }
        
        // 默认情况
        return null;
    }
    
    /// <summary>
    /// 获取指定文本的解释
    /// </summary>
    /// <param name="targetText">目标文本</param>
    /// <returns>解释内容，如果不存在则返回空字符串</returns>
    public string GetExplanationForText(string targetText)
    {
        // Returns an empty string for unknown terms; HasExplanation separates missing terms from
        // present ones.
        if (explanationDict.ContainsKey(targetText))
        {
            return explanationDict[targetText];
        }
        return string.Empty;
    }
    
    /// <summary>
    /// 检查指定文本是否有解释
    /// </summary>
    /// <param name="targetText">目标文本</param>
    /// <returns>是否有解释</returns>
    public bool HasExplanation(string targetText)
    {
        // This is an exact, case-sensitive key lookup.
        return explanationDict.ContainsKey(targetText);
    }
    
    /// <summary>
    /// 获取所有可解释的文本列表
    /// </summary>
    /// <returns>可解释文本列表</returns>
    public List<string> GetAllExplanationTexts()
    {
        // Returns a copy, so callers may change the list without affecting the dictionary.
        return new List<string>(explanationDict.Keys);
    }
    
    /// <summary>
    /// 添加自定义解释
    /// </summary>
    /// <param name="targetText">目标文本</param>
    /// <param name="explanation">解释内容</param>
    public void AddExplanation(string targetText, string explanation)
    {
        if (!string.IsNullOrEmpty(targetText) && !string.IsNullOrEmpty(explanation))
        {
            // Overwrites any existing entry. Texts that were already processed keep their old
            // markup; only later ProcessExplanationText calls see the new term.
            explanationDict[targetText] = explanation;
            Debug.Log($"[TextExplanationManager] 添加解释: {targetText} -> {explanation}");
        }
    }
    
    /// <summary>
    /// 移除解释
    /// </summary>
    /// <param name="targetText">目标文本</param>
    public void RemoveExplanation(string targetText)
    {
        if (explanationDict.ContainsKey(targetText))
        {
            // Links already written for this term stay in their texts. Clicking one then fails
            // HasExplanation and only logs a warning.
            explanationDict.Remove(targetText);
            Debug.Log($"[TextExplanationManager] 移除解释: {targetText}");
        }
    }
    
    /// <summary>
    /// 手动显示指定文本的解释（供外部调用）
    /// </summary>
    /// <param name="targetText">目标文本</param>
    public void ShowTextExplanation(string targetText)
    {
        // Sends no text component, like the console command.
        RequestShowExplanation(null, targetText);
    }
    
    /// <summary>
    /// 检查TextExplanationUI是否已加载
    /// </summary>
    /// <returns>是否已加载</returns>
    public bool IsTextExplanationUILoaded()
    {
        // Returns false when no transition manager instance exists.
        return PrefabTransitionManager.Instance != null && 
               PrefabTransitionManager.Instance.IsPrefabLoaded(PrefabSceneType.TextExplanation);
    }
    
    /// <summary>
    /// 手动卸载TextExplanationUI
    /// </summary>
    public void UnloadTextExplanationUI()
    {
        if (IsTextExplanationUILoaded())
        {
            // Unloading is requested through the event system and only while the prefab is loaded.
            EventHandler.CallPrefabSceneUnloadEvent(PrefabSceneType.TextExplanation);
            Debug.Log($"[TextExplanationManager] 触发卸载TextExplanation预制体");
        }
    }

    /// <summary>
    /// 调试命令：添加新的解释映射 (explain/add <目标文本> <解释内容文本>)
    /// </summary>
    /// <param name="key">具体要显示解释的文字内容</param>
    /// <param name="explanation">(解释内容)要展示的内容</param>
    [DebugCommand("explain/add", "添加解释: explain/add <目标文本> <解释内容文本>")]
    public void DebugAdd(string key, string explanation)
    {
        // Goes through AddExplanation, so the same empty-value filter and overwrite rule apply.
        AddExplanation(key, explanation);
        DebugConsole.Instance.Log($"已添加解释: {key}");
    }

    /// <summary>
    /// 调试命令：移除解释: explain/remove <目标文本>
    /// </summary>
    /// <param name="key"></param>
    [DebugCommand("explain/remove", "移除解释: explain/remove <目标文本>")]
    public void DebugRemove(string key)
    {
        RemoveExplanation(key);
        DebugConsole.Instance.Log($"已移除解释: {key}");
    }

    /// <summary>
    /// 调试命令：显示所有可解释的文本
    /// </summary>
    [DebugCommand("explain/list", "列出所有可解释的文本")]
    public void DebugList()
    {
        var allKeys = GetAllExplanationTexts();
        DebugConsole.Instance.Log($"所有可用的解释文本: {allKeys.Count}");
        foreach (var key in allKeys)
        {
            DebugConsole.Instance.Log($" - {key}");
        }
    }

    /// <summary>
    /// 调试命令：获取某个文本的解释 (explain/get <目标文本>)
    /// </summary>
    /// <param name="key">要获取解释的具体文本</param>
    [DebugCommand("explain/get", "获取某个文本的解释: explain/get <目标文本>")]
    public void DebugGet(string key)
    {
        string explanation = GetExplanationForText(key);
        if (!string.IsNullOrEmpty(explanation))
        {
            DebugConsole.Instance.Log($"{key} -> {explanation}");
        }
        else
        {
            DebugConsole.Instance.Log($"未找到解释: {key}");
        }
    }

    /// <summary>
    /// 调试命令：处理带链接的文本 (explain/process <原始文本>)
    /// </summary>
    /// <param name="text">要处理的原始文本</param>
    [DebugCommand("explain/process", "处理并显示带链接的文本: explain/process <原始文本>")]
    public void DebugProcess(string text)
    {
        // No text component is passed, so nothing is registered; this only shows the resulting
        // markup.
        string processedText = ProcessExplanationText(text);
        DebugConsole.Instance.Log(processedText);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Drops the references to registered texts, explanations and queued requests along with
        // the singleton.
        registeredTexts.Clear();
        explanationDict.Clear();
        pendingRequests.Clear();
    }
}
