/*
 * Data asset for one sun kind: display name, the pool key used to get and return instances, an
 * icon, a value and a SunType.
 */
using UnityEngine;

/// <summary>
/// 阳光数据层 ScriptableObject；仅定义与 SunManager / 池预制体一致的字段。
/// </summary>
[CreateAssetMenu(fileName = "SunConfig", menuName = "Sun/SunConfig")]
public class SunConfigSO : ScriptableObject
{
    public string sunName;
    public string poolName;
    public Sprite icon;

    public int value = 25;

    public SunType sunType = SunType.Normal;
}
