/*
 * Keeps one static instance per subclass T: Awake registers the first component and destroys the
 * GameObject of any later duplicate, OnDestroy clears the slot only when the registered one goes,
 * and Instance falls back to a scene search while nothing is registered.
 */
using UnityEngine;

/// <summary>
/// 泛型单例基类（带访问API）
/// </summary>
/// <typeparam name="T">继承的类</typeparam>
public class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
    private static T instance;

    /// <summary>
    /// 获取单例实例
    /// </summary>
    public static T Instance
    {
        // A component found by the search is cached, so when its own Awake runs later it sees
        // itself registered and is kept.
        get
        {
            // 如果实例已存在，直接返回
            if (instance != null)
            {
                return instance;
            }

            // 在场景中查找T类型对象
            instance = FindObjectOfType<T>();

            // 如果找到，返回实例
            if (instance != null)
            {
                return instance;
            }

            return null;
        }
    }

    /// <summary>
    /// 获取单例（无警告版本）
    /// </summary>
    /// <returns>单例实例，不存在时返回null</returns>
    public static T GetInstance()
    {
        // No search here: returns null until Awake or Instance has set the field.
        return instance;
    }

    /// <summary>
    /// Unity生命周期 - 初始化单例
    /// </summary>
    protected virtual void Awake()
    {
        if (instance != null && instance != this as T)
        {
            Destroy(this.gameObject);
            return;
        }

        instance = this as T;
    }

    /// <summary>
    /// Unity生命周期 - 清除引用
    /// </summary>
    protected virtual void OnDestroy()
    {
        if (instance == this as T)
        {
            instance = null;
        }
    }
}
