using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 开场文本序列配置
/// 使用 ScriptableObject 存储，便于在 Unity Inspector 中编辑
/// </summary>
[CreateAssetMenu(fileName = "IntroTextCollection", menuName = "Game/Intro Text Collection")]
public class IntroTextCollection : ScriptableObject
{
    [Tooltip("开场文本列表，按顺序显示")]
    public List<IntroTextData> introTexts = new List<IntroTextData>();
}

/// <summary>
/// 单条开场文本数据
/// </summary>
[System.Serializable]
public class IntroTextData
{
    [TextArea(3, 10)]
    public string text;

    [Tooltip("此段文本的显示持续时间（秒）")]
    public float displayDuration = 3f;
}
