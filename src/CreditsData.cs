using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 致谢数据配置 - ScriptableObject
/// 
/// 使用方法：
/// 1. 在 Unity 中右键 → Create → 致谢 → Credits Data
/// 2. 在 Inspector 中配置所有致谢信息
/// 
/// 数据结构：
/// - CreditSection: 分组（标题 + 成员列表）
/// - CreditEntry: 单个成员信息（姓名、样式、间距）
/// </summary>
[CreateAssetMenu(fileName = "CreditsData", menuName = "致谢/Credits Data")]
public class CreditsData : ScriptableObject
{
    [System.Serializable]
    public class CreditEntry
    {
        public string name;              // 姓名
        public bool isBold;              // 是否加粗
        public float fontSize = 36f;     // 字体大小
        public Color textColor = Color.white; // 文字颜色
        [Range(0f, 3f)]
        public float spacingAfter = 1f;  // 之后的间距（行数）
    }
    
    [System.Serializable]
    public class CreditSection
    {
        [Header("分组标题")]
        public string sectionTitle;      // 分组标题
        public float titleFontSize = 48f; // 标题字体大小
        public Color titleColor = Color.yellow; // 标题颜色
        
        [Header("分组成员")]
        public List<CreditEntry> entries = new List<CreditEntry>();
        
        [Header("间距设置")]
        [Range(0f, 5f)]
        public float spacingAfterSection = 2f; // 分组后的间距
    }
    
    [Header("致谢数据")]
    public List<CreditSection> sections = new List<CreditSection>();
    
    [Header("滚动设置")]
    public float normalScrollSpeed = 50f;   // 默认滚动速度（像素/秒）
    /// <summary>
    /// Used in place of normalScrollSpeed while speeding up. The defaults of 150 and 50 make it
    /// three times faster.
    /// </summary>
    public float fastScrollSpeed = 150f;    // 按住加速时的速度
    /// <summary>
    /// Converts every spacing value above from lines to pixels.
    /// </summary>
    public float lineHeight = 50f;          // 每行高度（像素）
}
