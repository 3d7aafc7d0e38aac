/// <summary>
/// Layers are spaced by 100, leaving room for sub-orders between them; Top at 1000 sits above every
/// other layer.
/// </summary>
public enum SceneLayer {
    Background = 0,       // 背景层
    World = 100,           // 地图层
    Battle = 200,           // 游戏场景层
    Menu = 300,             // 主菜单层
    Popup = 400,            // 弹窗层
    System = 500,           // 系统层
    Tooltip = 600,          // 提示层
    Loading = 700,          // 加载层
    Top = 1000              // 最顶层
}
