/*
 * Plays a sound whenever the pointer clicks this object, choosing it by clip, by name or by index
 * according to the serialized mode, and sending it through AudioManager when one exists.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 鼠标点击时播放音效的组件
/// 挂载到UI按钮或可点击物体上，实现 IPointerClickHandler 接口即可使用
/// </summary>
public class OnPointerClickSound : MonoBehaviour, IPointerClickHandler
{
    /// <summary>引用方式：通过音效名称、直接拖入AudioClip、或通过索引</summary>
    public enum SoundReferenceMode { ByClip, ByName, ByIndex }

    [SerializeField, Header("引用方式")]
    private SoundReferenceMode referenceMode = SoundReferenceMode.ByClip;

    [SerializeField, Header("ByClip")]
    private AudioClip audioClip;

    [SerializeField]
    private string soundName = "ButtonClick";

    [SerializeField]
    private int soundIndex = 0;

    /// <summary>
    /// Invoked by Unity's EventSystem on a completed click on this object; PlayClickSound can also
    /// be called directly.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        PlayClickSound();
    }

    public void PlayClickSound()
    {
        // Every sound is requested at the world origin.
        Vector3 playPos = Vector3.zero;
        
        // Without an AudioManager the mode is ignored: only a set clip can play, through
        // PlayClipAtPoint, and the name or index settings go unused.
        if (AudioManager.Instance != null)
        {
            switch (referenceMode)
            {
                case SoundReferenceMode.ByClip:
                    if (audioClip != null)
                    {
                        AudioManager.Instance.PlaySoundByClip(audioClip, playPos);
                    }
                    else
                    {
                        Debug.LogWarning($"[{name}] ByClip 模式但未设置 AudioClip。");
                    }
                    break;

                case SoundReferenceMode.ByName:
                    if (!string.IsNullOrEmpty(soundName))
                    {
                        AudioManager.Instance.PlaySound(soundName, playPos);
                    }
                    else
                    {
                        Debug.LogWarning($"[{name}] ByName 模式但 soundName 为空。");
                    }
                    break;

                case SoundReferenceMode.ByIndex:
                    // The index is passed on unchecked; its range handling is left to
                    // AudioManager.
                    AudioManager.Instance.PlaySoundByIndex(soundIndex, playPos);
                    break;
            }
        }
        else if (audioClip != null)
        {
            AudioSource.PlayClipAtPoint(audioClip, playPos);
        }
        else
        {
            Debug.LogWarning($"[{name}] 无 AudioManager，且未设置 AudioClip，无法播放音效。");
        }
    }

    /// <summary>
    /// 在运行时设置音效（供其他脚本动态切换）
    /// </summary>
    public void SetClip(AudioClip clip)
    {
        // Each setter also switches the mode, so the most recent setter call decides which
        // reference PlayClickSound uses.
        audioClip = clip;
        referenceMode = SoundReferenceMode.ByClip;
    }

    /// <summary>
    /// 在运行时设置音效名称
    /// </summary>
    public void SetSoundName(string name)
    {
        soundName = name;
        referenceMode = SoundReferenceMode.ByName;
    }

    /// <summary>
    /// 在运行时设置音效索引
    /// </summary>
    public void SetSoundIndex(int index)
    {
        soundIndex = index;
        referenceMode = SoundReferenceMode.ByIndex;
    }
}
