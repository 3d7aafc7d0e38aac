/*
 * Fills in and shows the end-of-game report screen. Initialize takes the session data, and
 * UpdateUI writes the result title and its color, the world name, the difficulty as a Roman
 * numeral and the plane variant name into the referenced UI elements, skipping any that are
 * unassigned. The scene lifecycle callbacks control visibility: alpha is set to 0 on load, faded
 * to 1 when the scene is ready, and the tween is killed on unload. Awake turns the clickable image
 * into a button whose click leads to OnReturnToMainMenu, and the listener is removed during
 * unloading.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 最终结算报告UI管理器
/// 管理游戏结束时的统计信息显示面板
/// </summary>
public class EndGameReportUIManager : MonoBehaviour, ISceneLifecycle
{
    [Header("UI引用")]
    [SerializeField] private Image Image_DecoChallenge;      // 挑战装饰图片（胜利/失败不同颜色）
    [SerializeField] private TMP_Text Text_Result;            // 胜利/失败标题
    [SerializeField] private TMP_Text Text_WorldName;         // 关卡名称

    [SerializeField] private TMP_Text Text_Difficulty;        // 难度（罗马数字）

    [SerializeField] private TMP_Text Text_WorldPlaneName;    // 关卡维度（变体名称）
    [SerializeField] private Image Image_Clickable;            // 可点击的Image
    [SerializeField] private CanvasGroup canvasGroup;

    [Header("颜色配置")]
    [SerializeField] private Color victoryColor = new Color(163f/255f, 145f/255f, 103f/255f);  // 胜利金色 #A39167
    [SerializeField] private Color defeatColor = new Color(115f/255f, 115f/255f, 115f/255f);   // 失败灰色 #737373

    [Header("动画配置")]
    [SerializeField] private float fadeInDuration = 0.5f;     // 淡入动画时长

    private GameSessionData currentSessionData;               // 当前游戏数据
    private Button clickableButton;                          // 可点击按钮组件



    /// <summary>
    /// Falls back to a CanvasGroup on the same object when none is assigned, because the fade
    /// callbacks act only on a non-null group.
    /// </summary>
    private void Awake()
    {
        if (canvasGroup == null)
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }

        // 初始化可点击Image
        InitializeClickableImage();
    }

    /// <summary>
    /// 初始化可点击Image，设置按钮和点击事件
    /// </summary>
    private void InitializeClickableImage()
    {
        // With no image assigned, no click handler is set up and the screen offers no click path
        // to the home scene.
        if (Image_Clickable != null)
        {
            // 确保Image的raycastTarget为true（强制设置为true）
            Image_Clickable.raycastTarget = true;

            // 获取或添加Button组件
            clickableButton = Image_Clickable.GetComponent<Button>();
            if (clickableButton == null)
            {
                // A Button is added at runtime only when the image has none. An existing Button is
                // reused, and its other listeners are kept.
                clickableButton = Image_Clickable.gameObject.AddComponent<Button>();
            }

            // 添加点击事件（按钮组件会自动处理点击事件触发）
            clickableButton.onClick.AddListener(OnClickableImageClicked);
        }
    }

    /// <summary>
    /// 可点击Image被点击时的回调
    /// </summary>
    private void OnClickableImageClicked()
    {
        Debug.Log("[EndGameReportUIManager] Image 被点击了！");
        // 点击时返回主菜单
        OnReturnToMainMenu();
    }


    public void OnSceneLoaded()
    {
        // 场景开始加载时初始化透明度为0
        if (canvasGroup != null)
        {
            // Starting at zero keeps the panel hidden until OnSceneReady fades it in.
            canvasGroup.alpha = 0f;
        }
    }

    public void OnSceneReady()
    {
        // 场景准备就绪后，开始淡入动画
        if (canvasGroup != null)
        {
            // SetUpdate(true) runs the tween on unscaled time, so the fade still plays when the
            // time scale is zero.
            canvasGroup.DOFade(1f, fadeInDuration).SetEase(Ease.OutCubic).SetUpdate(true);
        }
    }

    public void OnSceneUnloading()
    {
        // 场景卸载前清理资源
        if (canvasGroup != null)
        {
            // Kills tweens that target the canvas group, such as an unfinished fade, before the
            // scene goes away.
            DOTween.Kill(canvasGroup);
        }

        // 移除按钮点击监听器
        if (clickableButton != null)
        {
            clickableButton.onClick.RemoveListener(OnClickableImageClicked);
        }
    }


    public void OnSceneResumed()
    {
        // 场景恢复（如果有弹窗叠加在此场景上方时调用）
        // 此场景通常不会被暂停，保持空实现
    }

    public void OnScenePaused()
    {
        // 场景暂停（有弹窗叠加在此场景上方时调用）
        // 此场景通常不会被暂停，保持空实现
    }


    public void Initialize(GameSessionData sessionData)
    {
        // The field is assigned before the null check, so a null call still overwrites any earlier
        // data, and UpdateUI is then skipped.
        currentSessionData = sessionData;

        if (sessionData == null)
        {
            Debug.LogError("[EndGameReportUIManager] sessionData 为 null");
            return;
        }

        // 更新UI显示
        UpdateUI();
    }


    /// <summary>
    /// 更新UI显示
    /// </summary>
    private void UpdateUI()
    {
        // Expects Initialize to have stored non-null data. Each UI element is guarded on its own,
        // so missing references are skipped.
        bool isVictory = currentSessionData.isVictory;
        GameEndReason endReason = currentSessionData.endReason;

        // 1. 设置胜利/失败标题颜色
        Color titleColor = isVictory ? victoryColor : defeatColor;

        // 根据endReason确定显示文本
        string resultText;
        // A victory ignores endReason. Only non-victory outcomes take their text from it, and any
        // reason not listed gets the unknown-reason text.
        if (isVictory)
        {
            resultText = "游戏胜利";
        }
        else
        {
            switch (endReason)
            {
                case GameEndReason.BattleDefeat:
                    resultText = "游戏失败";
                    break;
                case GameEndReason.Interrupted:
                    resultText = "游戏中断";
                    break;
                case GameEndReason.Surrender:
                    resultText = "投降";
                    break;
                default:
                    resultText = "未知的原因";
                    break;
            }
        }

        // DecoChallenge图片颜色
        if (Image_DecoChallenge != null)
        {
            Image_DecoChallenge.color = titleColor;
        }

        if (Text_Result != null)
        {
            Text_Result.text = resultText;
            Text_Result.color = titleColor;
        }

        // 2. 关卡名称
        if (Text_WorldName != null && currentSessionData.selectedWorld != null)
        {
            Text_WorldName.text = currentSessionData.selectedWorld.GetDisplayName();
        }

        // 3. 难度（罗马数字）
        if (Text_Difficulty != null && currentSessionData.selectedDifficulty != null)
        {
            string difficultyDisplay = GetRomanNumeral(currentSessionData.selectedDifficulty.difficultyNumber);
            Text_Difficulty.text = difficultyDisplay;
        }

        // 4. 关卡维度（变体名称）
        if (Text_WorldPlaneName != null)
        {
            // Stays empty when there is no current plane, so the label is cleared rather than left
            // showing older text.
            string dimensionText = "";

            // 从当前维度的变体取名称
            if (currentSessionData.currentPlane != null)
            {                
                //使用Variant数据获取
                dimensionText = null;

                // The variant name is appended only when it is non-empty; otherwise the value set
                // just above is what reaches the label.
                if (!string.IsNullOrEmpty(currentSessionData.currrentPlaneVariant.variantName))
                {
                    dimensionText+=currentSessionData.currrentPlaneVariant.variantName;
                }
         
            }         

            Text_WorldPlaneName.text = dimensionText;
        }
    }

    /// <summary>
    /// 将整数转换为罗马数字
    /// </summary>
    private string GetRomanNumeral(int number)
    {
        // Numbers 1 to 10 are looked up in the table, so 4 gives IV and 10 gives X. Values above
        // 10 come back as plain digits, such as 12, and zero or negative values give an empty
        // string.
        if (number <= 0) return "";
        
        string[] romanNumerals = { "I", "II", "III", "IV", "V", "VI", "VII", "VIII", "IX", "X" };
        
        if (number <= 10)
        {
            return romanNumerals[number - 1];
        }
        else
        {
            // 超过X，直接返回数字
            return number.ToString();
        }
    }


    /// <summary>返回游戏按钮点击回调</summary>
    public void OnReturnToMainMenu()
    {
        // Requests the transition to the home scene first, then starts a coroutine that closes all
        // scenes. The coroutine runs on this component, so it stops if this object is destroyed.
        EventHandler.CallTransitionEvent("Scene_Home",true);

        StartCoroutine(SceneLayerManager.Instance.CloseAllScenes());
    }
}
