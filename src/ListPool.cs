/*
 * Per-type static stack of reusable lists: Get pops a list or allocates a new one, and Release
 * clears a list and pushes it back, so a released list must not be used afterwards.
 */
using System.Collections.Generic;

/// <summary>
/// 临时列表池：Get 取出一个空列表，用完后 Release 清空并放回，避免频繁分配
/// </summary>
public static class ListPool<T>
{
    private static readonly Stack<List<T>> pool = new Stack<List<T>>();

    public static List<T> Get()
    {
        if (pool.Count > 0)
        {
            return pool.Pop();
        }
        return new List<T>();
    }

    public static void Release(List<T> list)
    {
        list.Clear();
        pool.Push(list);
    }
}
