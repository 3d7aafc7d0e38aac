/*
 * Serializable per-bullet settings that Bullet reads: speed, faction, piercing limits, lifetime,
 * pool name, effect pool name and explosion sound names, all editable in the Inspector.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
[Serializable] // 将子弹属性定义为可序列化，以便在Inspector中配置
public class BulletAttributes
{
    [Header("基础属性")]
    [Tooltip("子弹名称")]
    public string bulletName = "Bullet";
    
    [Header("阵营")]
    [Tooltip("子弹阵营")]
    public Faction faction;

    [Tooltip("是否穿透")]
    public bool isPiercing;

    [Tooltip("子弹速度")]
    public float speed = 5f;

    [Tooltip("子弹在对象池中的名称")]
    public string poolName = "";
    
    public DamageType damageType;

    [Header("特效")]
    [Tooltip("子弹爆炸特效对象池名称")]
    public string explosionEffectPoolName = "";
    
    [Header("可选属性")]
    [Tooltip("子弹生命周期（秒，0表示无限）")]
    public float lifetime = 10f;
    
    [Tooltip("最大穿透数量")]
    public int maxPierceCount = 1;
    
    [Header("音效设置")]
    [Tooltip("爆炸音效列表（随机播放其中一个）")]
    public List<string> explosionSoundNames = new List<string> { "splat", "splat2", "splat3" };
}
