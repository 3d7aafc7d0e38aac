/// <summary>
/// Hooks a pool calls on get, return and destroy; CanReturn decides whether a returned object is
/// reused or destroyed.
/// </summary>
public interface IPoolable
{
    void OnPoolGet();
    void OnPoolReturn();
    void OnPoolDestroy();
    bool CanReturn();
}
