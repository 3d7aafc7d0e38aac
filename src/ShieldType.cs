/// <summary>
/// Five shield kinds, implicitly numbered zero through four in declaration order.
/// </summary>
public enum ShieldType
{
    Normal,
    Gugua,
    Destruction,
    PreservationShield,
    PreservationMacro,
}
