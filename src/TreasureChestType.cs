/// <summary>
/// Marked serializable; its three members take implicit values zero, one and two.
/// </summary>
[System.Serializable]
public enum TreasureChestType
{
    Curio,
    Blessing,
    CosmicFragment,

}
