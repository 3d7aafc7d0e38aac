/*
 * Three zombie tiers numbered zero to two; Normal is the default.
 */
using UnityEngine;

public enum ZombieType  
{
    Normal,
    Elite,
    Boss
}
