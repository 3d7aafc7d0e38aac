/*
 * Stores an editable asset of sound entries and answers lookups by name or list position within
 * this one asset. Each entry pairs a clip with its name, looping, volume, pitch and per-sound
 * overlap settings. AudioManager merges the audioClips lists of several such assets when it loads.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 音效数据配置表
/// 用于在Inspector中配置和管理游戏中的音效资源
/// </summary>
[CreateAssetMenu(fileName = "AudioClipDataSO", menuName = "Audio/Audio Clip Data SO")]
public class AudioClipDataSO : ScriptableObject
{
    [Header("音效配置集合")]
    public List<AudioClipData> audioClips = new List<AudioClipData>();

    [Header("全局设置")]
    [Range(0f, 1f)]
    public float globalVolume = 1f;

    /// <summary>
    /// 通过音效名称获取对应的音效数据
    /// </summary>
    /// <param name="clipName">音效名称</param>
    /// <returns>匹配的音效数据，未找到则返回null</returns>
    public AudioClipData GetAudioClipByName(string clipName)
    {
        // Returns the first entry whose name matches exactly (ordinal, case-sensitive), so a later
        // entry with the same name is never found here; no match gives null.
        return audioClips.Find(clip => clip.clipName == clipName);
    }

    /// <summary>
    /// 通过索引获取音效数据
    /// </summary>
    /// <param name="index">音效索引（0到audioClips.Count-1）</param>
    /// <returns>对应的音效数据，索引无效则返回null</returns>
    public AudioClipData GetAudioClipByIndex(int index)
    {
        // With 3 entries, indices 0 to 2 return an entry, while 3 or -1 return null.
        if (index >= 0 && index < audioClips.Count)
        {
            return audioClips[index];
        }
        return null;
    }

    /// <summary>
    /// 获取总音效数量
    /// </summary>
    /// <returns>音效总数</returns>
    public int GetClipCount()
    {
        return audioClips.Count;
    }
}

/// <summary>
/// 单个音效的配置数据类
/// </summary>
[System.Serializable]
public class AudioClipData
{
    [Header("基础信息")]
    public string clipName;
    public AudioClip audioClip;
    public bool loop;

    [Header("播放参数")]
    [Range(0f, 1f)]
    public float volume = 1f;
    [Range(0.1f, 3f)]
    public float pitch = 1f;

    [Header("播放限制")]
    public bool enableMaxPlayLimit = false;
    [Range(1, 10)]
    public int maxConcurrentPlays = 3;
    [Range(0f, 1f)]
    public float volumeDecayPerInstance = 0.2f;

    [Header("描述信息")]
    [TextArea(2, 3)]
    public string description;
}
