/*
 * Holds account-wide persistent data under the save ID "AccountData": total play time, a creation
 * stamp, identity and level, and string lists recording completed tutorials, discovered curios,
 * blessings and events, and force-unlocked difficulties. Each list is used as a set, because every
 * adding method checks Contains first, so none of them adds a duplicate. The Discover methods and
 * SetDifficultyForceUnlocked ask the SaveSystem singleton to save account data right away, but
 * only when a list actually changes, and they skip the save when that singleton is absent.
 * Tutorial marks and play time change without saving. Lookups are linear scans over the lists.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AccountData : ISaveable
{
    public float totalPlayTime = 0f;                   // 总游戏时间
    public string createDate;                          // 账户创建时间

    /// <summary>
    /// Fixed key that identifies this object among ISaveable data; it is the same for every
    /// account.
    /// </summary>
    public string GetDataID()
    {
        return "AccountData";
    }

    /// <summary>
    /// 账户ID
    /// </summary>
    public string accountID = "Player";

    /// <summary>
    /// 玩家名称
    /// </summary>
    public string playerName = "Player";

    /// <summary>
    /// 玩家等级
    /// </summary>
    public int playerLevel = 1;

    /// <summary>
    /// 已完成的全局新手引导ID列表
    /// </summary>
    public List<string> completedGlobalTutorials = new();

    /// <summary>
    /// 已发现的奇物名字列表
    /// </summary>
    public List<string> discoveredCurios = new();

    /// <summary>
    /// 已发现的Buff名字列表
    /// </summary>
    public List<string> discoveredBlessings = new();

    /// <summary>
    /// 已发现的事件ID列表
    /// </summary>
    public List<string> discoveredEvents = new();

    /// <summary>
    /// 已强制解锁的难度标识列表
    /// 格式："WorldType_DifficultyNumber"，例如："SixHours_1"、"Secret_2"
    /// </summary>
    public List<string> forceUnlockedDifficulties = new List<string>();

    /// <summary>
    /// Stamps the local creation time in sortable year-month-day form and gives every list a fresh
    /// empty instance, so the add and query methods see no null list on a newly built object.
    /// </summary>
    public AccountData()
    {
        createDate = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        completedGlobalTutorials = new List<string>();
        discoveredCurios = new List<string>();
        discoveredBlessings = new List<string>();
        discoveredEvents = new List<string>();
        forceUnlockedDifficulties = new List<string>();
    }

    /// <summary>
    /// 标记全局教程为已完成
    /// </summary>
    public void MarkGlobalTutorialCompleted(string tutorialID)
    {
        // A duplicate ID is ignored. There is no empty check and no save here, unlike the
        // discovery methods, so the mark is persisted only by the next account save.
        if (!completedGlobalTutorials.Contains(tutorialID))
        {
            completedGlobalTutorials.Add(tutorialID);
        }
    }

    /// <summary>
    /// 检查全局教程是否已完成
    /// </summary>
    public bool IsGlobalTutorialCompleted(string tutorialID)
    {
        return completedGlobalTutorials.Contains(tutorialID);
    }

    /// <summary>
    /// 标记奇物为已发现
    /// </summary>
    public void DiscoverCurio(string curioName)
    {
        // Null or empty names are dropped before the list is touched, and the save runs only for a
        // new name, so repeat discoveries cost nothing.
        if (string.IsNullOrEmpty(curioName)) return;
        if (!discoveredCurios.Contains(curioName))
        {
            discoveredCurios.Add(curioName);
            // 立即保存账户数据
            Singleton<SaveSystem>.Instance?.SaveAccountData();
        }
    }

    /// <summary>
    /// 检查奇物是否已发现
    /// </summary>
    public bool IsCurioDiscovered(string curioName)
    {
        if (string.IsNullOrEmpty(curioName)) return false;
        return discoveredCurios.Contains(curioName);
    }

    /// <summary>
    /// 获取已发现奇物的数量
    /// </summary>
    public int GetDiscoveredCurioCount()
    {
        return discoveredCurios.Count;
    }

    /// <summary>
    /// 标记Buff为已发现
    /// </summary>
    public void DiscoverBlessing(string blessingName)
    {
        if (string.IsNullOrEmpty(blessingName)) return;
        if (!discoveredBlessings.Contains(blessingName))
        {
            discoveredBlessings.Add(blessingName);
            Singleton<SaveSystem>.Instance?.SaveAccountData();
        }
    }

    /// <summary>
    /// 检查Buff是否已发现
    /// </summary>
    public bool IsBlessingDiscovered(string blessingName)
    {
        if (string.IsNullOrEmpty(blessingName)) return false;
        return discoveredBlessings.Contains(blessingName);
    }

    /// <summary>
    /// 获取已发现Buff的数量
    /// </summary>
    public int GetDiscoveredBlessingCount()
    {
        return discoveredBlessings.Count;
    }

    /// <summary>
    /// 标记事件为已发现
    /// </summary>
    public void DiscoverEvent(string eventId)
    {
        if (string.IsNullOrEmpty(eventId)) return;
        if (!discoveredEvents.Contains(eventId))
        {
            discoveredEvents.Add(eventId);
            Singleton<SaveSystem>.Instance?.SaveAccountData();
        }
    }

    /// <summary>
    /// 检查事件是否已发现
    /// </summary>
    public bool IsEventDiscovered(string eventId)
    {
        if (string.IsNullOrEmpty(eventId)) return false;
        return discoveredEvents.Contains(eventId);
    }

    /// <summary>
    /// 获取已发现事件的数量
    /// </summary>
    public int GetDiscoveredEventCount()
    {
        return discoveredEvents.Count;
    }

    #region 强制解锁

    /// <summary>
    /// 获取难度强制解锁标识
    /// 格式："WorldType_DifficultyNumber"，例如："SixHours_1"
    /// </summary>
    private string GetDifficultyKey(WorldType worldType, int difficultyNumber)
    {
        // Interpolating an enum yields its member name, so the key holds names rather than
        // numbers; a value outside the enum's defined members would appear as its number instead.
        return $"{worldType}_{difficultyNumber}";
    }

    /// <summary>
    /// 设置难度强制解锁状态
    /// </summary>
    public void SetDifficultyForceUnlocked(WorldType worldType, int difficultyNumber, bool forceUnlocked)
    {
        string key = GetDifficultyKey(worldType, difficultyNumber);

        // Both branches save and log only when the list really changes, so setting the state it
        // already has is a no-op.
        if (forceUnlocked)
        {
            if (!forceUnlockedDifficulties.Contains(key))
            {
                forceUnlockedDifficulties.Add(key);
                Singleton<SaveSystem>.Instance?.SaveAccountData();
                Debug.Log($"[AccountData] 已保存强制解锁状态: {key}");
            }
        }
        else
        {
            if (forceUnlockedDifficulties.Contains(key))
            {
                forceUnlockedDifficulties.Remove(key);
                Singleton<SaveSystem>.Instance?.SaveAccountData();
                Debug.Log($"[AccountData] 已移除强制解锁状态: {key}");
            }
        }
    }

    /// <summary>
    /// 检查难度是否已强制解锁
    /// </summary>
    public bool IsDifficultyForceUnlocked(WorldType worldType, int difficultyNumber)
    {
        string key = GetDifficultyKey(worldType, difficultyNumber);
        return forceUnlockedDifficulties.Contains(key);
    }

    #endregion


    public void AddPlayTime(float seconds)
    {
        // No clamping is applied: a negative argument lowers the total.
        totalPlayTime += seconds;
    }

    public string GetFormattedPlayTime()
    {
        // Whole hours come from TotalHours, so days fold into hours and seconds are dropped: 90125
        // seconds is 25 h 2 m 5 s and prints as "25h 2m".
        var timeSpan = System.TimeSpan.FromSeconds(totalPlayTime);
        return $"{(int)timeSpan.TotalHours}h {timeSpan.Minutes}m";
    }

    /// <summary>
    /// 获取安全的文件夹名称
    /// </summary>
    public string GetSafeFolderName()
    {
        string safeName = accountID;
        // 移除不安全的字符
        foreach (char c in System.IO.Path.GetInvalidFileNameChars())
        {
            // Replaces each character the current platform forbids in file names with an
            // underscore, e.g. "a/b" becomes "a_b"; allowed characters such as spaces are kept.
            safeName = safeName.Replace(c, '_');
        }
        return safeName;
    }
}
