/*
 * Starts a clip through MusicManager whenever its GameObject is enabled, optionally after a delay,
 * and stops it with a fade when the object is disabled or destroyed. The returned AudioSource is
 * kept so Stop and SetVolume act on that same track.
 */
using UnityEngine;

/// <summary>
/// 场景音乐播放器组件
/// 挂载到场景的物体上，在物体激活时播放音乐
/// </summary>
public class SceneMusicPlayer : MonoBehaviour
{
    [Header("音乐配置")]
    [SerializeField] private AudioClip musicClip;
    
    [Header("播放设置")]
    [SerializeField, Tooltip("优先级，数值越大优先级越高")] private int priority = 0;
    [SerializeField, Tooltip("播放模式：覆盖（停止低优先级音乐）或添加（不停止其他音乐）")] 
    private MusicPlayMode playMode = MusicPlayMode.Replace;
    [SerializeField, Tooltip("延迟播放时间（秒）")] private float playDelay = 0f;
    
    [Header("音量控制")]
    [SerializeField, Range(0f, 1f)] private float volume = 1f;
    
    [Header("淡入淡出")]
    [SerializeField, Tooltip("淡入时长（秒），-1表示使用默认值")] private float fadeInDuration = -1f;
    [SerializeField, Tooltip("淡出时长（秒），-1表示使用默认值")] private float fadeOutDuration = -1f;
    
    /// <summary>
    /// Checked in OnEnable, so playback starts again on every enable, not only the first.
    /// </summary>
    [Header("播放时机")]
    [SerializeField, Tooltip("是否在Start时自动播放")] private bool playOnStart = true;
    
    private AudioSource currentAudioSource;
    private bool hasPlayed;

    private void OnEnable()
    {
        if (playOnStart)
        {
            if (playDelay > 0f)
            {
                // A delayed Play is cancelled in OnDisable, so disabling before the delay passes
                // plays nothing.
                Invoke(nameof(Play), playDelay);
            }
            else
            {
                Play();
            }
        }
    }

    /// <summary>
    /// 播放音乐
    /// </summary>
    public void Play()
    {
        if (musicClip == null)
        {
            Debug.LogWarning($"SceneMusicPlayer [{gameObject.name}]: 音乐片段为空");
            return;
        }

        if (MusicManager.Instance == null)
        {
            Debug.LogWarning($"SceneMusicPlayer [{gameObject.name}]: MusicManager未找到");
            return;
        }

        // 如果已经播放过且在播放中，不再重复播放
        if (hasPlayed && currentAudioSource != null)
        {
            Debug.Log($"SceneMusicPlayer [{gameObject.name}]: 音乐已在播放中");
            return;
        }

        // If the clip is already active, the manager returns that existing source, so two players
        // with the same clip share one track and stopping either one fades it out for both.
        currentAudioSource = MusicManager.Instance.PlayMusic(
            musicClip, 
            priority, 
            playMode, 
            fadeInDuration, 
            volume
        );
        
        hasPlayed = true;
        Debug.Log($"SceneMusicPlayer [{gameObject.name}]: 开始播放音乐 {musicClip.name}");
    }

    /// <summary>
    /// 停止音乐
    /// </summary>
    public void Stop()
    {
        if (currentAudioSource != null && MusicManager.Instance != null)
        {
            // A negative fadeOutDuration makes the manager use its default.
            MusicManager.Instance.StopMusic(currentAudioSource, fadeOutDuration);
            currentAudioSource = null;
            hasPlayed = false;
            Debug.Log($"SceneMusicPlayer [{gameObject.name}]: 停止音乐");
        }
    }

    private void OnDestroy()
    {
        // Unity runs OnDisable before OnDestroy, so Stop has normally already run by now and this
        // call finds no source.
        Stop();
    }

    private void OnDisable()
    {
        CancelInvoke(nameof(Play));
        Stop();
    }

    /// <summary>
    /// 设置音乐片段
    /// </summary>
    public void SetMusicClip(AudioClip clip)
    {
        musicClip = clip;
    }

    /// <summary>
    /// 设置优先级
    /// </summary>
    public void SetPriority(int newPriority)
    {
        priority = newPriority;
    }

    /// <summary>
    /// 设置播放模式
    /// </summary>
    public void SetPlayMode(MusicPlayMode mode)
    {
        playMode = mode;
    }

    /// <summary>
    /// 设置音量
    /// </summary>
    public void SetVolume(float newVolume)
    {
        volume = Mathf.Clamp01(newVolume);
        
        // 如果当前正在播放，直接设置AudioSource音量
        if (currentAudioSource != null)
        {
            // Written straight to the source, without the settings multiplier and without changing
            // the manager's target volume, so UpdateAllVolumes or a running fade will replace it;
            // the stored volume is also used by the next Play.
            currentAudioSource.volume = volume;
        }
    }
}
