/*
 * Plays one randomly chosen clip from an Inspector-configured group, selected by the group's list
 * index, through the shared AudioManager. Playback goes through PlaySoundByClip, so a clip only
 * sounds if some loaded data asset also registers it; otherwise the manager logs a warning.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 可通过索引手动播放对应分组音频的播放器
/// 用于播放分组音效：每个分组内随机播放该分组下的任意音效
/// </summary>
public class AudioGroupPlayer : MonoBehaviour
{
    [Header("音效组配置")]
    [SerializeField] private List<AudioGroup> audioGroups = new List<AudioGroup>();

    /// <summary>
    /// When is3DSound is set, the clip is attached to this object and placed at its position. The
    /// manager treats an exact (0,0,0) position as 2D, so an object at the world origin still plays
    /// flat.
    /// </summary>
    [Header("播放设置")]
    public bool is3DSound = false;

    /// <summary>
    /// 根据分组索引播放该组内增添的随机音频
    /// </summary>
    /// <param name="groupIndex">分组的索引值，从0开始</param>
    public void PlayByGroupIndex(int groupIndex)
    {
        // 校验索引是否在合法范围内
        if (groupIndex < 0 || groupIndex >= audioGroups.Count)
        {
            Debug.LogWarning($"[AudioGroupPlayer] 组索引 {groupIndex} 出错，配置列表长度为 {audioGroups.Count}");
            return;
        }

        AudioGroup targetGroup = audioGroups[groupIndex];

        // 校验该分组下是否存在音频片段
        if (targetGroup.clips == null || targetGroup.clips.Count == 0)
        {
            Debug.LogWarning($"[AudioGroupPlayer] 第 {groupIndex} 组 ({targetGroup.groupName}) 内没有分配 AudioClip");
            return;
        }

        // 在当前分组范围内随机抽取
        int randomInnerIndex = Random.Range(0, targetGroup.clips.Count);
        // Integer Random.Range excludes its upper bound, so with 3 clips the index is 0, 1 or 2.
        AudioClip clipToPlay = targetGroup.clips[randomInnerIndex];

        // 调用原有音频播放逻辑
        if (AudioManager.Instance != null)
        {
            if (is3DSound)
            {
                AudioManager.Instance.PlaySoundByClip(clipToPlay, transform.position, transform);
            }
            else
            {
                AudioManager.Instance.PlaySoundByClip(clipToPlay);
            }
        }
        else
        {
            Debug.LogError("场景中未找到 AudioManager 实例！");
        }
    }

    /// <summary>
    /// 音频配置分组内部类
    /// </summary>
    [System.Serializable]
    public class AudioGroup
    {
        public string groupName;    // 分组名称
        public List<AudioClip> clips = new List<AudioClip>(); // 该组下包含的音频资源列表
    }
}
