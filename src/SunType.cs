/// <summary>
/// Numbering starts at one, so the default value zero matches no member.
/// </summary>
public enum SunType  
{
    Normal = 1,
    Small = 2
}
