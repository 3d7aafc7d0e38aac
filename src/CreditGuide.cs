/*
 * Runs a short in-game credits introduction: a queued tutorial plays the guide lines, its
 * completion callback opens a two-choice popup, and only the confirm choice asks the scene layer
 * manager to open the Credit scene. Each step checks its manager singleton and logs an error and
 * stops if it is missing, so a missing manager ends the chain without throwing.
 * ShowCreditGuideWithCustomText swaps only the dialogue lines and uses a different tutorial ID;
 * the popup and its outcomes stay the same.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 致谢引导系统 - 通过剧情栏介绍致谢功能
/// 
/// 使用方法：
/// 1. 调用 CreditGuide.ShowCreditGuide() 显示教程
/// 2. 用户点击教程完成后会弹出确认框
/// 3. 确认后打开致谢界面
/// </summary>
public class CreditGuide : MonoBehaviour
{
    /// <summary>
    /// Default lines passed to the tutorial in array order, one line per click-advanced dialogue
    /// step.
    /// </summary>
    [Header("教程文本配置")]
    [TextArea(3, 10)]
    [SerializeField] private string[] creditGuideTexts = new string[]
    {
        "你好，我是时轮逆旅。",
        "不用盯着我看，我只是想在这里待会儿。",
        "游戏的制作离不开许多人的努力和支持。",
        "你可以选择查看感谢清单，了解所有为这个游戏做出贡献的人。"
    };

    [Header("弹窗文本配置")]
    [SerializeField] private string popupTitle = "提示";
    /// <summary>
    /// This text is only shown in the popup; nothing in this class prevents closing the credits or
    /// enforces their length.
    /// </summary>
    [SerializeField] private string popupContent = "进入感谢清单后无法关闭，时长约30秒。\n是否现在查看感谢清单？";
    [SerializeField] private string confirmButtonText = "查看";
    [SerializeField] private string cancelButtonText = "暂不查看";

    /// <summary>
    /// 显示致谢引导教程
    /// </summary>
    public void ShowCreditGuide()
    {
        // Without the tutorial manager the popup callback is never registered, so the popup and
        // credits are also skipped.
        if (TutorialManager.Instance == null)
        {
            Debug.LogError("[CreditGuide] TutorialManager 未找到！");
            return;
        }

        // 显示教程，完成后触发确认弹窗
        TutorialManager.Instance.ShowTutorial(
            "CreditGuide",
            creditGuideTexts,
            ShowCreditConfirmPopup
        );
    }

    /// <summary>
    /// 显示确认弹窗
    /// </summary>
    private void ShowCreditConfirmPopup()
    {
        // Runs only as the tutorial's completion callback, after the last line is dismissed, so a
        // missing popup manager leaves the player with the tutorial closed and nothing further
        // shown.
        if (SystemPopupManager.Instance == null)
        {
            Debug.LogError("[CreditGuide] SystemPopupManager 未找到！");
            return;
        }

        // 创建弹窗选项
        List<PopupOption> options = new List<PopupOption>
        {
            new PopupOption(confirmButtonText, OnConfirmOpenCredit),
            new PopupOption(cancelButtonText, OnCancelOpenCredit)
        };

        // 显示弹窗
        SystemPopupManager.Instance.ShowPopup(popupContent, popupTitle, options);
    }

    /// <summary>
    /// 用户确认打开致谢界面
    /// </summary>
    private void OnConfirmOpenCredit()
    {
        Debug.Log("[CreditGuide] 用户确认打开感谢清单");

        // 打开致谢场景
        if (SceneLayerManager.Instance != null)
        {
            // Opening the Credit scene is the only effect of confirming; cancelling just logs, so
            // declining keeps no state and the guide can be shown again.
            SceneLayerManager.Instance.OpenScene(PrefabSceneType.Credit);
        }
        else
        {
            Debug.LogError("[CreditGuide] SceneLayerManager 未找到！");
        }
    }

    /// <summary>
    /// 用户取消打开致谢界面
    /// </summary>
    private void OnCancelOpenCredit()
    {
        Debug.Log("[CreditGuide] 用户选择暂不查看感谢清单");
    }

    /// <summary>
    /// 显示自定义教程文本
    /// </summary>
    /// <param name="customTexts">自定义文本数组</param>
    public void ShowCreditGuideWithCustomText(string[] customTexts)
    {
        // Null or empty input falls back to the default lines rather than queueing nothing,
        // because TutorialManager rejects empty text arrays with an error.
        if (customTexts == null || customTexts.Length == 0)
        {
            Debug.LogWarning("[CreditGuide] 自定义文本为空，使用默认文本");
            ShowCreditGuide();
            return;
        }

        if (TutorialManager.Instance == null)
        {
            Debug.LogError("[CreditGuide] TutorialManager 未找到！");
            return;
        }

        // 显示自定义教程，完成后触发确认弹窗
        TutorialManager.Instance.ShowTutorial(
            "CreditGuide_Custom",
            customTexts,
            ShowCreditConfirmPopup
        );
    }
}
