/// <summary>
/// Lets a pooled object receive the name of the pool that created it.
/// </summary>
public interface IPoolNameInitializable
{
    string poolName { get; set; }
    void SetPoolName(string targetPoolName);
}
