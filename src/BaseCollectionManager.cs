/*
 * Holds one collection's CollectionData and builds it lazily. InitializeCollection makes a new
 * record with isInitialized false and hands it to the subclass's RefreshCollection, which fills
 * the products. The getters call InitializeCollection when no record exists, and GetCollectionData
 * also does so when the record was never marked initialized. Opening the screen and refreshing are
 * left to subclasses, and the discovery helpers read the save system's account data.
 */
using UnityEngine;

/// <summary>
/// 通用图鉴管理器基类
/// 提供所有图鉴类型共有的基础功能
/// </summary>
public abstract class BaseCollectionManager : MonoBehaviour
{
    protected CollectionData collectionData;
    
    /// <summary>
    /// 图鉴ID（由子类实现）
    /// </summary>
    protected abstract string CollectionID { get; }
    
    /// <summary>
    /// 图鉴名称
    /// </summary>
    protected abstract string CollectionName { get; }
    
    /// <summary>
    /// 图鉴描述（可选）
    /// </summary>
    protected virtual string CollectionDescription => "";
    
    protected virtual void Awake()
    {
    }
    
    /// <summary>
    /// 初始化图鉴数据
    /// </summary>
    public virtual void InitializeCollection()
    {
        // Every call replaces the previous record, so products gathered earlier are dropped until
        // RefreshCollection fills the new one.
        collectionData = new CollectionData
        {
            collectionID = CollectionID,
            collectionName = CollectionName,
            collectionDescription = CollectionDescription,
            isInitialized = false
        };
        
        // RefreshCollection is expected to set isInitialized; if it leaves it false, every
        // GetCollectionData call builds the record again.
        RefreshCollection();
    }
    
    /// <summary>
    /// 刷新图鉴数据（子类具体实现）
    /// </summary>
    public abstract void RefreshCollection();
    
    /// <summary>
    /// 获取图鉴数据
    /// </summary>
    public CollectionData GetCollectionData()
    {
        if (collectionData == null || !collectionData.isInitialized)
        {
            InitializeCollection();
        }
        return collectionData;
    }
    
    /// <summary>
    /// 获取已发现数量和总数
    /// </summary>
    public (int discovered, int total) GetCollectionProgress()
    {
        // Only a null record triggers initialization here, unlike GetCollectionData, so a record
        // left uninitialized is counted as it stands.
        if (collectionData == null)
        {
            InitializeCollection();
        }
        return (collectionData.GetDiscoveredCount(), collectionData.GetTotalCount());
    }
    
    /// <summary>
    /// 获取进度文本
    /// </summary>
    public string GetProgressText()
    {
        if (collectionData == null)
        {
            InitializeCollection();
        }
        return collectionData.GetProgressText();
    }
    
    /// <summary>
    /// 打开图鉴界面（由子类实现，因为需要具体的UI管理器）
    /// </summary>
    public abstract void OpenCollection();
    
    /// <summary>
    /// 检查产品是否已发现（由子类实现）
    /// </summary>
    protected virtual bool IsProductDiscovered(string productID)
    {
        var accountData = Singleton<SaveSystem>.Instance?.accountData;
        // The base version reports false for every ID; subclasses supply the real lookup.
        return false; // 由子类重写
    }
    
    /// <summary>
    /// 标记产品为已发现（由子类实现）
    /// </summary>
    protected virtual void MarkProductDiscovered(string productID)
    {
        // Empty IDs, a missing save system or missing account data end the call before anything is
        // saved.
        if (string.IsNullOrEmpty(productID))
            return;
            
        var accountData = Singleton<SaveSystem>.Instance?.accountData;
        if (accountData == null) return;
        
        // 由子类调用具体的添加方法
        Singleton<SaveSystem>.Instance.SaveAccountData();
    }
}
