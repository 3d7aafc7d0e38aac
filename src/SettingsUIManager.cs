/*
 * Builds the settings screen at runtime by reflection over the public instance fields of
 * PlayerSettings that carry a SettingAttribute. These are sorted by its order, and each gets a row
 * under the content for its SettingGroupAttribute name. Start reads the settings object, builds
 * the group dictionaries, sets up three ImageToggle tabs and then starts a coroutine that creates
 * rows five per frame. Tab indices 0 to 2 map to the three group names in the fixed order used by
 * SwitchContent, which shows only the matching parent content. Every row callback writes its field
 * on the settings object by reflection and saves at once.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DG.Tweening;
using TMPro;
using UnityEngine;

public class SettingsUIManager : MonoBehaviour
{
    [Header("界面引用")]
    [SerializeField] private ImageToggle imageToggle;
    [SerializeField] private ImageToggle audioToggle;
    [SerializeField] private ImageToggle gameToggle;
    
    [Header("父级内容区域（用于显示隐藏）")]
    [SerializeField] private GameObject imageParentContent;
    [SerializeField] private GameObject audioParentContent;
    [SerializeField] private GameObject gameParentContent;
    
    [SerializeField][Header("生成位置内容区域")] private Transform imageGenerateContent;
    [SerializeField] private Transform audioGenerateContent;
    [SerializeField] private Transform gameGenerateContent;
    
    [Header("UI预制体")]
    [SerializeField] private GameObject dropdownPrefab;
    [SerializeField] private GameObject sliderPrefab;
    
    [Header("当前分组显示")]
    [SerializeField] private TMP_Text currentGroupText;
    
    
    /// <summary>
    /// Keys must equal SettingGroupAttribute.groupName exactly; a field whose group is not a key
    /// gets a warning and no row.
    /// </summary>
    private Dictionary<string, Transform> groupGenerateContents;
    private Dictionary<string, GameObject> groupParentContents;
    private int currentSelectedIndex = 0;
    /// <summary>
    /// Example: 12 fields create rows 1 to 5 in Start's frame, rows 6 to 10 in the next frame and
    /// rows 11 to 12 in the third.
    /// </summary>
    private const int ItemsPerFrame = 5; // 每帧生成多少个UI项
    /// <summary>
    /// The row callbacks write into this object before each save.
    /// </summary>
    private PlayerSettings settings;
    
    private void Start()
    {
        // SaveSystem.Instance must already exist here. The dictionaries are built before the
        // toggles because SelectToggle, run during toggle setup, reads groupParentContents.
        settings = SaveSystem.Instance.playerSettings;
        
        // 初始化分组内容区域
        InitializeGroupContents();
        
        // 初始化ImageToggle
        InitializeToggles();
        
        // 开始协程生成所有设置项
        StartCoroutine(GenerateAllSettingsUI());
    }
    
    private void InitializeGroupContents()
    {
        groupGenerateContents = new Dictionary<string, Transform>
        {
            { "图形设置", imageGenerateContent },
            { "音频设置", audioGenerateContent },
            { "游戏设置", gameGenerateContent }
        };
        
        groupParentContents = new Dictionary<string, GameObject>
        {
            { "图形设置", imageParentContent },
            { "音频设置", audioParentContent },
            { "游戏设置", gameParentContent }
        };
    }
    
    private void InitializeToggles()
    {
        // 使用标签设置选中状态
        imageToggle.Initialize(0, 0.2f, Ease.OutQuad, true);
        audioToggle.Initialize(1, 0.2f, Ease.OutQuad, true);
        gameToggle.Initialize(2, 0.2f, Ease.OutQuad, true);
        
        // 注册点击事件
        imageToggle.OnToggleClicked += OnToggleClicked;
        audioToggle.OnToggleClicked += OnToggleClicked;
        gameToggle.OnToggleClicked += OnToggleClicked;
        
        // 初始化选中第一个
        SelectToggle(0);
    }
    
    private void OnToggleClicked(int index)
    {
        // Clicking the already active tab does nothing.
        if (currentSelectedIndex != index)
        {
            SelectToggle(index);
        }
    }
    
    private void SelectToggle(int index)
    {
        // 使用标签设置选中状态
        imageToggle.SetSelected(index == 0);
        audioToggle.SetSelected(index == 1);
        gameToggle.SetSelected(index == 2);
        
        currentSelectedIndex = index;
        
        // 切换显示的内容区域
        SwitchContent(index);
    }
    
    private void SwitchContent(int index)
    {
        // 关闭所有分组的父级内容区域
        foreach (var kvp in groupParentContents)
        {
            // Every parent is hidden first, so an index outside 0 to 2 leaves none visible and the
            // group label unchanged.
            kvp.Value.SetActive(false);
        }
        
        // 根据索引显示对应的父级内容区域
        string[] groupOrder = { "图形设置", "音频设置", "游戏设置" };
        if (index >= 0 && index < groupOrder.Length)
        {
            string groupName = groupOrder[index];
            if (groupParentContents.ContainsKey(groupName))
            {
                groupParentContents[groupName].SetActive(true);
                // 更新当前分组文本
                if (currentGroupText != null)
                {
                    currentGroupText.text = groupName;
                }
            }
        }
    }
    
    private IEnumerator GenerateAllSettingsUI()
    {
        var fields = GetSettingFields();
        int processedCount = 0;
        
        foreach (var field in fields)
        {
            GenerateSettingUI(field);
            processedCount++;
            
            // 每帧处理一定数量的项目，避免阻塞
            if (processedCount % ItemsPerFrame == 0)
            {
                yield return null;
            }
        }
        
        Debug.Log($"设置UI生成完成，共生成 {processedCount} 个设置项");
    }
    
    private List<FieldInfo> GetSettingFields()
    {
        // OrderBy is stable, so fields with equal order keep the order GetFields returned them in.
        return typeof(PlayerSettings)
            .GetFields(BindingFlags.Instance | BindingFlags.Public)
            .Where(f => f.GetCustomAttribute<SettingAttribute>() != null)
            .OrderBy(f => f.GetCustomAttribute<SettingAttribute>().order)
            .ToList();
    }
    
    private void GenerateSettingUI(FieldInfo field)
    {
        var attr = field.GetCustomAttribute<SettingAttribute>();
        var groupAttr = field.GetCustomAttribute<SettingGroupAttribute>();
        
        // Fields without a group attribute get no row.
        if (attr == null || groupAttr == null)
            return;
        
        // 根据分组确定目标Content
        Transform targetContent = GetContentForGroup(groupAttr.groupName);
        if (targetContent == null)
        {
            Debug.LogWarning($"未找到分组 '{groupAttr.groupName}' 对应的Content");
            return;
        }
        
        // 根据Attribute类型生成相应的UI
        if (attr is DropdownSettingAttribute dropdownAttr)
        {
            GenerateDropdownUI(field, dropdownAttr, targetContent);
        }
        else if (attr is ToggleSettingAttribute toggleAttr)
        {
            GenerateToggleUI(field, toggleAttr, targetContent);
        }
        else if (attr is SliderSettingAttribute sliderAttr)
        {
            GenerateSliderUI(field, sliderAttr, targetContent);
        }
    }
    
    private Transform GetContentForGroup(string groupName)
    {
        if (!groupGenerateContents.ContainsKey(groupName))
            return null;
        
        return groupGenerateContents[groupName];
    }
    
    private void GenerateDropdownUI(FieldInfo field, DropdownSettingAttribute attr, Transform parent)
    {
        var ui = Instantiate(dropdownPrefab, parent).GetComponent<SettingDropdownUI>();
        if (ui != null)
        {
            // The cast requires an int field; the chosen option index is stored unchanged.
            ui.Initialize(
                attr.displayName,
                attr.options,
                (int)field.GetValue(settings),
                (value) => {
                    field.SetValue(settings, value);
                    SaveSettings();
                },
                attr.description
            );
        }
    }
    
    private void GenerateToggleUI(FieldInfo field, ToggleSettingAttribute attr, Transform parent)
    {
        // Toggle类型也使用下拉框实现
        var ui = Instantiate(dropdownPrefab, parent).GetComponent<SettingDropdownUI>();
        if (ui != null)
        {
            // Index 0 stands for false and 1 for true, so a true field starts on the second
            // option.
            string[] toggleOptions = { "关闭", "开启" };
            bool currentValue = (bool)field.GetValue(settings);
            
            ui.Initialize(
                attr.displayName,
                toggleOptions,
                currentValue ? 1 : 0,
                (value) => {
                    field.SetValue(settings, value == 1);
                    SaveSettings();
                },
                attr.description
            );
        }
    }
    
    private void GenerateSliderUI(FieldInfo field, SliderSettingAttribute attr, Transform parent)
    {
        var ui = Instantiate(sliderPrefab, parent).GetComponent<SettingSliderUI>();
        if (ui != null)
        {
            // 根据字段类型进行转换
            if (field.FieldType == typeof(int))
            {
                int currentValue = (int)field.GetValue(settings);
                ui.Initialize(
                    attr.displayName,
                    attr.minValue,
                    attr.maxValue,
                    currentValue,
                    attr.wholeNumbers,
                    (sliderValue) => {
                        field.SetValue(settings, Mathf.RoundToInt(sliderValue));
                        SaveSettings();
                    },
                    attr.description
                );
            }
            else if (field.FieldType == typeof(float))
            {
                float currentValue = (float)field.GetValue(settings);
                ui.Initialize(
                    attr.displayName,
                    attr.minValue,
                    attr.maxValue,
                    currentValue,
                    attr.wholeNumbers,
                    (sliderValue) => {
                        // Float fields receive the slider value as is.
                        field.SetValue(settings, sliderValue);
                        SaveSettings();
                    },
                    attr.description
                );
            }
        }
    }
    
    private void SaveSettings()
    {
        // Each change saves immediately, so dragging a slider saves on every value change the
        // slider reports.
        SaveSystem.Instance.SavePlayerSettings();
    }
    
    private void OnDestroy()
    {
        // 清理事件监听
        if (imageToggle != null)
        {
            // Unsubscribing keeps the toggles from calling this destroyed manager.
            imageToggle.OnToggleClicked -= OnToggleClicked;
        }
        if (audioToggle != null)
        {
            audioToggle.OnToggleClicked -= OnToggleClicked;
        }
        if (gameToggle != null)
        {
            gameToggle.OnToggleClicked -= OnToggleClicked;
        }
    }
}
