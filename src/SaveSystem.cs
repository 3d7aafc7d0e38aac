/*
 * Keeps one account record in a SaveData folder under persistentDataPath, and each account's
 * settings and progress in a subfolder named by AccountData.GetSafeFolderName. Awake creates the
 * base folder and runs InitializeData, which loads the account first because SetCurrentAccount
 * derives currentAccountPath from accountData; every Load and Save then resolves files against
 * that path. Loaded data is patched by MergeDefaults from a fresh default instance, then by
 * ISaveValidate when implemented. SaveAll writes the three cached objects back on quit and before
 * any account switch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;

/// <summary>
/// 存档管理器（单例模式）
/// </summary>
public class SaveSystem : Singleton<SaveSystem>
{
    /// <summary>
    /// Set once in Awake; the account record file and every account folder sit directly under it.
    /// </summary>
    private string baseSavePath; // 基础存档路径（只包含账户文件夹）
    /// <summary>
    /// Rebuilt by SetCurrentAccount; Save, Load, Delete and Exists all resolve file names against
    /// it, so it must be set before any of them run.
    /// </summary>
    private string currentAccountPath; // 当前账户存档路径

    // 数据缓存
    public PlayerSettings playerSettings { get; set; }
    /// <summary>
    /// These cached objects are replaced wholesale by InitializeData and SwitchAccount; changes
    /// live only in memory until SaveAll or a specific Save method writes them.
    /// </summary>
    public AccountData accountData { get; private set; }
    public GameProgress gameProgress { get; private set; }

    /// <summary>
    /// base.Awake runs first, then the base folder is created if missing, so the account file and
    /// account folders written by InitializeData have somewhere to go.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        // 基础存档路径只包含账户文件夹
        baseSavePath = Path.Combine(Application.persistentDataPath, "SaveData");

        // 确保账户基础目录存在
        if (!Directory.Exists(baseSavePath))
        {
            Directory.CreateDirectory(baseSavePath);
        }

        // 初始化数据
        InitializeData();
    }

    /// <summary>
    /// Quitting writes all three cached objects, so in-memory edits made through the public
    /// properties reach disk.
    /// </summary>
    private void OnApplicationQuit()
    {
        SaveAll();
    }

    /// <summary>
    /// 初始化数据
    /// </summary>
    private void InitializeData()
    {
        // 加载账户数据（存储在基础目录）
        accountData = LoadFromBasePathAndRepair<AccountData>("AccountData");
        // A missing or unreadable account file yields null here; a fresh AccountData is then
        // written to the base folder at once, before its folder name is used to pick the account
        // path.
        if (accountData == null)
        {
            accountData = new AccountData();
            SaveToBasePath(accountData, accountData.GetDataID());
            Debug.Log("未检测到账户数据文件，已创建默认账户");
        }

        // 设置当前账户路径
        SetCurrentAccount(accountData.accountID);

        // 记录是否有文件丢失
        bool hasMissingFiles = false;

        // 加载玩家设置（存储在账户目录）
        playerSettings = LoadAndRepair<PlayerSettings>("PlayerSettings");
        // Settings and progress are read only after the account path has been set, since
        // LoadAndRepair looks in currentAccountPath.
        if (playerSettings == null)
        {
            playerSettings = new PlayerSettings();
            hasMissingFiles = true;
            Debug.Log("未检测到玩家设置文件，已创建默认设置");
        }

        // 加载游戏进度（存储在账户目录）
        gameProgress = LoadAndRepair<GameProgress>("GameProgress");
        // Progress with no current slot, whether loaded or newly created, is afterwards pointed at
        // slot 0.
        if (gameProgress == null)
        {
            gameProgress = new GameProgress();
            hasMissingFiles = true;
            Debug.Log("未检测到游戏进度文件，已创建默认进度");
        }
        // 单存档：进度未指定槽位时使用 0 号槽位
        if (gameProgress.GetCurrentSlot() == null) gameProgress.SetCurrentSlot(0);

        // 如果有文件丢失，创建默认存档文件
        if (hasMissingFiles)
        {
            // Writes both settings and progress even when only one was missing, so the account
            // folder ends up holding both files.
            CreateDefaultSaveFiles();
        }

        // 应用设置
        playerSettings.ApplySettings();
    }

    /// <summary>
    /// 创建默认存档文件
    /// </summary>
    private void CreateDefaultSaveFiles()
    {
        // Both objects go to currentAccountPath as pretty-printed JSON, each named by its own
        // GetDataID.
        Save(playerSettings, playerSettings.GetDataID());
        Save(gameProgress, gameProgress.GetDataID());
        Debug.Log($"已在本地创建默认存档文件: {currentAccountPath}");
    }

    /// <summary>
    /// 设置当前账户路径
    /// </summary>
    public void SetCurrentAccount(string accountID)
    {
        // 清理账户ID作为文件夹名称
        string safeFolderName = accountData.GetSafeFolderName();

        // 创建当前账户的存档目录
        currentAccountPath = Path.Combine(baseSavePath, safeFolderName);

        // The folder name comes from the current accountData rather than the accountID argument,
        // so callers must replace accountData before calling, as SwitchAccount does; creating the
        // folder here lets Save write right after a switch.
        if (!Directory.Exists(currentAccountPath))
        {
            Directory.CreateDirectory(currentAccountPath);
            Debug.Log($"创建账户文件夹: {currentAccountPath}");
        }
    }

    /// <summary>
    /// 保存数据到指定账户
    /// </summary>
    public bool Save<T>(T data, string fileName, bool useBinary = false) where T : class
    {
        // Listeners get SaveStarted before any file work and exactly one SaveCompleted afterwards,
        // carrying true on success and false when the write throws.
        SaveEventHandler.CallSaveStarted(fileName);

        try
        {
            // useBinary true writes fileName.dat and false writes fileName.json; a file with the
            // other extension, if present, is left as it was.
            string filePath = Path.Combine(currentAccountPath, fileName + (useBinary ? ".dat" : ".json"));

            // The binary form is the same JsonUtility output encoded as UTF-8 bytes, without
            // pretty printing.
            if (useBinary)
            {
                // 使用二进制格式
                byte[] bytes = SerializeToBinary(data);
                File.WriteAllBytes(filePath, bytes);
            }
            else
            {
                // 使用JSON格式
                string json = JsonUtility.ToJson(data, true);
                // Any existing file of the same name is overwritten.
                File.WriteAllText(filePath, json);
            }

            SaveEventHandler.CallSaveCompleted(fileName, true);
            Debug.Log($"数据保存成功: {filePath}");
            return true;
        }
        catch (Exception e)
        {
            Debug.LogError($"保存数据失败: {e.Message}");
            SaveEventHandler.CallSaveCompleted(fileName, false);
            return false;
        }
    }

    /// <summary>
    /// 从当前账户加载数据
    /// </summary>
    public T Load<T>(string fileName) where T : class
    {
        // Like Save, Load raises one started and one completed event per call; the completed flag
        // is false for a missing file or any exception.
        SaveEventHandler.CallLoadStarted(fileName);

        try
        {
            // The .dat file takes precedence: when both fileName.dat and fileName.json exist, only
            // the .dat one is read.
            string filePath = Path.Combine(currentAccountPath, fileName + ".dat");

            if (File.Exists(filePath))
            {
                // 从二进制文件加载
                byte[] bytes = File.ReadAllBytes(filePath);
                T data = DeserializeFromBinary<T>(bytes);

                SaveEventHandler.CallLoadCompleted(fileName, true);
                Debug.Log($"数据加载成功 (二进制): {filePath}");
                return data;
            }

            // 尝试JSON格式
            filePath = Path.Combine(currentAccountPath, fileName + ".json");

            if (File.Exists(filePath))
            {
                string json = File.ReadAllText(filePath);
                T data = JsonUtility.FromJson<T>(json);

                SaveEventHandler.CallLoadCompleted(fileName, true);
                Debug.Log($"数据加载成功 (JSON): {filePath}");
                return data;
            }

            // Returning null instead of throwing lets LoadAndRepair and the ?? fallbacks in
            // SwitchAccount substitute a default object.
            Debug.LogWarning($"未找到存档文件: {fileName}");
            SaveEventHandler.CallLoadCompleted(fileName, false);
            return null;
        }
        catch (Exception e)
        {
            Debug.LogError($"加载数据失败: {e.Message}");
            SaveEventHandler.CallLoadCompleted(fileName, false);
            return null;
        }
    }

    /// <summary>
    /// 保存数据到基础目录（用于账户管理）
    /// </summary>
    private bool SaveToBasePath<T>(T data, string fileName, bool useBinary = false) where T : class
    {
        try
        {
            // Same format rules as Save, but rooted at baseSavePath and with no SaveEventHandler
            // calls, so listeners hear nothing about account writes.
            string filePath = Path.Combine(baseSavePath, fileName + (useBinary ? ".dat" : ".json"));

            if (useBinary)
            {
                byte[] bytes = SerializeToBinary(data);
                File.WriteAllBytes(filePath, bytes);
            }
            else
            {
                string json = JsonUtility.ToJson(data, true);
                File.WriteAllText(filePath, json);
            }

            Debug.Log($"账户数据保存成功: {filePath}");
            return true;
        }
        catch (Exception e)
        {
            Debug.LogError($"保存账户数据失败: {e.Message}");
            return false;
        }
    }

    /// <summary>
    /// 从基础目录加载数据（用于账户管理）
    /// </summary>
    private T LoadFromBasePath<T>(string fileName) where T : class
    {
        try
        {
            // Mirrors Load's .dat-before-.json order against baseSavePath, returning null without
            // events when neither file exists or reading fails.
            string filePath = Path.Combine(baseSavePath, fileName + ".dat");

            if (File.Exists(filePath))
            {
                byte[] bytes = File.ReadAllBytes(filePath);
                T data = DeserializeFromBinary<T>(bytes);
                Debug.Log($"账户数据加载成功 (二进制): {filePath}");
                return data;
            }

            filePath = Path.Combine(baseSavePath, fileName + ".json");

            if (File.Exists(filePath))
            {
                string json = File.ReadAllText(filePath);
                T data = JsonUtility.FromJson<T>(json);
                Debug.Log($"账户数据加载成功 (JSON): {filePath}");
                return data;
            }

            Debug.LogWarning($"未找到账户数据文件: {fileName}");
            return null;
        }
        catch (Exception e)
        {
            Debug.LogError($"加载账户数据失败: {e.Message}");
            return null;
        }
    }

    /// <summary>
    /// 删除指定名称的存档
    /// </summary>
    public bool Delete(string fileName)
    {
        try
        {
            // Both formats are removed; a name with no files still counts as success, and false
            // comes only from an exception.
            string datPath = Path.Combine(currentAccountPath, fileName + ".dat");
            string jsonPath = Path.Combine(currentAccountPath, fileName + ".json");

            if (File.Exists(datPath))
            {
                File.Delete(datPath);
            }

            if (File.Exists(jsonPath))
            {
                File.Delete(jsonPath);
            }

            Debug.Log($"删除存档成功: {fileName}");
            return true;
        }
        catch (Exception e)
        {
            Debug.LogError($"删除存档失败: {e.Message}");
            return false;
        }
    }

    /// <summary>
    /// 检查存档是否存在
    /// </summary>
    public bool Exists(string fileName)
    {
        string datPath = Path.Combine(currentAccountPath, fileName + ".dat");
        string jsonPath = Path.Combine(currentAccountPath, fileName + ".json");
        // True when either of the two extensions that Load probes is present.
        return File.Exists(datPath) || File.Exists(jsonPath);
    }

    /// <summary>
    /// 序列化为二进制数据
    /// </summary>
    public static byte[] SerializeToBinary<T>(T data) where T : class
    {
        // Binary here means UTF-8 bytes of compact JsonUtility JSON, so DeserializeFromBinary must
        // decode with the same encoding to read them back.
        string json = JsonUtility.ToJson(data);
        return Encoding.UTF8.GetBytes(json);
    }

    /// <summary>
    /// 从二进制数据反序列化
    /// </summary>
    public static T DeserializeFromBinary<T>(byte[] data) where T : class
    {
        string json = Encoding.UTF8.GetString(data);
        return JsonUtility.FromJson<T>(json);
    }

    /// <summary>
    /// 保存所有数据
    /// </summary>
    public void SaveAll()
    {
        // 保存账户数据（保存到基础目录）
        SaveToBasePath(accountData, accountData.GetDataID());

        // 保存玩家设置（保存到当前账户目录）
        Save(playerSettings, playerSettings.GetDataID());

        // 保存游戏进度（保存到当前账户目录）
        Save(gameProgress, gameProgress.GetDataID());

        // This line is logged after the three writes regardless of what each one returned.
        Debug.Log("所有数据已保存");
    }

    /// <summary>
    /// 保存玩家设置
    /// </summary>
    public void SavePlayerSettings()
    {
        // Settings are applied after the write, and are applied even when Save returns false.
        Save(playerSettings, playerSettings.GetDataID());
        playerSettings.ApplySettings();
    }

    /// <summary>
    /// 保存账户数据
    /// </summary>
    public void SaveAccountData()
    {
        SaveToBasePath(accountData, accountData.GetDataID());
    }

    /// <summary>
    /// 保存游戏进度
    /// </summary>
    public void SaveGameProgress()
    {
        Save(gameProgress, gameProgress.GetDataID());
    }

    // ========== 存档槽位操作包装方法 ==========

    /// <summary>
    /// 保存到存档槽位
    /// </summary>
    public void SaveToSlot(int slotIndex)
    {
        // Valid slots run from 0 to MAX_SAVE_SLOTS minus one; an index outside that range only
        // logs an error and changes nothing.
        if (slotIndex < 0 || slotIndex >= GameProgress.MAX_SAVE_SLOTS)
        {
            Debug.LogError($"无效的存档槽位: {slotIndex}");
            return;
        }

        // The slot is selected before SaveGameProgress writes the whole progress object, and only
        // then are listeners told of the change.
        gameProgress.SetCurrentSlot(slotIndex);
        SaveGameProgress();

        // 触发存档槽位改变事件
        SaveEventHandler.CallSlotChanged(slotIndex);
        Debug.Log($"已保存到存档槽位 {slotIndex}");
    }

    /// <summary>
    /// 从存档槽位读取
    /// </summary>
    public void LoadFromSlot(int slotIndex)
    {
        if (slotIndex < 0 || slotIndex >= GameProgress.MAX_SAVE_SLOTS)
        {
            Debug.LogError($"无效的存档槽位: {slotIndex}");
            return;
        }

        // Only the in-memory current slot changes; nothing is read from or written to disk here.
        gameProgress.SetCurrentSlot(slotIndex);

        // 触发存档槽位改变事件
        SaveEventHandler.CallSlotChanged(slotIndex);
        Debug.Log($"已切换到存档槽位 {slotIndex}");
    }

    /// <summary>
    /// 删除存档槽位
    /// </summary>
    public void DeleteSlot(int slotIndex)
    {
        if (slotIndex < 0 || slotIndex >= GameProgress.MAX_SAVE_SLOTS)
        {
            Debug.LogError($"无效的存档槽位: {slotIndex}");
            return;
        }

        // A null slot makes the call a silent no-op: no clear, no write and no SlotDeleted event.
        var slot = gameProgress.GetSlot(slotIndex);
        if (slot != null)
        {
            // Clearing alters the cached progress, and the immediate save writes that change to
            // disk.
            slot.Clear();
            SaveGameProgress();

            // 触发存档槽位删除事件
            SaveEventHandler.CallSlotDeleted(slotIndex);
            Debug.Log($"已删除存档槽位 {slotIndex}");
        }
    }

    // ========== 账户切换功能 ==========

    /// <summary>
    /// 获取所有账户ID列表
    /// </summary>
    public string[] GetAllAccounts()
    {
        // A missing base folder yields an empty array instead of an exception.
        if (!Directory.Exists(baseSavePath))
            return new string[0];

        // 直接获取所有文件夹（每个文件夹就是一个账户）
        DirectoryInfo dir = new DirectoryInfo(baseSavePath);
        DirectoryInfo[] directories = dir.GetDirectories();

        string[] accounts = new string[directories.Length];
        for (int i = 0; i < directories.Length; i++)
        {
            // Entries are folder names as built from GetSafeFolderName, not IDs read back from
            // AccountData files.
            accounts[i] = directories[i].Name;
        }

        return accounts;
    }

    /// <summary>
    /// 切换到指定账户
    /// </summary>
    public bool SwitchAccount(string accountID)
    {
        // 先保存当前账户的数据
        SaveAll();

        // 更新账户数据
        accountData = new AccountData() { accountID = accountID };
        // accountData is replaced before this call because SetCurrentAccount builds the folder
        // name from it; the earlier SaveAll has already written the previous account's data to the
        // old folder.
        SetCurrentAccount(accountID);

        // 尝试加载已存在的账户数据
        AccountData existingAccount = LoadFromBasePathAndRepair<AccountData>("AccountData");
        // The single AccountData file in the base folder is adopted only when its accountID
        // matches; otherwise the new record is written over that file.
        if (existingAccount != null && existingAccount.accountID == accountID)
        {
            accountData = existingAccount;
        }
        else
        {
            // 保存新的账户数据到基础目录
            SaveToBasePath(accountData, accountData.GetDataID());
        }

        // 加载新账户的其他数据
        playerSettings = Load<PlayerSettings>("PlayerSettings") ?? new PlayerSettings();
        // Unlike InitializeData, these loads skip MergeDefaults and ISaveValidate, and a missing
        // file gives a fresh object that is not written until the next save.
        gameProgress = Load<GameProgress>("GameProgress") ?? new GameProgress();
        if (gameProgress.GetCurrentSlot() == null) gameProgress.SetCurrentSlot(0);

        // 应用设置
        playerSettings.ApplySettings();

        Debug.Log($"已切换到账户: {accountID}");
        // Returns true on every path; failures inside the saves and loads are only logged.
        return true;
    }

    /// <summary>
    /// 删除账户所有数据
    /// </summary>
    public bool DeleteAccount(string accountID)
    {
        // Deletion is refused for the active account, matched either by ID or by both paths
        // resolving to the same full path under ordinal, case-sensitive comparison, so a
        // differently written path to the current folder is caught too.
        if (accountData.accountID == accountID ||
            string.Equals(Path.GetFullPath(Path.Combine(baseSavePath, accountID)), Path.GetFullPath(currentAccountPath), StringComparison.Ordinal))
        {
            Debug.LogError("无法删除当前正在使用的账户！");
            return false;
        }

        try
        {
            string accountPath = Path.Combine(baseSavePath, accountID);
            if (Directory.Exists(accountPath))
            {
                // The recursive delete removes the whole account folder and every file in it; an
                // ID with no folder returns false without touching anything.
                Directory.Delete(accountPath, true);
                Debug.Log($"账户已删除: {accountID}");
                return true;
            }
            return false;
        }
        catch (Exception e)
        {
            Debug.LogError($"删除账户失败: {e.Message}");
            return false;
        }
    }

    #region 数据修复功能

    /// <summary>
    /// 加载数据并修复
    /// </summary>
    private T LoadAndRepair<T>(string fileName) where T : class, new()
    {
        // A missing or unreadable file returns null before any repair, leaving the caller to build
        // a default.
        var loaded = Load<T>(fileName);
        if (loaded == null) return null;

        // 创建一个完全的默认实例用于补齐缺失字段
        var defaultInstance = new T();

        // 递归合并默认值到加载的数据中（只补齐null字段）
        try
        {
            // A fresh T supplies the defaults: null members of the loaded object take the
            // default's value and non-null reference members are merged recursively; a failure is
            // logged and the partly repaired object is still returned.
            MergeDefaults(defaultInstance, loaded, new HashSet<object>());
        }
        catch (Exception e)
        {
            Debug.LogWarning($"修复数据时出错: {typeof(T).Name} - {e.Message}");
        }

        // 若数据实现了 ISaveValidate，则调用更细粒度的校验方法
        if (loaded is ISaveValidate validate)
        {
            // Type-specific validation runs after the generic merge, so it sees members already
            // filled from defaults; its exceptions are logged, not thrown.
            try { validate.ValidateAndRepair(); } catch (Exception e) { Debug.LogWarning($"ISaveValidate 修复出错: {e.Message}"); }
        }

        return loaded;
    }

    /// <summary>
    /// 从基础目录加载数据并修复（用于AccountData等存储在基础目录的数据）
    /// </summary>
    private T LoadFromBasePathAndRepair<T>(string fileName) where T : class, new()
    {
        // Same repair sequence as LoadAndRepair, but it reads from baseSavePath and raises no load
        // events.
        var loaded = LoadFromBasePath<T>(fileName);
        if (loaded == null) return null;

        // 创建一个完全的默认实例用于补齐缺失字段
        var defaultInstance = new T();

        // 递归合并默认值到加载的数据中（只补齐null字段）
        try
        {
            MergeDefaults(defaultInstance, loaded, new HashSet<object>());
        }
        catch (Exception e)
        {
            Debug.LogWarning($"修复账户数据时出错: {typeof(T).Name} - {e.Message}");
        }

        // 若数据实现了 ISaveValidate，则调用更细粒度的校验方法
        if (loaded is ISaveValidate validate)
        {
            try { validate.ValidateAndRepair(); } catch (Exception e) { Debug.LogWarning($"ISaveValidate 修复出错: {e.Message}"); }
        }

        return loaded;
    }

    /// <summary>
    /// 将 defaultObj 中的非空值递归合并到 targetObj 中（仅填补目标中为 null 的字段）
    /// </summary>
    private void MergeDefaults(object defaultObj, object targetObj, HashSet<object> visited)
    {
        // visited records every target already processed, which stops endless recursion when
        // objects refer to each other or to themselves.
        if (defaultObj == null || targetObj == null) return;
        if (visited.Contains(targetObj)) return;
        visited.Add(targetObj);

        // Members are taken from the default's runtime type, public and non-public instance ones
        // alike, so private serialized fields are repaired too.
        var type = defaultObj.GetType();
        var flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic;

        // 处理字段
        var fields = type.GetFields(flags);
        foreach (var f in fields)
        {
            object defVal = f.GetValue(defaultObj);
            object targetVal = f.GetValue(targetObj);
            var fieldType = f.FieldType;

            if (targetVal == null)
            {
                if (defVal != null)
                {
                    // The default's reference is assigned as is, not copied: if the default
                    // instance holds a list, the loaded object now holds that same list.
                    f.SetValue(targetObj, defVal);
                }
            }
            else
            {
                // 如果 targetVal 已是正确类型且为引用类型，递归合并
                if (fieldType.IsInstanceOfType(targetVal))
                {
                    // Only reference types other than string recurse; value types and strings
                    // already present in the loaded data stay as loaded.
                    if (!fieldType.IsValueType && !fieldType.IsPrimitive && fieldType != typeof(string))
                    {
                        MergeDefaults(defVal, targetVal, visited);
                    }
                }
                else
                {
                    // 处理 targetVal 为字符串的情况（例如反序列化为 string 到数值字段），尝试解析
                    if (targetVal is string s && !string.IsNullOrEmpty(s) && TryParseStringToType(s, fieldType, out object parsed))
                    {
                        // Reached only when the stored value is not an instance of the declared
                        // type; a non-empty string is then parsed into that type, for instance "1"
                        // into true for a bool member.
                        f.SetValue(targetObj, parsed);
                    }
                }
            }
        }

        // 处理属性（仅可读写的简单属性）
        var props = type.GetProperties(flags);
        foreach (var p in props)
        {
            // Only properties with both a getter and a setter take part; indexers are skipped
            // because reading them needs arguments.
            if (!p.CanRead || !p.CanWrite) continue;
            if (p.GetIndexParameters().Length > 0) continue; // 跳过索引器

            object defVal = null, targetVal = null;
            // A getter that throws on either object skips that property instead of aborting the
            // whole merge.
            try
            {
                defVal = p.GetValue(defaultObj, null);
                targetVal = p.GetValue(targetObj, null);
            }
            catch { continue; }

            var propType = p.PropertyType;

            // Properties follow the same fill, recurse and parse rules as fields.
            if (targetVal == null)
            {
                if (defVal != null)
                    p.SetValue(targetObj, defVal, null);
            }
            else
            {
                if (propType.IsInstanceOfType(targetVal))
                {
                    if (!propType.IsValueType && !propType.IsPrimitive && propType != typeof(string))
                    {
                        MergeDefaults(defVal, targetVal, visited);
                    }
                }
                else
                {
                    if (targetVal is string s && !string.IsNullOrEmpty(s) && TryParseStringToType(s, propType, out object parsed))
                    {
                        p.SetValue(targetObj, parsed, null);
                    }
                }
            }
        }
    }

    /// <summary>
    /// 判断简单值类型是否为默认值（使用反射创建默认实例进行比较）
    /// </summary>
    private bool IsDefaultValue(object value, Type t)
    {
        if (t == null) return value == null;
        if (value == null) return true;

        // For value types the comparison is against the zero-initialized instance from Activator,
        // such as 0 for int or false for bool; a non-null reference value never counts as default.
        if (t.IsValueType)
        {
            object def = Activator.CreateInstance(t);
            return object.Equals(value, def);
        }

        return value == null;
    }

    /// <summary>
    /// 将字符串解析为指定类型（常用 primitives、bool、decimal、enum）。
    /// </summary>
    private bool TryParseStringToType(string s, Type targetType, out object result)
    {
        result = null;
        // Types are matched exactly, and numeric parsing uses the current culture; a failed parse
        // or an unsupported type leaves result null and returns false.
        if (targetType == typeof(int))
        {
            if (int.TryParse(s, out int v)) { result = v; return true; }
        }
        else if (targetType == typeof(long))
        {
            if (long.TryParse(s, out long v)) { result = v; return true; }
        }
        else if (targetType == typeof(float))
        {
            if (float.TryParse(s, out float v)) { result = v; return true; }
        }
        else if (targetType == typeof(double))
        {
            if (double.TryParse(s, out double v)) { result = v; return true; }
        }
        else if (targetType == typeof(decimal))
        {
            if (decimal.TryParse(s, out decimal v)) { result = v; return true; }
        }
        else if (targetType == typeof(bool))
        {
            if (bool.TryParse(s, out bool v)) { result = v; return true; }
            // Besides "true" and "false" in any letter case, "0" and "1" are accepted, giving
            // false and true.
            if (s == "0") { result = false; return true; }
            if (s == "1") { result = true; return true; }
        }
        else if (targetType.IsEnum)
        {
            try
            {
                // A defined member name is parsed directly; otherwise a numeric string such as "2"
                // is converted with Enum.ToObject even when no member has that value.
                if (Enum.IsDefined(targetType, s)) { result = Enum.Parse(targetType, s); return true; }
                if (long.TryParse(s, out long n)) { result = Enum.ToObject(targetType, n); return true; }
            }
            catch { }
        }
        else if (Nullable.GetUnderlyingType(targetType) is Type underlying)
        {
            // Nullable types parse as their underlying type, so "5" for an int? member becomes a
            // boxed 5.
            return TryParseStringToType(s, underlying, out result);
        }

        return false;
    }

    /// <summary>
    /// 创建一个扩展到目标长度的新数组（复制原数组内容并填充默认值）
    /// </summary>
    private Array CreateExpandedArray(Array targetArr, Array defaultArr)
    {
        // The default array's length sets the target length; with no default array the target is
        // returned unchanged.
        if (defaultArr == null) return targetArr;
        int targetLength = defaultArr.Length;

        if (targetArr == null)
        {
            // A null target becomes a full copy of the default array.
            Array newArr = Array.CreateInstance(defaultArr.GetType().GetElementType(), targetLength);
            Array.Copy(defaultArr, newArr, targetLength);
            return newArr;
        }

        int currentLength = targetArr.Length;
        // Arrays already at or beyond the default length are returned as they are and are never
        // truncated.
        if (currentLength >= targetLength) return targetArr;

        // 创建新数组并复制旧数据，然后用 defaultArr 覆盖缺失项
        Array arr = Array.CreateInstance(targetArr.GetType().GetElementType(), targetLength);
        Array.Copy(targetArr, arr, currentLength);

        // Example: a target of length 2 and a default of length 4 give a new length-4 array
        // holding target[0], target[1], default[2] and default[3].
        for (int i = currentLength; i < targetLength; i++)
        {
            arr.SetValue(defaultArr.GetValue(i), i);
        }

        return arr;
    }
    #endregion

    /// <summary>
    /// 获取基础存档路径
    /// </summary>
    public string GetBaseSavePath()
    {
        // Null until Awake has run.
        return baseSavePath;
    }

    /// <summary>
    /// 获取当前账户存档路径
    /// </summary>
    public string GetCurrentAccountPath()
    {
        // Changes whenever SwitchAccount runs, so a value cached by a caller can point at the
        // previous account afterwards.
        return currentAccountPath;
    }
}
