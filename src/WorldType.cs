/// <summary>
/// Seven values numbered one to seven; the default zero matches none.
/// </summary>
public enum WorldType
{
    M1 = 1,
    M2 = 2,
    M3 = 3,
    M4 = 4,
    M5 = 5,
    M6 = 6,
    M7 = 7,
}
