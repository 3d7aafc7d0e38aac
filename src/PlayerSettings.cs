/*
 * Holds the player's graphics, audio and game options as serializable fields, each tagged with
 * attributes that put it in a group and describe its settings control. The resolution dropdown
 * stores only an index, and UpdateResolution turns it into a width and height through a static
 * table whose order matches the dropdown labels. ApplySettings pushes every value to the screen,
 * frame rate, quality, vsync and audio, then raises a global settings-changed event.
 * ApplyAudioSettings repeats only the audio part.
 */
using System;
using UnityEngine;

[System.Serializable]
public class PlayerSettings : ISaveable
{
    // 分辨率选项：宽 x 高
    private static readonly (int width, int height)[] resolutions = new (int, int)[]
    {
        (1280, 720),   // 720p
        (1366, 768),   // 768p
        (1600, 900),   // 900p
        (1920, 1080),  // 1080p
        (2560, 1440),  // 2K
        (3840, 2160)   // 4K
    };

    /// <summary>
    /// Returns a fixed ID, so every instance maps to the same save entry.
    /// </summary>
    public string GetDataID()
    {
        return "PlayerSettings";
    }

    /// <summary>
    /// Index into the resolutions table, so its six labels must stay in the same order as that
    /// table. Default 3 selects (1920, 1080), which matches the non-serialized defaults below.
    /// </summary>
    [SettingGroup("图形设置"), DropdownSetting("分辨率", new string[]
    {
        "1280x720",
        "1366x768",
        "1600x900",
        "1920x1080",
        "2560x1440",
        "3840x2160"
    }, "仅在PC端生效", 0)]
    public int resolutionIndex = 3; // 默认1920x1080

    // 这些是实际使用的值，不参与序列化
    [System.NonSerialized]
    public int resolutionWidth = 1920;

    /// <summary>
    /// Like resolutionWidth, this is rebuilt from resolutionIndex by UpdateResolution rather than
    /// stored.
    /// </summary>
    [System.NonSerialized]
    public int resolutionHeight = 1080;

    /// <summary>
    /// Values 0, 1 and 2 follow the label order and map to exclusive fullscreen, windowed and
    /// borderless in ApplySettings. The default 0 is fullscreen.
    /// </summary>
    [SettingGroup("图形设置"), DropdownSetting("窗口模式", new string[] { "全屏", "窗口化", "无边框" }, "仅在PC端生效", 1)]
    public int windowMode;

    [SettingGroup("图形设置"), ToggleSetting("垂直同步", "消除画面撕裂，但可能增加输入延迟", 2)]
    public bool vSync = true;

    /// <summary>
    /// Passed unchanged as the index to QualitySettings.SetQualityLevel, so the default 2 selects
    /// the third configured level.
    /// </summary>
    [SettingGroup("图形设置"), DropdownSetting("画质等级", new string[]
    {
        "极低",
        "低",
        "中等",
        "高",
        "极高",
        "超高"
    }, "", 3)]
    public int qualityLevel = 2;

    /// <summary>
    /// Copied to Application.targetFrameRate in ApplySettings, with a slider range of 30 to 240.
    /// </summary>
    [SettingGroup("图形设置"), SliderSetting("目标帧率", 30, 240, true, "推荐60-120，过高可能导致发热", 4)]
    public int targetFrameRate = 120;

    [SettingGroup("图形设置"), ToggleSetting("植物图层前置", "将植物渲染到指定前置图层，植物生成时生效", 7)]
    public bool plantForegroundLayerEnabled = false;
    /// <summary>
    /// Muting never overwrites this value. ApplySettings writes 0 to AudioListener.volume instead,
    /// so unmuting restores the previous level.
    /// </summary>
    [SettingGroup("音频设置"), SliderSetting("主音量", 0f, 1f, false, "总体音量大小", 10)]
    public float masterVolume = 1f;

    [SettingGroup("音频设置"), SliderSetting("音乐音量", 0f, 1f, false, "", 11)]
    public float musicVolume = 0.80f;

    [SettingGroup("音频设置"), SliderSetting("音效音量", 0f, 1f, false, "", 12)]
    public float sfxVolume = 1f;

    [SettingGroup("音频设置"), ToggleSetting("静音", "", 14)]
    public bool mute = false;

    [SettingGroup("游戏设置"), DropdownSetting("语言", new string[] { "简体中文" }, "", 24)]
    public int languageIndex = 0;

    [SettingGroup("游戏设置"), ToggleSetting("显示错误弹窗", "程序发生错误时自动显示弹窗并提供复制功能，更改后重启游戏生效", 25)]
    public bool showErrorPopup = false;

    [SettingGroup("游戏设置"), ToggleSetting("包含详细堆栈信息", "错误弹窗中是否包含详细的堆栈跟踪信息", 26)]
    public bool includeStackTraceInError = false;

    [SettingGroup("游戏设置"), DropdownSetting("地面图形", new string[]
    {
        "深哑灰细金属勾边六边形",
        "高对比黑灰哑面局部高光六边形",
        "均匀中灰柔光微弱内阴影六边形",
        "浅灰颗粒强反差暗角六边形",
        "中灰渐变中心柔和高光六边形"
    }, "更改地面瓷砖的视觉样式", 27)]
    public int groundGraphicIndex = 2;

    [SettingGroup("游戏设置"), ToggleSetting("战斗加速", "战斗中是否加快战斗速度，可能导致卡顿，不推荐开启", 3)]
    public bool isBattleSpeedUp = false;

    [SettingGroup("游戏设置"), ToggleSetting("战斗减速", "战斗中是否减慢战斗速度，可能导致效果不理想，不推荐开启", 4)]
    public bool isBattleSpeedDown = false;

    [SettingGroup("游戏设置"), ToggleSetting("点击移动", "<color=red>此功能已被删除</color>", 28)]
    public bool enableClickToMove = false;

    [SettingGroup("游戏设置"), ToggleSetting("显示植物血量", "在植物上方显示当前血量与护盾量", 6)]
    public bool showPlantHealthDisplay = true;

    [SettingGroup("游戏设置"), ToggleSetting("显示选择世界界面开启时动效", "关闭后，选择世界时将不再播放世界入场动效", 2)]
    public bool showWorldSelectMenuStartEffect = true;

    [SettingGroup("游戏设置"), ToggleSetting("相机抖动效果", "关闭后，爆炸等特效将不再产生抖动效果，不推荐关闭", 1)]
    public bool showCameraShake = true;

    /// <summary>
    /// Slider from 0 to 2, where 1 is the standard strength.
    /// </summary>
    [SettingGroup("游戏设置"), SliderSetting("相机抖动强度", 0f, 2f, false, "调整相机抖动的强度，1为标准强度", 1)]
    public float cameraShakeIntensity = 1f;

    /// <summary>
    /// Fills resolutionWidth and resolutionHeight from the default index so they agree from the
    /// start.
    /// </summary>
    public PlayerSettings()
    {
        // 初始化时根据默认索引设置分辨率
        UpdateResolution();
    }

    /// <summary>
    /// An index out of range (negative, or 6 and above) leaves width and height at their previous
    /// values instead of throwing.
    /// </summary>
    public void UpdateResolution()
    {
        if (resolutionIndex >= 0 && resolutionIndex < resolutions.Length)
        {
            resolutionWidth = resolutions[resolutionIndex].width;
            resolutionHeight = resolutions[resolutionIndex].height;
        }
    }

    /// <summary>
    /// Recomputes the resolution first so that a loaded or changed resolutionIndex takes effect. It
    /// then applies display, frame rate, quality, vsync and audio, and raises the settings-changed
    /// event last so that listeners read values that are already applied.
    /// </summary>
    public void ApplySettings()
    {
        // 更新分辨率
        UpdateResolution();

        // 应用分辨率（仅在PC端生效）
        FullScreenMode fullscreenMode;
        // Any value other than 0, 1 or 2 falls back to exclusive fullscreen.
        switch (windowMode)
        {
            case 0: // 全屏
                fullscreenMode = FullScreenMode.ExclusiveFullScreen;
                break;
            case 1: // 窗口化
                fullscreenMode = FullScreenMode.Windowed;
                break;
            case 2: // 无边框
                fullscreenMode = FullScreenMode.FullScreenWindow;
                break;
            default:
                fullscreenMode = FullScreenMode.ExclusiveFullScreen;
                break;
        }
        // 注意：此分辨率设置仅在PC端生效，在手机上运行时调用此方法不会改变屏幕分辨率
        Screen.SetResolution(resolutionWidth, resolutionHeight, fullscreenMode);
        Debug.Log($"已在电脑端编译环境应用分辨率: {resolutionWidth}x{resolutionHeight}, 窗口模式={windowMode}");

        // 应用目标帧率
        Application.targetFrameRate = targetFrameRate;

        // 应用画质等级
        QualitySettings.SetQualityLevel(qualityLevel, true);

        // 应用垂直同步（画质等级会重置垂直同步，所以在其后设置）
        QualitySettings.vSyncCount = vSync ? 1 : 0;

        // 应用音频设置
        AudioListener.volume = mute ? 0 : masterVolume;

        // 直接更新所有AudioManager的音量
        UpdateAudioManagers();

        Debug.Log($"设置已应用: 分辨率={resolutionWidth}x{resolutionHeight}, 帧率={targetFrameRate}");

        // 通知其他系统设置已更改
        EventHandler.CallGameSettingsChangedEvent();
    }

    /// <summary>
    /// Each manager singleton is refreshed only when its instance exists, so the call does nothing
    /// for a manager that is absent.
    /// </summary>
    private void UpdateAudioManagers()
    {
        // 更新MusicManager
        if (MusicManager.Instance != null)
        {
            MusicManager.Instance.UpdateAllVolumes();
        }

        // 更新AudioManager
        if (AudioManager.Instance != null)
        {
            AudioManager.Instance.UpdateAllVolumes();
        }
    }

    /// <summary>
    /// Audio-only path that applies the same listener volume rule and manager refresh as
    /// ApplySettings, without the resolution change, the logs or the settings-changed event.
    /// </summary>
    public void ApplyAudioSettings()
    {
        AudioListener.volume = mute ? 0 : masterVolume;
        UpdateAudioManagers();
    }
}
