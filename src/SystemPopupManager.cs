/*
 * PopupOption pairs a button label with a click callback. ShowPopup fills in a lone cancel button
 * when no options are given. It then wraps every callback so that a click first requests the
 * SystemPopup prefab scene to unload and then runs the caller's action. Next it raises a load
 * event for that scene. When loading completes, OnPopupSceneLoaded finds SystemPopupUIManager on
 * the loaded prefab and passes it the title, content and wrapped options. ShowConfirmPopup and
 * ShowInfoPopup are preset option lists. CheckTeamComplete reports whether the current team has
 * any plant slot filled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 弹窗选项配置
/// </summary>
public class PopupOption
{
    public string buttonText;
    public Action onClickAction;

    public PopupOption(string text, Action action)
    {
        buttonText = text;
        onClickAction = action;
    }
}

/// <summary>
/// 系统弹窗管理器（单例）
/// 负责管理系统弹窗的生命周期、场景加载和按钮调度
/// </summary>
public class SystemPopupManager : Singleton<SystemPopupManager>
{
    /// <summary>
    /// 显示系统弹窗
    /// </summary>
    /// <param name="content">弹窗内容文本</param>
    /// <param name="title">弹窗标题文本（默认为"提示"）</param>
    /// <param name="options">按钮选项列表（若为null或空，则默认显示"取消"按钮）</param>
    public void ShowPopup(string content, string title = "提示", List<PopupOption> options = null)
    {
        // A missing or empty list becomes a single "取消" button with no action, so the popup can
        // always be dismissed.
        if (options == null || options.Count == 0)
        {
            options = new List<PopupOption>
            {
                new PopupOption("取消", null)
            };
        }

        List<PopupOption> wrappedOptions = new List<PopupOption>();
        foreach (var option in options)
        {
            // The caller's callback is read into a local so the wrapper invokes that delegate
            // rather than the new option it is building.
            Action originalAction = option.onClickAction;
            wrappedOptions.Add(new PopupOption(option.buttonText, () =>
            {
                // Close runs before the caller's action, so a callback that shows another popup
                // raises its load request after this unload request.
                ClosePopup();
                originalAction?.Invoke();
            }));
        }
        options = wrappedOptions;
        // The UI is set up only in the load callback, because the popup prefab can be fetched only
        // after loading.
        EventHandler.CallPrefabSceneLoadEvent(PrefabSceneType.SystemPopup, () => 
        {
            OnPopupSceneLoaded(title, content, options);
        });
    }
    /// <summary>
    /// Returns true once any slot id is above zero; ids of zero or below count as empty. For
    /// example, [3,0,0] gives true, while [0,0,0] or a null list gives false.
    /// </summary>
    public bool CheckTeamComplete()
    {
        TeamManager teamManager = Singleton<TeamManager>.Instance;
        if (teamManager == null)
        {
            Debug.LogError("[SystemPopupManager] TeamManager 未找到");
            return false;
        }

        TeamData currentTeam = teamManager.GetCurrentTeam();
        
        if (currentTeam == null || currentTeam.teamPlantIds == null)
        {
            return false;
        }

        int filledCount = 0;
        foreach (int plantId in currentTeam.teamPlantIds)
        {
            if (plantId > 0)
            {
                filledCount++;
            }
        }

        return filledCount > 0;
    }
    
    /// <summary>
    /// 快捷方法：显示带确认和取消按钮的弹窗
    /// </summary>
    /// <param name="content">弹窗内容文本</param>
    /// <param name="onConfirm">点击确认的回调</param>
    /// <param name="title">弹窗标题文本（默认为"提示"）</param>
    /// <param name="confirmText">确认按钮文本（默认为"确认"）</param>
    /// <param name="cancelText">取消按钮文本（默认为"取消"）</param>
    public void ShowConfirmPopup(string content, Action onConfirm, string title = "提示", string confirmText = "确认",
        string cancelText = "取消")
    {
        // Buttons are created in list order, so confirm comes before cancel.
        var options = new List<PopupOption>
        {
            new PopupOption(confirmText, onConfirm),
            new PopupOption(cancelText, null)
        };
        ShowPopup(content, title, options);
    }
    
    /// <summary>
    /// 快捷方法：仅显示文本和确定按钮
    /// </summary>
    /// <param name="content">弹窗内容文本</param>
    /// <param name="title">弹窗标题文本（默认为"提示"）</param>
    /// <param name="confirmText">按钮文本（默认为"确认"）</param>
    public void ShowInfoPopup(string content, string title = "提示", string confirmText = "确认")
    {
        var options = new List<PopupOption>
        {
            new PopupOption(confirmText, null)
        };
        ShowPopup(content, title, options);
    }
    
    /// <summary>
    /// 场景加载完成时的初始化回调
    /// </summary>
    private void OnPopupSceneLoaded(string title, string content, List<PopupOption> options)
    {
        // The prefab comes from PrefabTransitionManager under the same PrefabSceneType used for
        // the load event.
        GameObject popupGo = Singleton<PrefabTransitionManager>.Instance.GetLoadedPrefab(PrefabSceneType.SystemPopup);
        
        if (popupGo == null)
        {
            Debug.LogError("[SystemPopupManager] 无法获取SystemPopup场景物体");
            return;
        }

        var uiManager = popupGo.GetComponent<SystemPopupUIManager>();
        if (uiManager == null)
        {
            Debug.LogError("[SystemPopupManager] SystemPopup场景物体上未找到SystemPopupUIManager组件");
            return;
        }

        uiManager.Initialize(title, content, options);
    }

    /// <summary>
    /// 关闭弹窗
    /// </summary>
    private void ClosePopup()
    {
        EventHandler.CallPrefabSceneUnloadEvent(PrefabSceneType.SystemPopup);
    }

    /// <summary>
    /// 强制关闭弹窗
    /// </summary>
    public void ForceClosePopup()
    {
        // Unloads the popup without running any option callback.
        ClosePopup();
    }
}
