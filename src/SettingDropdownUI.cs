/*
 * One settings row made of a label and a TMP_Dropdown. Initialize writes the name, fills the
 * options and selects the current index. Only then does it store the callback and add the
 * listener, so setup does not report a change. Afterwards each user selection passes its index to
 * the callback, and OnDestroy removes the listener.
 */
using System;
using TMPro;
using UnityEngine;

public class SettingDropdownUI : MonoBehaviour
{
    [SerializeField][Header("UI组件引用")] private TMP_Text nameText;
    [SerializeField] private TMP_Dropdown dropdown;
    
    private Action<int> onValueChanged;
    
    public void Initialize(string displayName, string[] options, int currentValue, 
                          Action<int> onChanged, string description = "")
    {
        // 设置拓展描述
        if (nameText != null)
        {
            nameText.text = displayName;
            if (!string.IsNullOrEmpty(description))
            {
                // The description is appended as rich text in smaller grey italics after the name.
                nameText.text = $"{nameText.text} <color=#3D3D3D><i><size=28>{description}</size></i></color>";
            }
        }
        
        if (dropdown != null)
        {
            // 先填充选项并设置当前值，最后再注册监听器，避免初始化时触发回调
            dropdown.ClearOptions();
            dropdown.AddOptions(new System.Collections.Generic.List<string>(options));
            
            // 设置当前值
            dropdown.value = currentValue;
            dropdown.RefreshShownValue();
            
            // 保存回调并注册事件监听
            onValueChanged = onChanged;
            dropdown.onValueChanged.AddListener(OnDropdownValueChanged);
        }
    }
    
    private void OnDropdownValueChanged(int value)
    {
        // 立即触发回调，更新设置
        onValueChanged?.Invoke(value);
    }
    
    private void OnDestroy()
    {
        // 清理事件监听
        if (dropdown != null)
        {
            dropdown.onValueChanged.RemoveListener(OnDropdownValueChanged);
        }
    }
}
