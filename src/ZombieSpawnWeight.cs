/*
 * Pairs a zombie type with a spawn weight from 0 to 100, editable in the inspector.
 */
using Spine.Unity;
using UnityEngine;

[System.Serializable]
public class ZombieSpawnWeight
{
    public ZombieSO zombieSO;
    [Range(0, 100)]
    public float weight = 1f;
}
