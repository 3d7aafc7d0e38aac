/*
 * Defines an editor-creatable asset for one path: its display name, description, icon, enum
 * category, tint color, a 0–1 spawn weight and an unlocked flag.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Path",menuName = "命途")]
public class PathSO : ScriptableObject
{
    [Header("命途信息")]
    public string PathName;
    
    [TextArea(3,10)]
    public string PathDescription;
    
    public Sprite PathIcon;
    
    [Header("命途类型")]
    public Paths PathEnum;
    
    public Color PathColor = Color.white;

    [Range(0f,1f)]
    [Header("游戏平衡")]
    public float SpawnWeight = 1f;
    
    public bool IsUnlocked = true;
}
