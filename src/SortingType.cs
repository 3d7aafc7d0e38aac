/// <summary>
/// Six sorting categories with explicit values zero to five; Default is zero.
/// </summary>
public enum SortingType {
    Default = 0,
    Bullet = 1,
    Plant = 2,
    Zombie = 3,
    DropItem = 4,
    Shield = 5,
}
