/*
 * Creates a row of difficulty toggles as children of this object for a given world, labels them
 * with Roman numerals, and keeps track of one selected index. A difficulty can be selected when
 * the world reports it unlocked or force-unlocked; a null world counts as unlocked but never as
 * force-unlocked. SetupToggles must run first, because it stores the world that selection and
 * force-unlock calls check. Selection changes reach listeners through OnDifficultyChanged, and
 * force-unlock changes are written to the save system's account data and to the matching toggle.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class DifficultySelectionSystem : MonoBehaviour
{
    [Header("Prefab & 设置")]
    public GameObject difficultyTogglePrefab;         // 单个 toggle prefab（内含罗马数字文本）
    /// <summary>
    /// Passed on to every toggle through Initialize, together with the ease.
    /// </summary>
    public float transitionDuration = 0.2f;
    public Ease transitionEase = Ease.OutQuad;

    [Header("限制")]
    [Tooltip("最多能生成多少个 toggle，过多会导致 UI 拥挤")]
    public int maxTogglesAllowed = 10;

    /// <summary>
    /// List position equals the difficulty index, which is the difficulty number minus one.
    /// </summary>
    private List<DifficultyToggle> difficultyToggles = new List<DifficultyToggle>();
    /// <summary>
    /// -1 means nothing is selected.
    /// </summary>
    private int currentSelectedIndex = -1;
    
    // 当前显示的世界配置（用于检查解锁状态）
    private WorldConfig currentWorld;

    // 罗马数字列表（用于动态生成）
    private readonly string[] romanNumerals = new[] { "I","II","III","IV","V","VI","VII","VIII","IX","X" };
    
    /// <summary>
    /// 当难度选择改变时触发的事件
    /// 参数：选中的难度索引
    /// </summary>
    public event System.Action<int> OnDifficultyChanged;

    /// <summary>
    /// 根据世界的代数和难度数量，动态创建难度 toggle（外部调用）
    /// </summary>
    public void SetupToggles(WorldConfig world, int num)
    {
        // The world is stored before the prefab check, so later calls use it even when setup
        // fails.
        currentWorld = world;
        
        if (difficultyTogglePrefab == null)
        {
            Debug.LogError("[DifficultySelectionSystem] difficultyTogglePrefab 未设置，无法生成 toggles。");
            ClearToggles();
            return;
        }

        // Example: a count of 0 becomes 1, and 25 with a cap of 10 becomes 10.
        if (num <= 0) num = 1;
        num = Mathf.Clamp(num, 1, maxTogglesAllowed);

        // 清理之前的 toggles
        ClearToggles();

        // 生成新的 toggles
        GenerateDifficultyToggles(world, num);

        // 设置第一个可用难度为默认选择
        int firstUnlockedIndex = GetFirstUnlockedIndex();
        // If nothing is unlocked, no selection is made and no change event fires.
        if (firstUnlockedIndex >= 0)
        {
            SelectDifficulty(firstUnlockedIndex);
        }
        else
        {
            currentSelectedIndex = -1;
        }
    }

    /// <summary>
    /// 清理现有的 toggle（外部可调用）
    /// </summary>
    public void ClearToggles()
    {
        // 销毁所有子对象
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            // Destroy is deferred to the end of the frame, so the old children still exist
            // alongside the new ones this frame. Every child is destroyed, not just toggles.
            Destroy(transform.GetChild(i).gameObject);
        }

        difficultyToggles.Clear();
        currentSelectedIndex = -1;
    }

    /// <summary>
    /// 生成难度 toggles
    /// </summary>
    private void GenerateDifficultyToggles(WorldConfig world, int num)
    {
        for (int i = 0; i < num; i++)
        {
            GameObject toggleObj = Instantiate(difficultyTogglePrefab, transform);
            // Object names are numbered from 1, while the indices are numbered from 0.
            toggleObj.name = $"Difficulty_{i + 1}";

            // 获取或添加 DifficultyToggle 组件
            DifficultyToggle difficultyToggle = toggleObj.GetComponent<DifficultyToggle>();
            if (difficultyToggle == null)
            {
                // The component is added at runtime when the prefab lacks it.
                difficultyToggle = toggleObj.AddComponent<DifficultyToggle>();
            }

            // 初始化 toggle（使用罗马数字，越界时显示阿拉伯数字）
            string difficultyText = i < romanNumerals.Length ? romanNumerals[i] : (i + 1).ToString();
            
            // 检查解锁状态（1000层解锁新难度的逻辑使用 IsDifficultyUnlocked 方法）
            bool isUnlocked = IsDifficultyUnlocked(world, i + 1);
            
            // The 0-based index and this system are passed so the toggle can refer back to its
            // selection.
            difficultyToggle.Initialize(i, difficultyText, this, transitionDuration, transitionEase, isUnlocked);
            
            // 应用强制解锁状态（如果玩家手动解锁了这个难度）
            if (IsDifficultyForceUnlocked(world, i + 1))
            {
                // Example: index 10 (the eleventh toggle) has no numeral and gets the label "11".
                difficultyToggle.SetForceUnlocked(true);
            }

            difficultyToggles.Add(difficultyToggle);
        }
    }

    public void SelectDifficulty(int index)
    {
        // An out-of-range index is silently ignored.
        if (index < 0 || index >= difficultyToggles.Count) return;
        
        // 检查是否已解锁（1000层解锁新难度的逻辑使用 IsDifficultyUnlocked 方法）
        // 同时允许强制解锁状态（玩家手动解锁的难度）
        bool isUnlocked = IsDifficultyUnlocked(currentWorld, index + 1);
        bool isForceUnlocked = IsDifficultyForceUnlocked(currentWorld, index + 1);
        
        // 如果既没有自然解锁也没有强制解锁，不允许选择
        if (!isUnlocked && !isForceUnlocked)
        {
            // Pressing a locked difficulty keeps the previous selection unchanged.
            return;
        }

        // 先取消之前选中的
        if (currentSelectedIndex >= 0 && currentSelectedIndex < difficultyToggles.Count)
        {
            // The range check protects against a selected index that no longer matches the list.
            difficultyToggles[currentSelectedIndex].SetSelected(false);
        }

        currentSelectedIndex = index;
        // The new toggle is marked selected before the log and the event, so listeners see the
        // updated visuals.
        difficultyToggles[currentSelectedIndex].SetSelected(true);

        // 执行选择回调
        OnDifficultySelected(index);
        
        // 触发事件，通知外部难度已改变
        OnDifficultyChanged?.Invoke(index);
    }
    
    /// <summary>
    /// 当难度选择改变时调用
    /// </summary>
    private void OnDifficultySelected(int difficultyIndex)
    {
        // Uses the same numeral-or-number fallback as the toggle labels.
        string romanNumeral = difficultyIndex < romanNumerals.Length ? romanNumerals[difficultyIndex] : (difficultyIndex + 1).ToString();
        Debug.Log($"选中难度: {romanNumeral} (索引: {difficultyIndex})");
    }

    /// <summary>
    /// 获取当前选中的难度索引
    /// </summary>
    public int GetCurrentDifficulty()
    {
        return currentSelectedIndex;
    }

    private void OnDestroy()
    {
        // Kills only tweens whose target is this object's transform.
        DOTween.Kill(transform);
    }
    
    /// <summary>
    /// 获取第一个已解锁的难度索引
    /// </summary>
    private int GetFirstUnlockedIndex()
    {
        for (int i = 0; i < difficultyToggles.Count; i++)
        {
            // 已自然解锁或已强制解锁的难度都可以选择
            if (IsDifficultyUnlocked(currentWorld, i + 1) || IsDifficultyForceUnlocked(currentWorld, i + 1))
            {
                // Returns the lowest selectable index, which SetupToggles uses as the default
                // selection.
                return i;
            }
        }
        return -1; // 没有可用的难度
    }
    
    /// <summary>
    /// 检查指定难度是否已解锁
    /// 虚方法，子类可以重写以自定义解锁逻辑
    /// </summary>
    /// <param name="world">世界配置</param>
    /// <param name="difficultyNumber">难度编号（从1开始）</param>
    /// <returns>是否已解锁</returns>
    public virtual bool IsDifficultyUnlocked(WorldConfig world, int difficultyNumber)
    {
        if (world == null)
        {
            // With a null world, every difficulty counts as unlocked.
            return true; // 如果世界配置为空，默认解锁
        }
        
        // 使用世界配置的解锁方法
        return world.IsDifficultyUnlocked(difficultyNumber);
    }
    
    /// <summary>
    /// 检查指定难度是否被强制解锁（玩家手动解锁）
    /// 虚方法，子类可以重写以自定义强制解锁逻辑
    /// </summary>
    /// <param name="world">世界配置</param>
    /// <param name="difficultyNumber">难度编号（从1开始）</param>
    /// <returns>是否被强制解锁</returns>
    public virtual bool IsDifficultyForceUnlocked(WorldConfig world, int difficultyNumber)
    {
        if (world == null)
        {
            // With a null world, nothing counts as force-unlocked.
            return false;
        }
        
        // 使用世界配置的强制解锁方法
        return world.IsDifficultyForceUnlocked(difficultyNumber);
    }
    
    /// <summary>
    /// 设置指定难度为强制解锁状态（玩家手动解锁）
    /// 此方法会更新 ClearDataManager 并保存数据
    /// </summary>
    /// <param name="index">难度索引（从0开始）</param>
    /// <param name="forceUnlocked">是否强制解锁</param>
    public void SetDifficultyForceUnlocked(int index, bool forceUnlocked)
    {
        // Before SetupToggles has stored a world, nothing is saved or updated.
        if (currentWorld == null)
        {
            return;
        }
        
        // 转换为难度编号（从1开始）
        int difficultyNumber = index + 1;
        
        // 更新 ClearDataManager
        if (SaveSystem.Instance != null && SaveSystem.Instance.accountData != null)
        {
            // Example: index 2 is saved as difficulty 3 for the current world's type.
            SaveSystem.Instance.accountData.SetDifficultyForceUnlocked(currentWorld.worldType, difficultyNumber, forceUnlocked);
        }
        
        // 更新 toggle 的 UI 状态
        if (index >= 0 && index < difficultyToggles.Count)
        {
            // The toggle's UI is updated even when the save system or its account data is missing.
            difficultyToggles[index].SetForceUnlocked(forceUnlocked);
        }
        
        Debug.Log($"[DifficultySelectionSystem] 难度 {difficultyNumber} 强制解锁状态已保存: {forceUnlocked}");
    }
}
