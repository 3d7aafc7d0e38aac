/*
 * One settings row with a label, a Slider and a value readout. Initialize sets the range,
 * whole-number mode and current value before it stores the callback and adds the listener, then
 * prints the starting value. Every later slider change updates the readout first and then invokes
 * the callback with the raw float. OnDestroy removes the listener.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SettingSliderUI : MonoBehaviour
{
    [SerializeField][Header("UI组件引用")] private TMP_Text nameText;
    [SerializeField] private Slider slider;
    [SerializeField] private TMP_Text valueText;
    
    private Action<float> onValueChanged;
    private bool isWholeNumbers;
    
    public void Initialize(string displayName, float minValue, float maxValue, 
                          float currentValue, bool wholeNumbers, Action<float> onChanged, string description = "")
    {
        // 设置拓展描述
        if (nameText != null)
        {
            nameText.text = displayName;
            if (!string.IsNullOrEmpty(description))
            {
                nameText.text = $"{nameText.text} <color=#3D3D3D><i><size=28>{description}</size></i></color>";
            }
        }
        
        // Must be set before UpdateValueText below, which reads it.
        isWholeNumbers = wholeNumbers;
        
        if (slider != null)
        {
            slider.minValue = minValue;
            slider.maxValue = maxValue;
            slider.wholeNumbers = wholeNumbers;
            // Assigned before the listener exists, so setup does not raise the callback.
            slider.value = currentValue;
            
            // 保存回调并注册事件监听
            onValueChanged = onChanged;
            slider.onValueChanged.AddListener(OnSliderValueChanged);
        }
        
        UpdateValueText(currentValue);
    }
    
    private void OnSliderValueChanged(float value)
    {
        UpdateValueText(value);
        // 立即触发回调，更新设置
        onValueChanged?.Invoke(value);
    }
    
    private void UpdateValueText(float value)
    {
        if (valueText != null)
        {
            if (isWholeNumbers)
            {
                // Example: 3.6 shows as "4".
                valueText.text = Mathf.RoundToInt(value).ToString();
            }
            else
            {
                // Two decimals, e.g. 0.756 shows as "0.76".
                valueText.text = value.ToString("F2");
            }
        }
    }
    
    private void OnDestroy()
    {
        // 清理事件监听
        if (slider != null)
        {
            slider.onValueChanged.RemoveListener(OnSliderValueChanged);
        }
    }
}
