using System.Collections.Generic;

/// <summary>
/// 临时列表池：Get 取出一个空列表，用完后 Release 清空并放回，避免频繁分配
/// </summary>
public static class ListPool<T>
{
    private static readonly Stack<List<T>> pool = new Stack<List<T>>();
    private static readonly HashSet<List<T>> pooled = new HashSet<List<T>>();

    public static List<T> Get()
    {
        if (pool.Count > 0)
        {
            List<T> list = pool.Pop();
            pooled.Remove(list);
            return list;
        }
        return new List<T>();
    }

    public static void Release(List<T> list)
    {
        // 重复归还同一个列表会被忽略，避免之后被两处同时取出
        if (list == null || !pooled.Add(list))
        {
            return;
        }
        list.Clear();
        pool.Push(list);
    }
}
