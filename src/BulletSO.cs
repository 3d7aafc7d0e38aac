/*
 * Asset holding one set of bullet attributes, including the pool name that launchers read.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewBulletSO", menuName = "子弹/BulletSO")]
public class BulletSO : ScriptableObject
{
    [Tooltip("子弹属性")]
    public BulletAttributes attributes;
}
