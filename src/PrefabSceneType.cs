/// <summary>
/// Prefab 类型枚举
/// </summary>
public enum PrefabSceneType {
    /// <summary>
    /// Values are explicit and start at one, so the default value zero matches no member.
    /// </summary>
    ChooseBlessing = 1,
    Event = 2,
    BlsEffect = 3,
    TextExplanation = 4,
    SceneNavi = 5,
    /// <summary>
    /// None is minus one and sits mid-list; its position in the source does not change any value.
    /// </summary>
    None = -1,
    WorldSelectMenu = 6,
    BattleScene = 7,
    MainMenu = 8,
    WorldDetailDataMenu = 9,
    ItemEffect = 10,
    ChooseCurio = 11,
    CurioEffect = 12,
    TeamScene = 13,
    BlessingShop = 14,
    CurioShop = 15,
    BlessingEnhanceShop = 16,
    PathEntryMenu = 17,
    BattleFail = 18,
    SystemPopup = 19,
    GenreBuff = 20,
    ItemDataMenu = 21,
    Settings = 22,
    EndGameReport = 23,
    CurioCollection = 24,
    BlessingCollection = 25,
    EventCollection = 26,
    Credit = 27,
    PlantCollection = 28
}
