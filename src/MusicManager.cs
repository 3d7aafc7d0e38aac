/*
 * Plays looping background music as a set of tracks, each on its own child AudioSource, reached
 * through one static Instance. PlayMusic either refreshes a clip that is already active, revives
 * one that is still fading out, or creates a new track after stopping tracks according to the
 * Replace mode and the concurrency cap. Active tracks live in a list kept in descending priority
 * order and in a clip-keyed dictionary. Stopped tracks move to a fading-out dictionary until their
 * fade-out coroutine stops and destroys them. Each audible volume is the track's target volume
 * times the music volume from the save system's player settings.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// 全局音乐管理器
/// 支持多段音乐播放，通过优先级和Add/Replace模式控制
/// 使用AudioSource的优先级属性进行音频管理，避免Unity的voices限制
/// </summary>
public class MusicManager : MonoBehaviour
{
    public static MusicManager Instance { get; private set; }

    [Header("音乐配置")]
    [SerializeField] private float defaultFadeInDuration = 1.0f;
    [SerializeField] private float defaultFadeOutDuration = 1.0f;
    /// <summary>
    /// Caps the number of active tracks only; tracks already fading out are not counted, so more
    /// sources than this can be audible while a fade-out finishes.
    /// </summary>
    [SerializeField] private int maxConcurrentMusic = 3; // 最大同时播放音乐数
    /// <summary>
    /// Copied to each new AudioSource's priority, where Unity treats 0 as most important and 256 as
    /// least; it is separate from the track priority passed to PlayMusic.
    /// </summary>
    [SerializeField, Tooltip("音乐的AudioSource优先级(0-256)，0最高，用于防止被音效覆盖")]
    private int musicPriority = 0; // 音乐AudioSource优先级

    /// <summary>
    /// Kept sorted by track priority, highest first, so the last entry is the one
    /// StopLowestPriorityTrack removes.
    /// </summary>
    private List<MusicTrack> activeTracks = new List<MusicTrack>();
    /// <summary>
    /// Holds at most one active track per clip; IsPlaying reads only this dictionary.
    /// </summary>
    private Dictionary<AudioClip, MusicTrack> trackDictionary = new Dictionary<AudioClip, MusicTrack>();
    /// <summary>
    /// At most one running fade per AudioSource: starting a new fade stops the old one, which is
    /// what lets a fade-in cancel an unfinished fade-out.
    /// </summary>
    private Dictionary<AudioSource, Coroutine> fadeCoroutines = new Dictionary<AudioSource, Coroutine>();
    /// <summary>
    /// Entries are added by StopMusic and removed either when the fade-out finishes or when
    /// PlayMusic revives the clip.
    /// </summary>
    private Dictionary<AudioClip, MusicTrack> fadingOutTracks = new Dictionary<AudioClip, MusicTrack>(); // 正在淡出但仍保留以便恢复的音乐

    private void Awake()
    {
        // The first instance becomes the singleton; any later one destroys its whole GameObject.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// 播放音乐
    /// </summary>
    /// <param name="clip">音乐片段</param>
    /// <param name="priority">优先级（数值越大优先级越高）</param>
    /// <param name="mode">播放模式：覆盖或添加</param>
    /// <param name="fadeInDuration">淡入时长，-1使用默认值</param>
    /// <param name="volume">音量（0-1）</param>
    /// <returns>音频源引用</returns>
    public AudioSource PlayMusic(AudioClip clip, int priority = 0, MusicPlayMode mode = MusicPlayMode.Replace, float fadeInDuration = -1f, float volume = 1f)
    {
        if (clip == null)
        {
            Debug.LogWarning("音乐片段为空");
            return null;
        }

        // Any negative value, not just -1, selects the default.
        if (fadeInDuration < 0)
        {
            fadeInDuration = defaultFadeInDuration;
        }

        // 检查是否已经播放
        if (trackDictionary.TryGetValue(clip, out MusicTrack existingTrack))
        {
            // 更新优先级
            existingTrack.priority = priority;
            // For a clip that is already active no new source is made and the mode and fade
            // duration are ignored; only priority, target volume and playback state are refreshed.
            existingTrack.targetVolume = volume;
            
            // 优先级变化会影响排序，需要重新排序
            if (NeedResort(existingTrack))
            {
                // A full sort is used because a changed priority can move the track more than one
                // slot, while NeedResort only looks at its neighbours.
                SortTracksByPriority();
            }
            
            // 优先级变化会影响排序，并更新音量
            float settingsVolume = GetMusicVolumeFromSettings();
            float finalVolume = volume * settingsVolume;
            
            // 如果音量差异较大，直接更新音量
            if (Mathf.Abs(existingTrack.audioSource.volume - finalVolume) > 0.01f)
            {
                // The source jumps straight to the new level with no fade; for example volume 0.5
                // with settings 0.8 sets 0.4, unless the source is already within 0.01 of that.
                existingTrack.audioSource.volume = finalVolume;
            }
            
            if (!existingTrack.audioSource.isPlaying)
            {
                existingTrack.audioSource.Play();
            }
            return existingTrack.audioSource;
        }

        // 检查是否在淡出队列中（支持中断恢复）
        if (fadingOutTracks.TryGetValue(clip, out MusicTrack fadingOutTrack))
        {
            // 中断淡出，恢复播放
            fadingOutTracks.Remove(clip);
            
            // A clip that was stopped but is still fading out is revived on its same source; this
            // path returns before the Replace and concurrency steps, so reviving stops no other
            // track.
            fadingOutTrack.priority = priority;
            fadingOutTrack.targetVolume = volume;
            
            // 重新加入活跃列表
            activeTracks.Add(fadingOutTrack);
            trackDictionary[clip] = fadingOutTrack;
            // The track was appended just above, so InsertTrackSorted only has to move that last
            // element into place.
            InsertTrackSorted(fadingOutTrack);
            
            // 淡入恢复音量
            StartFadeIn(fadingOutTrack.audioSource, volume, fadeInDuration);
            
            // StartFadeIn has just replaced the fade-out coroutine on this source, so the fade-out
            // never stops or destroys it; the fade-in starts from whatever volume the fade-out had
            // reached.
            if (!fadingOutTrack.audioSource.isPlaying)
            {
                fadingOutTrack.audioSource.Play();
            }
            
            return fadingOutTrack.audioSource;
        }

        // 根据模式处理现有音乐
        if (mode == MusicPlayMode.Replace)
        {
            // 覆盖模式：停止所有低优先级或同优先级的音乐
            StopLowerPriorityTracks(priority);
        }

        // 检查是否超过最大同时播放数
        if (activeTracks.Count >= maxConcurrentMusic)
        {
            // 停止优先级最低的音乐
            StopLowestPriorityTrack();
        }

        // 创建新的音乐轨道
        GameObject trackObject = new GameObject($"Music_{clip.name}");
        // Each new track gets its own child GameObject named after the clip, which FadeOut
        // destroys once the track has faded out.
        trackObject.transform.SetParent(transform);
        
        AudioSource audioSource = trackObject.AddComponent<AudioSource>();
        audioSource.clip = clip;
        audioSource.loop = true;
        // Starts silent but playing so the fade-in coroutine can raise it from 0.
        audioSource.volume = 0;
        audioSource.playOnAwake = false;
        // 设置高优先级，确保音乐不会被音效的voices限制停止
        audioSource.priority = musicPriority;
        
        // 先设置音量为0，然后播放
        audioSource.Play();

        MusicTrack newTrack = new MusicTrack
        {
            audioSource = audioSource,
            clip = clip,
            priority = priority,
            targetVolume = volume
        };

        // Appended at the end first; InsertTrackSorted then moves it forward past lower
        // priorities.
        activeTracks.Add(newTrack);
        trackDictionary[clip] = newTrack;

        // 按优先级插入（优先级高的在前）
        InsertTrackSorted(newTrack);

        // 淡入
        StartFadeIn(audioSource, volume, fadeInDuration);

        return audioSource;
    }

    /// <summary>
    /// 停止指定音乐
    /// </summary>
    public void StopMusic(AudioSource audioSource, float fadeOutDuration = -1f)
    {
        if (audioSource == null)
        {
            return;
        }

        if (fadeOutDuration < 0)
        {
            fadeOutDuration = defaultFadeOutDuration;
        }

        // Searches active tracks only; a source that is already fading out, or unknown, matches
        // nothing and the call does nothing.
        for (int i = activeTracks.Count - 1; i >= 0; i--)
        {
            if (activeTracks[i].audioSource == audioSource)
            {
                // 从活跃列表移除，但保留到淡出字典以便中断时恢复
                var track = activeTracks[i];
                activeTracks.RemoveAt(i);
                
                if (trackDictionary.ContainsKey(track.clip))
                {
                    trackDictionary.Remove(track.clip);
                }
                
                // 记录正在淡出的音乐（支持中断）
                fadingOutTracks[track.clip] = track;
                
                // Passing the clip lets FadeOut drop the fading-out entry when it finishes; a
                // second stop of the same clip overwrites the earlier entry.
                StartFadeOut(audioSource, fadeOutDuration, track.clip);
                break;
            }
        }
    }

    /// <summary>
    /// 停止所有音乐
    /// </summary>
    public void StopAllMusic(float fadeOutDuration = -1f)
    {
        if (fadeOutDuration < 0)
        {
            fadeOutDuration = defaultFadeOutDuration;
        }

        // Walks backwards because each StopMusic call removes the entry it stops from
        // activeTracks.
        for (int i = activeTracks.Count - 1; i >= 0; i--)
        {
            StopMusic(activeTracks[i].audioSource, fadeOutDuration);
        }
    }

    /// <summary>
    /// 停止低优先级或同优先级的音乐
    /// </summary>
    private void StopLowerPriorityTracks(int priority)
    {
        // Backwards for the same reason as StopAllMusic. Example: active priorities 5, 3, 3 and a
        // Replace request at 3 stop both 3s and keep the 5, since equal priorities are stopped
        // too.
        for (int i = activeTracks.Count - 1; i >= 0; i--)
        {
            if (activeTracks[i].priority <= priority)
            {
                StopMusic(activeTracks[i].audioSource, defaultFadeOutDuration);
            }
        }
    }

    /// <summary>
    /// 停止优先级最低的音乐
    /// </summary>
    private void StopLowestPriorityTrack()
    {
        if (activeTracks.Count == 0)
        {
            return;
        }

        // The list is sorted highest first, so the last element has the lowest priority; among
        // equal lowest priorities, whichever sits last is stopped.
        MusicTrack lowestPriorityTrack = activeTracks[activeTracks.Count - 1];
        StopMusic(lowestPriorityTrack.audioSource, defaultFadeOutDuration);
    }

    /// <summary>
    /// 检查是否需要重新排序
    /// </summary>
    private bool NeedResort(MusicTrack track)
    {
        // Compares only with the neighbours and returns false when the track is not in the list.
        // Example: in 5, 4, 2, raising the 4 to 7 finds 5 < 7 before it, so a resort is needed.
        int index = activeTracks.IndexOf(track);
        if (index < 0) return false;

        // 检查前一个元素
        if (index > 0 && activeTracks[index - 1].priority < track.priority)
            return true;

        // 检查后一个元素
        if (index < activeTracks.Count - 1 && activeTracks[index + 1].priority > track.priority)
            return true;

        return false;
    }

    /// <summary>
    /// 按优先级插入轨道（优先级高的在前）
    /// </summary>
    private void InsertTrackSorted(MusicTrack newTrack)
    {
        // Assumes the new track is the last element and everything before it is already sorted,
        // then walks backwards swapping it one slot forward while the element ahead has a lower
        // priority. Example: 5, 2 plus a new 4 swaps to 5, 4, 2, then 5 >= 4 stops. A tie stops at
        // once, leaving the new track after existing equals.
        for (int i = activeTracks.Count - 2; i >= 0; i--)
        {
            if (activeTracks[i].priority >= newTrack.priority)
            {
                break;
            }

            activeTracks[i + 1] = activeTracks[i];
            activeTracks[i] = newTrack;
        }
    }

    /// <summary>
    /// 开始淡入
    /// </summary>
    private void StartFadeIn(AudioSource audioSource, float targetVolume, float duration)
    {
        if (fadeCoroutines.ContainsKey(audioSource))
        {
            StopCoroutine(fadeCoroutines[audioSource]);
            fadeCoroutines.Remove(audioSource);
        }

        fadeCoroutines[audioSource] = StartCoroutine(FadeIn(audioSource, targetVolume, duration));
    }

    /// <summary>
    /// 开始淡出
    /// </summary>
    private void StartFadeOut(AudioSource audioSource, float duration, AudioClip clip = null)
    {
        if (fadeCoroutines.ContainsKey(audioSource))
        {
            StopCoroutine(fadeCoroutines[audioSource]);
            fadeCoroutines.Remove(audioSource);
        }

        fadeCoroutines[audioSource] = StartCoroutine(FadeOut(audioSource, duration, clip));
    }

    /// <summary>
    /// 淡入协程
    /// </summary>
    private IEnumerator FadeIn(AudioSource audioSource, float targetVolume, float duration)
    {
        // Interpolates from the source's current volume to the target and multiplies by the
        // settings volume read once when the fade begins; unscaled time keeps fades running while
        // Time.timeScale is 0.
        float startVolume = audioSource.volume;
        float elapsed = 0f;
        float settingsVolume = GetMusicVolumeFromSettings();

        // With duration 0 the loop is skipped and the final volume is set at once; Mathf.Lerp
        // clamps t, so the last step never overshoots.
        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            float t = elapsed / duration;
            audioSource.volume = Mathf.Lerp(startVolume, targetVolume, t) * settingsVolume;
            yield return null;
        }

        audioSource.volume = targetVolume * settingsVolume;
        fadeCoroutines.Remove(audioSource);
    }

    /// <summary>
    /// 淡出协程
    /// </summary>
    private IEnumerator FadeOut(AudioSource audioSource, float duration, AudioClip clip = null)
    {
        // Runs to the end even though the track has left the active list; only a new fade on the
        // same source cancels it, which is how a revived clip survives.
        float startVolume = audioSource.volume;
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.unscaledDeltaTime;
            float t = elapsed / duration;
            // Fades from the source's current, already scaled volume straight to 0, so no settings
            // multiplier is applied here.
            audioSource.volume = Mathf.Lerp(startVolume, 0, t);
            yield return null;
        }

        audioSource.volume = 0;
        // Stopping, removing the fading-out entry and destroying all happen only after the full
        // duration.
        audioSource.Stop();
        fadeCoroutines.Remove(audioSource);
        
        // 从 fadingOutTracks 中移除
        if (clip != null && fadingOutTracks.ContainsKey(clip))
        {
            // Removed by clip, so it drops whatever entry that clip currently has.
            fadingOutTracks.Remove(clip);
        }

        if (audioSource != null && audioSource.gameObject != null)
        {
            // Destroys the track's child GameObject, which also removes its AudioSource.
            Destroy(audioSource.gameObject);
        }
    }

    /// <summary>
    /// 获取音乐设置音量
    /// </summary>
    private float GetMusicVolumeFromSettings()
    {
        if (SaveSystem.Instance != null)
        {
            return SaveSystem.Instance.playerSettings.musicVolume;
        }
        // Without a SaveSystem instance music plays at its plain target volume.
        return 1f;
    }

    /// <summary>
    /// 实时更新音乐音量（调用此方法当用户修改音乐设置时）
    /// </summary>
    public void UpdateAllVolumes()
    {
        // Sets every active track straight to target volume times the settings volume; tracks
        // fading out are left alone, and a fade-in still running keeps writing its own value on
        // later frames.
        float settingsVolume = GetMusicVolumeFromSettings();
        foreach (var track in activeTracks)
        {
            if (track.audioSource != null)
            {
                track.audioSource.volume = track.targetVolume * settingsVolume;
            }
        }
    }

    /// <summary>
    /// 排序所有轨道（按优先级降序）
    /// </summary>
    private void SortTracksByPriority()
    {
        // Descending by track priority; List.Sort is not stable, so tracks with equal priority may
        // change order.
        activeTracks.Sort((a, b) => b.priority.CompareTo(a.priority));
    }

    /// <summary>
    /// 获取当前播放的音乐数量
    /// </summary>
    public int GetActiveTrackCount()
    {
        return activeTracks.Count;
    }

    /// <summary>
    /// 获取指定音乐的播放状态
    /// </summary>
    public bool IsPlaying(AudioClip clip)
    {
        // True only for active tracks; a clip still audible while fading out returns false.
        return trackDictionary.ContainsKey(clip);
    }
}


/// <summary>
/// 音乐轨道类
/// </summary>
public class MusicTrack
{
    public AudioSource audioSource;
    public AudioClip clip;
    /// <summary>
    /// Track priority used for Replace and eviction ordering, where larger wins; it is independent
    /// of AudioSource.priority.
    /// </summary>
    public int priority;
    /// <summary>
    /// The requested 0-1 volume before the settings multiplier; UpdateAllVolumes and fade-ins scale
    /// it.
    /// </summary>
    public float targetVolume;
}
