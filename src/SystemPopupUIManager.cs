/*
 * Controls the popup prefab's UI. OnSceneLoaded records the panel's resting anchored position and
 * moves the panel slideDistance below it. Initialize sets the texts, creates one button per option
 * from the prefab under buttonParent and slides the panel back up on unscaled time.
 * OnSceneUnloading destroys the buttons, clears the initialized flag and kills the panel's tweens,
 * so the next load can initialize again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

/// <summary>
/// 系统弹窗 UI 管理器
/// 负责弹窗动画播放、文本显示和按钮动态生成
/// </summary>
public class SystemPopupUIManager : MonoBehaviour, ISceneLifecycle
{
    [Header("UI引用")]
    [SerializeField] private RectTransform systemPopupMainMenu;
    [SerializeField] private TMP_Text titleText;
    [SerializeField] private TMP_Text contentText;
    [SerializeField] private Transform buttonParent;
    [SerializeField] private Button defaultButtonPrefab;

    [Header("动画设置")]
    [SerializeField] private float popupDuration = 0.3f;
    [SerializeField] private float slideDistance = 500f;
    [SerializeField] private Ease popupEase = Ease.OutBack;

    /// <summary>
    /// Buttons created for the current options, kept so ClearButtons can destroy them.
    /// </summary>
    private List<Button> spawnedButtons = new List<Button>();
    /// <summary>
    /// Blocks a second Initialize until OnSceneUnloading resets it.
    /// </summary>
    private bool isInitialized = false;
    /// <summary>
    /// Set in OnSceneLoaded; until then it keeps its default of Vector2.zero, which the open and
    /// close animations would use as the rest position.
    /// </summary>
    private Vector2 originalPosition;

    /// <summary>
    /// 初始化弹窗内容并播放动画
    /// </summary>
    public void Initialize(string title, string content, List<PopupOption> options)
    {
        // A repeated call is ignored with a warning, keeping the first texts and buttons.
        if (isInitialized)
        {
            Debug.LogWarning("[SystemPopupUIManager] 弹窗已初始化，忽略重复初始化");
            return;
        }

        isInitialized = true;

        titleText.text = title;
        contentText.text = content;

        ClearButtons();

        foreach (var option in options)
        {
            CreateButton(option);
        }

        PlayPopupAnimation();
    }

    /// <summary>
    /// 创建按钮并绑定点击事件
    /// </summary>
    private void CreateButton(PopupOption option)
    {
        Button newButton = Instantiate(defaultButtonPrefab, buttonParent);
        
        TMP_Text buttonText = newButton.GetComponentInChildren<TMP_Text>();
        if (buttonText != null)
        {
            buttonText.text = option.buttonText;
        }
        
        // The callback runs as given; options from SystemPopupManager are already wrapped to close
        // the popup before running the caller's action.
        newButton.onClick.AddListener(() =>
        {
            option.onClickAction?.Invoke();
        });

        spawnedButtons.Add(newButton);
    }

    /// <summary>
    /// 清理所有动态生成的按钮
    /// </summary>
    private void ClearButtons()
    {
        foreach (var button in spawnedButtons)
        {
            if (button != null)
            {
                Destroy(button.gameObject);
            }
        }
        spawnedButtons.Clear();
    }

    /// <summary>
    /// 播放弹窗打开动画（从下往上弹出）
    /// </summary>
    private void PlayPopupAnimation()
    {
        if (systemPopupMainMenu == null) return;

        // The panel snaps below its rest position before becoming visible: a rest position of
        // (0,0) with slideDistance 500 starts it at (0,-500), and OutBack overshoots slightly on
        // the way up.
        systemPopupMainMenu.anchoredPosition = new Vector2(originalPosition.x, originalPosition.y - slideDistance);
        systemPopupMainMenu.gameObject.SetActive(true);

        systemPopupMainMenu.DOAnchorPos(originalPosition, popupDuration)
            .SetEase(popupEase)
            .SetUpdate(true);
    }

    /// <summary>
    /// 播放弹窗关闭动画（从上往下收起）
    /// </summary>
    private void PlayCloseAnimation(Action onComplete = null)
    {
        if (systemPopupMainMenu == null)
        {
            onComplete?.Invoke();
            return;
        }

        Vector2 targetPosition = new Vector2(originalPosition.x, originalPosition.y - slideDistance);

        systemPopupMainMenu.DOAnchorPos(targetPosition, popupDuration * 0.5f)
            .SetEase(Ease.InQuad)
            .OnComplete(() =>
            {
                onComplete?.Invoke();
            })
            .SetUpdate(true);
    }

    #region ISceneLifecycle 实现
    
    public void OnSceneLoaded()
    {
        if (systemPopupMainMenu != null)
        {
            originalPosition = systemPopupMainMenu.anchoredPosition;
            systemPopupMainMenu.anchoredPosition = new Vector2(originalPosition.x, originalPosition.y - slideDistance);
        }
    }

    public void OnSceneReady()
    {
    }

    public void OnSceneUnloading()
    {
        // Destroying the buttons and resetting the flag lets the next load call Initialize again.
        ClearButtons();
        isInitialized = false;
        
        if (systemPopupMainMenu != null)
        {
            // Stops an in-flight slide so it does not keep moving the panel during unload.
            systemPopupMainMenu.DOKill();
        }
    }

    public void OnSceneResumed()
    {
    }

    public void OnScenePaused()
    {
    }

    #endregion
    
    private void OnDestroy()
    {
        if (systemPopupMainMenu != null)
        {
            // Kills tweens targeting the panel so none keep running on a destroyed RectTransform.
            systemPopupMainMenu.DOKill();
        }
    }
}
