/*
 * Lets a scene object trigger a sound through AudioManager automatically on Start or OnEnable, or
 * through direct calls. The sound is chosen by a stored index or name and can be placed in 3D at a
 * chosen transform. The stored index takes precedence over the name. In the editor, OnValidate
 * copies the name of the entry at that index in the referenced asset into clipName. At runtime the
 * index is resolved against AudioManager's merged list, which can differ from this asset's own
 * positions when several assets are merged or entries are skipped.
 */
using System;
using UnityEngine;

/// <summary>
/// 自定义可序列化音频播放器
/// 替代AudioSource进行音效播放，支持手动播放
/// </summary>
[System.Serializable]
public class AudioSourcePlayer : MonoBehaviour
{
    #region 序列化字段

    [Header("音效配置")]
    [SerializeField] private AudioClipDataSO audioDataSO;
    /// <summary>
    /// A negative index means PlayAudio falls back to clipName.
    /// </summary>
    [SerializeField] private int clipIndex = -1;
    [SerializeField] private string clipName;

    [Header("播放设置")]
    [SerializeField] private bool playOnStart;
    [SerializeField] private bool playOnEnable;

    [SerializeField] private bool use3D;
    [Header("3D音效设置（仅当use3D为true时生效）")]
    [SerializeField] private Transform audioPosition;

    #endregion

    #region 生命周期

    private void Start()
    {
        if (playOnStart)
        {
            PlayAudio();
        }
    }

    /// <summary>
    /// OnEnable runs before Start, so with both flags set the sound plays twice on the first
    /// activation.
    /// </summary>
    private void OnEnable()
    {
        if (playOnEnable)
        {
            PlayAudio();
        }
    }

    #endregion

    #region 播放控制方法

    /// <summary>
    /// 播放音频（使用已设置的音效名称或索引）
    /// </summary>
    public void PlayAudio()
    {
        if (AudioManager.Instance == null)
        {
            Debug.LogWarning("AudioManager实例不存在");
            return;
        }

        // 默认2D播放，音效位置为零点
        Vector3 audioPos = Vector3.zero;
        Transform parent = null;

        // 如果需要3D播放，且提供了音效位置，则使用音效位置
        if (use3D)
        {
            // The fallback is this object's own transform. The chosen transform also becomes the
            // parent, so the sound follows it. An exact world-origin position is still played as
            // 2D by the manager.
            Transform posTransform = audioPosition != null ? audioPosition : transform;
            audioPos = posTransform.position;
            parent = posTransform;
        }

        // 播放音效
        if (clipIndex >= 0)
        {
            // A valid-looking index wins even when clipName is also set.
            AudioManager.Instance.PlaySoundByIndex(clipIndex, audioPos, parent);
        }
        else if (!string.IsNullOrEmpty(clipName))
        {
            AudioManager.Instance.PlaySound(clipName, audioPos, parent);
        }
        else
        {
            Debug.LogWarning("未设置音效名称或索引");
        }
    }

    /// <summary>
    /// 通过名称手动播放音频
    /// </summary>
    /// <param name="audioName">音频名称</param>
    public void PlayAudioByName(string audioName)
    {
        if (AudioManager.Instance == null) return;

        // Uses the same placement rules as PlayAudio but ignores the stored index and name.
        Vector3 audioPos = use3D ? 
            (audioPosition != null ? audioPosition.position : transform.position) : 
            Vector3.zero;
        
        Transform parent = use3D ? 
            (audioPosition != null ? audioPosition : transform) : 
            null;

        AudioManager.Instance.PlaySound(audioName, audioPos, parent);
    }

    /// <summary>
    /// 通过索引手动播放音频
    /// </summary>
    /// <param name="index">音频索引</param>
    public void PlayAudioByIndex(int index)
    {
        if (AudioManager.Instance == null) return;

        Vector3 audioPos = use3D ? 
            (audioPosition != null ? audioPosition.position : transform.position) : 
            Vector3.zero;
        
        Transform parent = use3D ? 
            (audioPosition != null ? audioPosition : transform) : 
            null;

        AudioManager.Instance.PlaySoundByIndex(index, audioPos, parent);
    }

    #endregion

    #region 辅助方法

    /// <summary>
    /// 更新音效名称
    /// </summary>
    /// <param name="name">新的音效名称</param>
    public void SetClipName(string name)
    {
        clipName = name;
    }

    /// <summary>
    /// 更新音效索引
    /// </summary>
    /// <param name="index">新的音效索引</param>
    public void SetClipIndex(int index)
    {
        clipIndex = index;
    }

    /// <summary>
    /// 设置是否使用3D音效
    /// </summary>
    /// <param name="use3d">是否使用3D音效</param>
    public void SetUse3D(bool use3d)
    {
        use3D = use3d;
    }

    #endregion

    #region 编辑器支持

    /// <summary>
    /// Only fills clipName when the index exists in the referenced asset; otherwise the previous
    /// name is left unchanged.
    /// </summary>
    private void OnValidate()
    {
        // 确保音频数据SO引用有效
        if (audioDataSO != null && clipIndex >= 0)
        {
            var clipData = audioDataSO.GetAudioClipByIndex(clipIndex);
            if (clipData != null)
            {
                clipName = clipData.clipName;
            }
        }
    }

    #endregion
}
