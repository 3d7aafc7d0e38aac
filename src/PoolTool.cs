/*
 * Lets a pooled GameObject return itself to the pool named in poolName. That name may be set
 * through the explicit IPoolNameInitializable property or through SetPoolName.
 */
using UnityEngine;

/// <summary>
/// 对象池工具
/// </summary>
public class PoolTool : MonoBehaviour, IPoolable, IPoolNameInitializable
{
    private string poolName;
    
    string IPoolNameInitializable.poolName {  get => poolName; set => poolName = value; }
    
    public bool CanReturn()
    {
        // Always permits return, and the get, return and destroy hooks below do nothing.
        return true;
    }

    public void OnPoolDestroy()
    {
    }

    public void OnPoolGet()
    {
    }

    public void OnPoolReturn()
    {
    }

    /// <summary>
    /// 归还到池
    /// </summary>
    public void ReturnToPool()
    {
        // 使用已设置的对象池名称进行归还
        if (poolName != null)
        {
            // Only a null name stops the return, and that case just logs.
            PoolHelper.Return(poolName, this.gameObject);
        }
        else
        {
            Debug.Log($"[PoolTool] 在调用快捷归还池时未设置名称，物体：{this.gameObject.name}");
        }
    }

    /// <summary>
    /// 设置对象池名称
    /// </summary>
    /// <param name="targetPoolName">对象池名称</param>
    public void SetPoolName(string targetPoolName)
    {
        poolName = targetPoolName;
    }
}
