using System;

/// <summary>
/// 奇物属性：按奇物配置的标记，用于筛选特定系列的奇物。
/// </summary>
[Serializable]
public class CurioAttribute
{
    /// <summary>是否属于「咕呱钟」系列</summary>
    public bool isGuGuaZhong;
}
