using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 选择奇物界面的按钮：确认、重置（显示剩余次数）与剩余轮数，经 ChooseCurio_* 事件与 ChooseCurioManager 通信
/// </summary>
public class ChooseCurioUIManager : MonoBehaviour
{
    [SerializeField] private Button confirmButton;
    [SerializeField] private Button resetButton;
    [SerializeField] private TMP_Text resetCountText;
    [SerializeField] private TMP_Text roundsRemainingText;

    private void Awake()
    {
        confirmButton?.onClick.AddListener(EventHandler.CallChooseCurio_ConfirmRequested);
        resetButton?.onClick.AddListener(EventHandler.CallChooseCurio_ResetRequested);
    }

    private void OnEnable()
    {
        EventHandler.ChooseCurio_ConfirmUIChangedEvent += OnConfirmUIChanged;
        EventHandler.ChooseCurio_ResetUIChangedEvent += OnResetUIChanged;
        EventHandler.ChooseCurio_RoundsRemainingChangedEvent += OnRoundsRemainingChanged;
    }

    private void OnDisable()
    {
        EventHandler.ChooseCurio_ConfirmUIChangedEvent -= OnConfirmUIChanged;
        EventHandler.ChooseCurio_ResetUIChangedEvent -= OnResetUIChanged;
        EventHandler.ChooseCurio_RoundsRemainingChangedEvent -= OnRoundsRemainingChanged;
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
