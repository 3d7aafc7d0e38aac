/// <summary>
/// 场景导航类型
/// </summary>
public enum SceneNaviType {
    Foe = 0,
    Elite = 1,
    Event = 2,
    Boss = 3,
    Rest = 4,
    Shop = 5,
    /// <summary>
    /// None is six, not zero, so Foe is the default value.
    /// </summary>
    None = 6,
    Reward = 7,
    Game = 8,
    BossMini = 9
}
