/*
 * Loads sound entries from several data assets into a name dictionary and an index list, then
 * plays them through reusable AudioSource objects kept under one child object. Every play call
 * resolves an entry by name, index or clip reference and funnels into PlaySoundInternal. That
 * method optionally takes a per-sound volume slot and scales by the saved sfx volume. It then
 * takes an inactive pooled source and, for non-looping sounds, starts a coroutine that releases
 * the slot and recycles the source after the clip's duration. An active GameObject marks a source
 * as busy; delayedRecycles and sourceBaseVolumes hold per-source state for cancelling timers and
 * reapplying volume.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 游戏音效管理系统
/// 支持通过名称、索引播放音效，使用对象池优化性能，支持3D音效
/// </summary>
public class AudioManager : MonoBehaviour
{
    // 单例实例（全局唯一访问点）
    public static AudioManager Instance { get; private set; }

    /// <summary>
    /// Assets are merged in list order; when two entries share a name, the first loaded wins and
    /// the later one is skipped.
    /// </summary>
    [Header("音效配置文件")]
    // 存储音效配置的ScriptableObject集合（支持多文件合并）
    [SerializeField] private List<AudioClipDataSO> audioDataSOs = new List<AudioClipDataSO>();

    [Header("对象池设置")]
    [SerializeField] private int initialPoolSize = 20; // 初始对象池大小
    /// <summary>
    /// When false and every pooled source is busy, GetAudioSourceFromPool returns null and the play
    /// request is dropped without a message.
    /// </summary>
    [SerializeField] private bool autoExpandPool = true; // 池满时是否自动扩容
    /// <summary>
    /// Parent for idle and 2D sources; a 3D play moves a source under the caller's transform until
    /// RecycleAudioSource brings it back here.
    /// </summary>
    private GameObject poolRoot; // 对象池父对象

    /// <summary>
    /// The value is applied both when a source is created and on each play, so an Inspector change
    /// takes effect from the next play.
    /// </summary>
    [Header("音效优先级设置")]
    [Tooltip("音效的AudioSource优先级(0-256)，128为默认，数值越低优先级越高")]
    [SerializeField] private int sfxPriority = 128;

    // 内部核心数据结构
    private Dictionary<string, AudioClipData> audioClipDict = new Dictionary<string, AudioClipData>(); // 名称→音效数据快速映射
    /// <summary>
    /// Holds the same entries as audioClipDict in load order, so an index counts across all assets.
    /// With two assets holding 3 and 2 valid entries, index 3 is the first entry of the second
    /// asset.
    /// </summary>
    private List<AudioClipData> indexedAudioClips = new List<AudioClipData>(); // 按索引存储的音效列表
    private List<AudioSource> audioSourcePool = new List<AudioSource>(); // AudioSource对象池
    /// <summary>
    /// Keyed by clipName, with one manager per accepted entry, rebuilt on every load.
    /// </summary>
    private Dictionary<string, VolumeSlotManager> volumeSlotManagers = new Dictionary<string, VolumeSlotManager>(); // 每个音效独立的音量槽管理器
    /// <summary>
    /// Lets RecycleAudioSource cancel a pending timer when a source is stopped early. This way an
    /// old coroutine can't later disable the source after it was reused for another sound.
    /// </summary>
    private Dictionary<AudioSource, Coroutine> delayedRecycles = new Dictionary<AudioSource, Coroutine>(); // 每个AudioSource当前的延迟回收协程
    /// <summary>
    /// UpdateAllVolumes multiplies this stored value by a new sfx setting, so slot decay is kept
    /// while only the global factor changes. Entries are overwritten when a source is reused.
    /// </summary>
    private Dictionary<AudioSource, float> sourceBaseVolumes = new Dictionary<AudioSource, float>(); // 每个AudioSource未乘全局音量前的音量

    #region 生命周期管理

    /// <summary>
    /// 单例初始化
    /// </summary>
    private void Awake()
    {
        // The first instance becomes the shared one and initializes; any later one destroys its
        // whole GameObject, including any components beside it.
        if (Instance == null)
        {
            Instance = this;
            InitializeAudioManager();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// 初始化音效管理器：加载音效数据、创建对象池
    /// </summary>
    private void InitializeAudioManager()
    {
        LoadAudioClipsFromSOs();
        InitializePool();
    }

    /// <summary>
    /// 初始化AudioSource对象池
    /// 在池满且自动扩容时，新创建的AudioSource也将使用sfxPriority优先级
    /// </summary>
    private void InitializePool()
    {
        // Making the pool root a child of the manager means pooled sources under it are destroyed
        // along with the manager.
        poolRoot = new GameObject("AudioSource_Pool");
        poolRoot.transform.SetParent(transform);

        for (int i = 0; i < initialPoolSize; i++)
        {
            CreateNewPoolObject();
        }
    }

    /// <summary>
    /// 创建新的AudioSource对象（对象池扩容用）
    /// 默认应用sfxPriority优先级
    /// </summary>
    /// <returns>新创建的AudioSource</returns>
    private AudioSource CreateNewPoolObject()
    {
        GameObject newAudioObj = new GameObject("Pooled_AudioSource");
        newAudioObj.transform.SetParent(poolRoot.transform);
        AudioSource newSource = newAudioObj.AddComponent<AudioSource>();

        // 设置新创建AudioSource的默认优先级为可调范围内的点
        newSource.priority = sfxPriority;

        // Inactive means free: GetAudioSourceFromPool hands out any source whose GameObject is not
        // active in the hierarchy.
        newAudioObj.SetActive(false);
        audioSourcePool.Add(newSource);
        return newSource;
    }

    /// <summary>
    /// 从对象池获取可用的AudioSource
    /// </summary>
    /// <returns>可用的AudioSource，无可用则创建新的（需开启autoExpandPool）</returns>
    private AudioSource GetAudioSourceFromPool()
    {
        // 遍历池查找未激活的AudioSource
        audioSourcePool.RemoveAll(s => s == null);
        // Destroyed sources, such as a 3D source destroyed along with the parent it was attached
        // to, compare equal to null and are pruned above. The first free source in list order is
        // then reused.
        foreach (var source in audioSourcePool)
        {
            // activeInHierarchy also reflects parents, so a source attached to a parent that has
            // been deactivated counts as free.
            if (!source.gameObject.activeInHierarchy)
            {
                return source;
            }
        }

        // 无可用对象：自动扩容或返回空
        if (!autoExpandPool) return null;
        // Grows the pool by one source that stays for later reuse; the pool only shrinks through
        // the pruning of destroyed sources.
        return CreateNewPoolObject();
    }

    #endregion

    #region 数据加载与管理

    /// <summary>
    /// 从多个SO文件加载并合并音效数据
    /// </summary>
    private void LoadAudioClipsFromSOs()
    {
        // 清空旧数据
        audioClipDict.Clear();
        // All three lookups are rebuilt together so that names, indices and slot managers describe
        // the same set of entries.
        indexedAudioClips.Clear();
        volumeSlotManagers.Clear();

        // 遍历所有配置的SO文件
        foreach (var dataSO in audioDataSOs)
        {
            // Empty slots in the asset list are skipped rather than stopping the load.
            if (dataSO == null) continue;

            foreach (var clip in dataSO.audioClips)
            {
                // 校验：名称非空 + 音频文件存在 + 未重复添加
                if (!string.IsNullOrEmpty(clip.clipName) &&
                    clip.audioClip != null &&
                    !audioClipDict.ContainsKey(clip.clipName))
                {
                    // 双向存储：名称映射 + 索引列表
                    audioClipDict[clip.clipName] = clip;
                    // Only accepted entries are appended, so skipped entries leave no gaps in the
                    // index numbering.
                    indexedAudioClips.Add(clip);
                    // 为每个音效分配独立的音量槽管理器
                    volumeSlotManagers[clip.clipName] = new VolumeSlotManager();
                }
            }
        }
    }

    #endregion

    #region 音效播放核心API

    /// <summary>
    /// 通过名称播放音效
    /// </summary>
    /// <param name="clipName">SO中配置的音效名称</param>
    /// <param name="position">3D音效位置（默认零向量=2D音效）</param>
    /// <param name="parent">音效绑定的父对象（3D音效用，默认null）</param>
    public void PlaySound(string clipName, Vector3 position = default, Transform parent = null)
    {
        // 空名称防护
        if (clipName == null)
        {
            // Dictionary lookups throw on a null key, so null returns silently here, while an
            // empty name reaches the lookup and logs the warning.
            return;
        }

        // 查找音效数据，未找到则警告
        if (!audioClipDict.TryGetValue(clipName, out var clipData))
        {
            Debug.LogWarning($"[AudioManager] Missing Audio: {clipName}");
            return;
        }

        // 调用通用播放逻辑
        PlaySoundInternal(clipData, position, parent);
    }

    /// <summary>
    /// 通过索引播放音效
    /// </summary>
    /// <param name="index">音效索引（从0开始，范围：0到总音效数-1）</param>
    /// <param name="position">3D音效位置（默认零向量=2D音效）</param>
    /// <param name="parent">音效绑定的父对象（3D音效用，默认null）</param>
    public void PlaySoundByIndex(int index, Vector3 position = default, Transform parent = null)
    {
        // 索引有效性校验
        if (index < 0 || index >= indexedAudioClips.Count)
        {
            // Out-of-range indices return without any warning, unlike a missing name.
            return;
        }

        // 调用通用播放逻辑
        PlaySoundInternal(indexedAudioClips[index], position, parent);
    }

    /// <summary>
    /// 通过AudioClip引用直接播放音效（需确保该clip已在SO中注册）
    /// </summary>
    /// <param name="clip">要播放的AudioClip</param>
    /// <param name="position">3D音效位置（默认零向量=2D音效）</param>
    /// <param name="parent">音效绑定的父对象（3D音效用，默认null）</param>
    public void PlaySoundByClip(AudioClip clip, Vector3 position = default, Transform parent = null)
    {
        if (clip == null)
        {
            return;
        }

        // 遍历所有已注册的音效数据，找到匹配的clip引用
        foreach (var kvp in audioClipDict)
        {
            if (kvp.Value.audioClip == clip)
            {
                PlaySoundInternal(kvp.Value, position, parent);
                return;
            }
        }

        // clip未在任何SO中注册
        Debug.LogWarning($"[AudioManager] Clip {clip.name} not registered in SO");
    }

    #endregion

    #region 播放内部逻辑

    /// <summary>
    /// 通用音效播放核心逻辑
    /// </summary>
    /// <param name="clipData">音效配置数据</param>
    /// <param name="position">音效位置</param>
    /// <param name="parent">父对象</param>
    private void PlaySoundInternal(AudioClipData clipData, Vector3 position, Transform parent)
    {
        // 1. 计算基础音量（考虑槽位衰减）
        float originalVolume = clipData.volume;
        // A value of -1 means no slot was taken, which makes DisableAfterDelay skip the release.
        int slotIndex = -1;
        
        // 处理每个音效独立的最大播放数量限制
        if (clipData.enableMaxPlayLimit && volumeSlotManagers.TryGetValue(clipData.clipName, out var slotManager))
        {
            // 分配一个音量槽
            slotIndex = slotManager.AllocateSlot();
            // 根据槽位索引计算音量衰减：原始音量 * (1 - 槽位索引 * 衰减比例)
            float volumeDecayFactor = Mathf.Max(0f, 1f - (slotIndex * clipData.volumeDecayPerInstance));
            // Lower free slots get louder plays. With volume 1 and decay 0.2, slots 0, 1 and 2
            // give 1.0, 0.8 and 0.6, and slot 5 or above gives 0 after the clamp, so the sound
            // still plays but silently.
            originalVolume *= volumeDecayFactor;
        }
        
        // 2. 应用全局音效音量
        float volumeBeforeGlobal = originalVolume;
        // Without SaveSystem or its settings, no global factor is applied and the entry volume is
        // used as is.
        if (SaveSystem.Instance != null && SaveSystem.Instance.playerSettings != null)
        {
            originalVolume *= SaveSystem.Instance.playerSettings.sfxVolume;
        }
        
        // 3. 获取对象池中的AudioSource
        AudioSource audioSource = GetAudioSourceFromPool();
        // When the pool is full and may not grow, the sound is not played.
        if (audioSource == null) return;

        // Activating first marks the source busy before any further pool lookup can hand it out.
        audioSource.gameObject.SetActive(true);

        // 4. 设置音效参数
        audioSource.clip = clipData.audioClip;
        audioSource.volume = originalVolume;
        // Stores the pre-global volume so UpdateAllVolumes can rescale without redoing slot decay.
        sourceBaseVolumes[audioSource] = volumeBeforeGlobal;
        audioSource.pitch = clipData.pitch;
        audioSource.loop = clipData.loop;
        // 设置音效的优先级
        audioSource.priority = sfxPriority;

        // 5. 区分2D/3D音效
        if (position != default)
        {
            // 3D音效：绑定位置和父对象
            audioSource.spatialBlend = 1f;
            // Any position other than exactly (0,0,0) counts as 3D. The source is placed at the
            // world position first and then reparented, and SetParent keeps world position by
            // default, so it then follows the parent. A null parent leaves it at scene root.
            audioSource.transform.position = position;
            audioSource.transform.SetParent(parent);
        }
        else
        {
            // 2D音效：归位到池根目录
            audioSource.spatialBlend = 0f;
            // A reused 3D source may still sit under another object, so 2D plays pull it back to
            // the pool root at zero offset.
            audioSource.transform.SetParent(poolRoot.transform);
            audioSource.transform.localPosition = Vector3.zero;
        }

        audioSource.Play();

        // 6. 非循环音效：计算真实播放时间（适配负pitch）
        if (!clipData.loop)
        {
            // Looping sounds get no timer and stay active until StopSound or StopAllSounds. For
            // other sounds, a 2 s clip at pitch 0.5 lasts 4 s and at pitch 2 lasts 1 s. The 0.01
            // floor avoids division by zero, and 0.1 s is added as margin before recycling.
            float defaultLength = clipData.audioClip.length;
            // 音频时长 = 原始时长 / |pitch|（负pitch不影响速度）
            float actualDuration = defaultLength / Mathf.Max(0.01f, Mathf.Abs(audioSource.pitch));
            delayedRecycles[audioSource] = StartCoroutine(DisableAfterDelay(audioSource, clipData.clipName, slotIndex, actualDuration + 0.1f));
        }
    }

    /// <summary>
    /// 延迟回收AudioSource（协程）
    /// </summary>
    /// <param name="source">需回收的AudioSource</param>
    /// <param name="clipName">音效名称，用于释放对应的音量槽</param>
    /// <param name="slotIndex">音量槽索引，用于释放对应的音量槽</param>
    /// <param name="delay">延迟时间（秒，使用Realtime计算）</param>
    private System.Collections.IEnumerator DisableAfterDelay(AudioSource source, string clipName, int slotIndex, float delay)
    {
        // The realtime wait is not scaled by Time.timeScale, so recycling happens on wall-clock
        // time even when game time is paused or slowed.
        yield return new WaitForSecondsRealtime(delay);
        // Removed before recycling so RecycleAudioSource does not call StopCoroutine on the very
        // coroutine that is running it.
        delayedRecycles.Remove(source);
        // Skips a source destroyed with its parent or already deactivated by a stop call.
        if (source != null && source.gameObject.activeInHierarchy && !source.loop)
        {
            // 释放对应的音量槽
            if (slotIndex >= 0 && volumeSlotManagers.TryGetValue(clipName, out var slotManager))
            {
                slotManager.ReleaseSlot(slotIndex);
            }
            RecycleAudioSource(source);
        }
    }

    /// <summary>
    /// 回收AudioSource到对象池（重置状态）
    /// </summary>
    /// <param name="source">需回收的AudioSource</param>
    private void RecycleAudioSource(AudioSource source)
    {
        // An early stop cancels the pending timer here so it cannot fire on the source after it is
        // reused.
        if (delayedRecycles.TryGetValue(source, out var pending))
        {
            delayedRecycles.Remove(source);
            StopCoroutine(pending);
        }
        source.Stop();
        source.clip = null;
        // A destroyed poolRoot compares equal to null, in which case the source keeps its current
        // parent.
        if (poolRoot != null)
        {
            source.transform.SetParent(poolRoot.transform);
        }
        source.gameObject.SetActive(false);
    }

    #endregion

    /// <summary>
    /// 停止所有音效
    /// </summary>
    public void StopAllSounds()
    {
        // 停止所有延迟回收协程
        StopAllCoroutines();
        // StopAllCoroutines stops every coroutine on this component, so the stored handles are
        // dead and the map is emptied.
        delayedRecycles.Clear();
        
        // 重置所有音效的音量槽管理器
        foreach (var slotManager in volumeSlotManagers.Values)
        {
            slotManager.Reset();
        }

        // 停止所有激活的AudioSource
        foreach (var source in audioSourcePool)
        {
            if (source != null && source.gameObject.activeInHierarchy)
            {
                // RecycleAudioSource changes delayedRecycles, not audioSourcePool, so recycling
                // inside this loop is allowed.
                RecycleAudioSource(source);
            }
        }
    }

    /// <summary>
    /// 停止指定音效的所有实例
    /// </summary>
    /// <param name="clipName">音效名称</param>
    public void StopSound(string clipName)
    {
        // 重置该音效的音量槽管理器
        if (volumeSlotManagers.TryGetValue(clipName, out var slotManager))
        {
            // clipName must not be null, because the dictionary lookup throws on a null key. The
            // whole slot set for the name is cleared, matching the stop of every instance below.
            slotManager.Reset();
        }

        // 查找并停止所有匹配的AudioSource
        foreach (var source in audioSourcePool)
        {
            // Matching is by clip reference, so another registered name that uses the same
            // AudioClip is stopped too. An unregistered name stops nothing.
            if (source != null && source.gameObject.activeInHierarchy
                && source.clip != null && audioClipDict.TryGetValue(clipName, out var clipData)
                && source.clip == clipData.audioClip)
            {
                RecycleAudioSource(source);
            }
        }
    }

    /// <summary>
    /// 实时更新所有激活音效的音量（响应SaveSystem音量变化）
    /// 用于外部调用，当玩家修改音量设置时同步更新
    /// </summary>
    public void UpdateAllVolumes()
    {
        if (SaveSystem.Instance == null || SaveSystem.Instance.playerSettings == null)
        {
            return;
        }

        float globalVolume = SaveSystem.Instance.playerSettings.sfxVolume;

        // 遍历所有激活中的AudioSource，重新计算音量
        foreach (var source in audioSourcePool)
        {
            if (source != null && source.gameObject.activeInHierarchy && source.clip != null)
            {
                // 查找对应的已注册音效
                foreach (var kvp in audioClipDict)
                {
                    // The scan only confirms the clip is registered; the new volume comes from the
                    // stored base. For example, a base of 0.8 with sfxVolume 0.5 gives 0.4.
                    if (kvp.Value.audioClip == source.clip)
                    {
                        // 重新计算音量（播放时记录的未乘全局音量的音量，再乘以新的全局音量）
                        source.volume = sourceBaseVolumes[source] * globalVolume;
                        break;
                    }
                }
            }
        }
    }

    #region 公共辅助方法（供外部查询）

    /// <summary>
    /// 检查指定名称的音效是否存在
    /// </summary>
    /// <param name="clipName">音效名称</param>
    /// <returns>存在返回true，否则false</returns>
    public bool HasAudioClip(string clipName)
    {
        return audioClipDict.ContainsKey(clipName);
    }

    /// <summary>
    /// 获取音效配置数据（供外部读取参数）
    /// </summary>
    /// <param name="clipName">音效名称</param>
    /// <returns>音效配置数据，不存在返回null</returns>
    public AudioClipData GetAudioClipData(string clipName)
    {
        return audioClipDict.TryGetValue(clipName, out var data) ? data : null;
    }

    /// <summary>
    /// 获取总音效数量（用于UI展示或校验）
    /// </summary>
    /// <returns>已加载的总音效数</returns>
    public int GetTotalClipCount()
    {
        return indexedAudioClips.Count;
    }

    /// <summary>
    /// 获取带索引的音效名称列表（调试用）
    /// </summary>
    /// <returns>格式化的索引-名称列表</returns>
    public List<string> GetIndexedClipNames()
    {
        var names = new List<string>();
        for (int i = 0; i < indexedAudioClips.Count; i++)
        {
            // Produces entries such as "0: Footstep", numbered by position in the merged index
            // list.
            names.Add($"{i}: {indexedAudioClips[i].clipName}");
        }
        return names;
    }

    /// <summary>
    /// 重新加载音效数据（热更新SO中的数据）
    /// </summary>
    public void ReloadAudioData()
    {
        // The pool and any sounds already playing are left as they are, while names, indices and
        // slot state are rebuilt.
        LoadAudioClipsFromSOs();
    }

    #endregion
}

#region 音量槽管理器

/// <summary>
/// 用于管理特定音效的独立音量槽
/// 确保同一音效在多次播放时能正确衰减，且在部分播放完毕时保持其他播放项的正确音量
/// </summary>
public class VolumeSlotManager
{
    /// <summary>
    /// Set of slot numbers currently held by playing instances of one sound.
    /// </summary>
    private HashSet<int> usedSlots = new HashSet<int>();

    /// <summary>
    /// 分配一个可用的槽位索引
    /// </summary>
    /// <returns>分配的槽位索引</returns>
    public int AllocateSlot()
    {
        // Picks the lowest free number. With slots {0, 2} in use it returns 1, so a new play fills
        // the gap and gets that slot's decay.
        int slot = 0;
        while (usedSlots.Contains(slot))
        {
            slot++;
        }
        usedSlots.Add(slot);
        return slot;
    }

    /// <summary>
    /// 释放一个指定的槽位
    /// </summary>
    /// <param name="slot">要释放的槽位索引</param>
    public void ReleaseSlot(int slot)
    {
        // Releasing a slot that is not held leaves the set unchanged.
        usedSlots.Remove(slot);
    }

    /// <summary>
    /// 重置所有槽位
    /// </summary>
    public void Reset()
    {
        usedSlots.Clear();
    }

    /// <summary>
    /// 获取已使用的槽位数量
    /// </summary>
    /// <returns>已使用的槽位数量</returns>
    public int GetUsedSlotCount()
    {
        return usedSlots.Count;
    }
}

#endregion
