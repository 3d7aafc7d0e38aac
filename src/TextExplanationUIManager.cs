/*
 * Shows a term and its explanation in the title and content texts of the explanation prefab. While
 * enabled, it listens for TextExplanationRequestEvent and looks the explanation up again from
 * TextExplanationManager. Closing goes through a close button wired in Awake, which raises the
 * prefab unload event instead of hiding the panel.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;

/// <summary>
/// 文本解释UI管理器 - 管理文本解释的UI显示和交互
/// </summary>
public class TextExplanationUIManager : MonoBehaviour
{
    /// <summary>
    /// Either text field may be left unassigned; ShowExplanationInternal skips whichever is null.
    /// </summary>
    [SerializeField] private TMP_Text explanationTitleText;
    [SerializeField] private TMP_Text explanationContentText;
    [SerializeField] private UnityEngine.UI.Image closeImage;

    // 当前动画
    private Tween currentTween;

    private void Awake()
    {
        InitializeUI();
    }

    private void Start()
    {
        Debug.Log($"[TextExplanationUIManager] TextExplanationUI预制体初始化完成");
    }

    void OnEnable()
    {
        // The subscription starts only once the prefab is active. Requests made before that are
        // held by TextExplanationManager and sent after the load event.
        EventHandler.TextExplanationRequestEvent += OnTextExplanationRequest;
        Debug.Log($"[TextExplanationUIManager] 已注册TextExplanationRequestEvent监听");
    }

    void OnDisable()
    {
        EventHandler.TextExplanationRequestEvent -= OnTextExplanationRequest;

        // 停止当前动画
        if (currentTween != null)
        {
            currentTween.Kill();
            currentTween = null;
        }

        Debug.Log($"[TextExplanationUIManager] 已取消事件监听");
    }

    /// <summary>
    /// 初始化UI组件
    /// </summary>
    private void InitializeUI()
    {
        // 设置关闭按钮点击事件
        if (closeImage != null)
        {
            var button = closeImage.GetComponent<UnityEngine.UI.Button>();
            if (button == null)
            {
                // Adds a Button at runtime when the image lacks one, so the close image is always
                // clickable.
                button = closeImage.gameObject.AddComponent<UnityEngine.UI.Button>();
                Debug.Log($"[TextExplanationUIManager] 为closeImage添加Button组件");
            }
            // Clears runtime listeners before adding, so the close handler is bound only once.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(OnCloseButtonClicked);
            Debug.Log($"[TextExplanationUIManager] 关闭按钮点击事件已设置");
        }
    }
    
    /// <summary>
    /// 处理文本解释请求
    /// </summary>
    private void OnTextExplanationRequest(TMP_Text textComponent, string targetText)
    {
        Debug.Log($"[TextExplanationUIManager] 收到文本解释请求: {targetText}");
        
        // The clicked text component is not used. The explanation is fetched again by term, so a
        // term removed after the request only logs a warning.
        string explanation = GetExplanationForText(targetText);
        if (!string.IsNullOrEmpty(explanation))
        {
            ShowExplanation(targetText, explanation);
        }
        else
        {
            Debug.LogWarning($"[TextExplanationUIManager] 未找到文本 '{targetText}' 的解释");
        }
    }
    
    /// <summary>
    /// 获取文本解释内容
    /// </summary>
    private string GetExplanationForText(string targetText)
    {
        // Returns an empty string when the manager is missing, which the caller treats as "no
        // explanation".
        if (TextExplanationManager.Instance != null)
        {
            return TextExplanationManager.Instance.GetExplanationForText(targetText);
        }
        
        Debug.LogError($"[TextExplanationUIManager] TextExplanationManager实例未找到！");
        return string.Empty;
    }

    
    /// <summary>
    /// 显示文本解释
    /// </summary>
    private void ShowExplanation(string title, string content)
    {
        Debug.Log($"[TextExplanationUIManager] 显示解释: {title}");
        ShowExplanationInternal(title, content);
    }
    
    /// <summary>
    /// 实际显示解释的内部方法
    /// </summary>
    private void ShowExplanationInternal(string title, string content)
    {
        if (explanationTitleText != null)
        {
            // The title is the term itself, as passed with the request.
            explanationTitleText.text = title;
            Debug.Log($"[TextExplanationUIManager] 设置标题: {title}");
        }
        
        if (explanationContentText != null)
        {
            explanationContentText.text = content;
            Debug.Log($"[TextExplanationUIManager] 设置内容: {content}");
        }
    }
    
    /// <summary>
    /// 隐藏解释UI（卸载预制体）
    /// </summary>
    public void HideExplanation()
    {
        // 卸载TextExplanation预制体
        EventHandler.CallPrefabSceneUnloadEvent(PrefabSceneType.TextExplanation);
    }
    
    /// <summary>
    /// 关闭按钮点击事件
    /// </summary>
    private void OnCloseButtonClicked()
    {
        Debug.Log($"[TextExplanationUIManager] 点击关闭按钮");
        // Closing unloads the whole prefab. The next request finds it unloaded, so
        // TextExplanationManager queues it and loads the prefab again.
        HideExplanation();
    }

    private void OnDestroy()
    {
        if (currentTween != null)
        {
            currentTween.Kill();
            currentTween = null;
        }

        Debug.Log($"[TextExplanationUIManager] TextExplanationUI预制体被销毁");
    }
}
