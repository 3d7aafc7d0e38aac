/*
 * Plays a UI sound through the AudioManager singleton whenever the Button on the same GameObject
 * is clicked. Awake caches the Button, Start optionally subscribes PlayClickSound to onClick, and
 * OnDestroy unsubscribes it, with isBound preventing double registration. At click time the
 * serialized mode decides how the sound is resolved: a clip is matched back to its registered
 * name, a name is passed straight through, or an index goes to PlaySoundByIndex.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 按钮音效挂载组件，挂载在Button组件上后自动播放指定的UI音效
/// 支持三种查找方式：
/// 1. 直接拖拽AudioClip资源
/// 2. 通过音效名称查找
/// 3. 通过音效索引查找
/// </summary>
[RequireComponent(typeof(Button))]
public class ButtonSoundEffect : MonoBehaviour
{
    /// <summary>
    /// 音效查找方式枚举
    /// </summary>
    public enum SoundReferenceMode
    {
        /// <summary>
        /// 通过AudioClip直接引用
        /// </summary>
        ByClip,
        
        /// <summary>
        /// 通过音效名称查找
        /// </summary>
        ByName,
        
        /// <summary>
        /// 通过音效索引查找
        /// </summary>
        ByIndex
    }
    
    [Header("音效设置")]
    [Tooltip("音效查找方式")]
    [SerializeField] private SoundReferenceMode referenceMode = SoundReferenceMode.ByClip;
    
    [Tooltip("直接拖拽AudioClip")]
    [SerializeField] private AudioClip audioClip;
    
    [Tooltip("音效名称（通过名称查找）")]
    [SerializeField] private string soundName = "ButtonClick";
    
    [Tooltip("音效索引（通过索引查找）")]
    [SerializeField] private int soundIndex = 0;
    
    [Header("可选设置")]
    [Tooltip("是否在Start时自动绑定点击事件")]
    [SerializeField] private bool autoBindOnStart = true;
    
    [SerializeField] [Tooltip("播放位置（留空则为2D音效）")]
    private Transform playPosition;
    
    private Button button;
    /// <summary>
    /// True only while PlayClickSound is registered on button.onClick.
    /// </summary>
    private bool isBound = false;
    
    private void Awake()
    {
        // 获取Button组件
        button = GetComponent<Button>();
    }
    
    private void Start()
    {
        // 自动绑定点击事件
        if (autoBindOnStart)
        {
            // With autoBindOnStart off, clicks play nothing until other code calls BindClickEvent.
            BindClickEvent();
        }
    }
    
    /// <summary>
    /// 绑定按钮点击事件
    /// </summary>
    public void BindClickEvent()
    {
        // Makes repeated calls harmless; without the isBound check each call would add another
        // listener and one click would play the sound several times.
        if (isBound || button == null)
            return;
        
        button.onClick.AddListener(PlayClickSound);
        isBound = true;
    }
    
    /// <summary>
    /// 解绑按钮点击事件
    /// </summary>
    public void UnbindClickEvent()
    {
        if (!isBound || button == null)
            return;
        
        button.onClick.RemoveListener(PlayClickSound);
        isBound = false;
    }
    
    /// <summary>
    /// 播放点击音效的核心方法
    /// </summary>
    private void PlayClickSound()
    {
        // Checked on each click rather than cached, so the button starts working as soon as the
        // manager exists.
        if (AudioManager.Instance == null)
        {
            Debug.LogWarning("AudioManager 未初始化");
            return;
        }
        
        // When playPosition is unset, Vector3.zero is passed and its use is left to PlaySound.
        Vector3 position = playPosition != null ? playPosition.position : Vector3.zero;
        
        switch (referenceMode)
        {
            case SoundReferenceMode.ByClip:
                // 直接通过AudioClip播放
                if (audioClip != null)
                {
                    // 查找对应的音效名称
                    string foundSoundName = FindClipNameByAudioClip(audioClip);
                    if (!string.IsNullOrEmpty(foundSoundName))
                    {
                        AudioManager.Instance.PlaySound(foundSoundName, position);
                    }
                    else
                    {
                        Debug.LogWarning($"[{gameObject.name}] 未在AudioManager中找到对应的AudioClip: {audioClip.name}");
                    }
                }
                else
                {
                    Debug.LogWarning($"[{gameObject.name}] AudioClip 为空");
                }
                break;
                
            case SoundReferenceMode.ByName:
                // 通过名称播放
                if (!string.IsNullOrEmpty(soundName))
                {
                    // A null or empty name plays nothing and, unlike the clip mode, logs no
                    // warning.
                    AudioManager.Instance.PlaySound(soundName, position);
                }
                break;
                
            case SoundReferenceMode.ByIndex:
                // 通过索引播放
                AudioManager.Instance.PlaySoundByIndex(soundIndex, position);
                break;
        }
    }
    
    /// <summary>
    /// 通过AudioClip查找音效名称
    /// </summary>
    private string FindClipNameByAudioClip(AudioClip clip)
    {
        // Scans every registered entry on each click, so the cost of clip mode grows with the
        // number of clips.
        int totalCount = AudioManager.Instance.GetTotalClipCount();
        
        for (int i = 0; i < totalCount; i++)
        {
            var clipNames = AudioManager.Instance.GetIndexedClipNames();
            // The i < Count check keeps indexing safe if the list is shorter than totalCount.
            if (clipNames != null && i < clipNames.Count)
            {
                string indexedName = clipNames[i];
                // 提取名称部分（去除索引前缀）
                string actualName = indexedName.Substring(indexedName.IndexOf(": ") + 2);
                
                // 尝试获取音效数据并比较AudioClip
                AudioClipData clipData = AudioManager.Instance.GetAudioClipData(actualName);
                // Matches by AudioClip reference, and the first matching name is returned.
                if (clipData != null && clipData.audioClip == clip)
                {
                    return actualName;
                }
            }
        }
        
        return null;
    }
    
    /// <summary>
    /// 设置音效名称（运行时动态设置）
    /// </summary>
    public void SetSoundName(string name)
    {
        soundName = name;
        // Also switches the mode, so a button set up ByClip or ByIndex plays by name from then on.
        referenceMode = SoundReferenceMode.ByName;
    }
    
    /// <summary>
    /// 设置音效索引（运行时动态设置）
    /// </summary>
    public void SetSoundIndex(int index)
    {
        soundIndex = index;
        referenceMode = SoundReferenceMode.ByIndex;
    }
    
    private void OnDestroy()
    {
        // Removes the listener so the Button no longer calls into this component.
        UnbindClickEvent();
    }
}
