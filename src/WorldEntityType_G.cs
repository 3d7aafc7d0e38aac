/// <summary>
/// Friendly is zero, making it the default; Hostile is one.
/// </summary>
public enum WorldEntityType_G
{
    Friendly,
    Hostile
}
