using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 选择祝福界面的按钮：确认、重置（显示剩余次数）与剩余轮数，经 ChooseBls_* 事件与 ChooseBlsManager 通信
/// </summary>
public class ChooseBlsUIManager : MonoBehaviour
{
    [SerializeField] private Button confirmButton;
    [SerializeField] private Button resetButton;
    [SerializeField] private TMP_Text resetCountText;
    [SerializeField] private TMP_Text roundsRemainingText;

    private void Awake()
    {
        confirmButton?.onClick.AddListener(EventHandler.CallChooseBls_ConfirmRequested);
        resetButton?.onClick.AddListener(EventHandler.CallChooseBls_ResetRequested);
    }

    private void OnEnable()
    {
        EventHandler.ChooseBls_ConfirmUIChangedEvent += OnConfirmUIChanged;
        EventHandler.ChooseBls_ResetUIChangedEvent += OnResetUIChanged;
        EventHandler.ChooseBls_RoundsRemainingChangedEvent += OnRoundsRemainingChanged;
    }

    private void OnDisable()
    {
        EventHandler.ChooseBls_ConfirmUIChangedEvent -= OnConfirmUIChanged;
        EventHandler.ChooseBls_ResetUIChangedEvent -= OnResetUIChanged;
        EventHandler.ChooseBls_RoundsRemainingChangedEvent -= OnRoundsRemainingChanged;
    }

    private void OnConfirmUIChanged(bool interactable)
    {
        if (confirmButton != null) confirmButton.interactable = interactable;
    }

    private void OnResetUIChanged(bool interactable, string text)
    {
        if (resetButton != null) resetButton.interactable = interactable;
        if (resetCountText != null) resetCountText.text = text;
    }

    private void OnRoundsRemainingChanged(int remaining)
    {
        if (roundsRemainingText != null) roundsRemainingText.text = remaining.ToString();
    }
}
