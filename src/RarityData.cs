/*
 * One serializable row of RarityConfig: the rarity it describes, a display name, its sprites and a
 * main color defaulting to white.
 */
using System;
using UnityEngine;

[Serializable]
public class RarityData
{
    [Header("基础信息")]
    public ItemRarity rarity;
    public string rarityName;

    [Header("视觉资源")]
    [Tooltip("星星Icon")]
    public Sprite starIcon;

    [Tooltip("小背景（用于道具格子等）")]
    public Sprite smallBackground;

    [Tooltip("大背景（用于详情界面等）")]
    public Sprite largeBackground;

    public Sprite productItemRarityBg;

    [Header("颜色配置")]
    [Tooltip("稀有度对应的主色调")]
    public Color rarityColor = Color.white;
}
