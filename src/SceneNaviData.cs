/*
 * ScriptableObject asset describing one navigation area: a display name, an area type, icon and
 * island sprites, and a multi-line description, creatable from the asset menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SceneNaviData", menuName = "SceneNavi/Scene Navi Data")]
public class SceneNaviData : ScriptableObject
{
    public string naviName;

    [Header("区域信息")]
    public SceneNaviType sceneType;
    
    [Header("视觉资源")]
    [Tooltip("显示在岛屿上方的标识图标")]
    public Sprite iconSprite;
    
    [Tooltip("岛屿的图片")]
    public Sprite floatingIslandSprite;
    
    [Header("额外信息")]
    [TextArea(3, 5)]
    public string description;
}
