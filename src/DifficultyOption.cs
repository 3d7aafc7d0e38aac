/*
 * Describes one numbered difficulty level with its recommended and unlock player levels and its
 * modifiers, and turns the number into a UI label.
 */
using System;
using UnityEngine;

/// <summary>
/// 难度选项：世界中的一个数字难度，包含编号、推荐/要求等级与难度修改器
/// </summary>
[Serializable]
public class DifficultyOption
{
    [Tooltip("难度编号（1,2,3...），在UI中以罗马数字显示")]
    public int difficultyNumber;

    [Tooltip("推荐的角色等级")]
    public int recommendedPlayerLevel;

    [Tooltip("解锁该难度所需的角色等级")]
    public int requirePlayerLevel;

    [Header("难度修改器")]
    public DifficultyModifiers modifiers = new DifficultyModifiers();

    private static readonly string[] romanNumerals = { "I", "II", "III", "IV", "V", "VI", "VII", "VIII", "IX", "X" };

    /// <summary>
    /// UI显示名称：1~10 为罗马数字，超过 X 显示阿拉伯数字，非正数为空
    /// </summary>
    public string GetNameForUI()
    {
        if (difficultyNumber <= 0) return "";
        // Numbers 1 to 10 index the table at number minus one, e.g. 4 reads romanNumerals[3] =
        // "IV"; 11 and above fall through to digits, so 12 shows "12".
        return difficultyNumber <= romanNumerals.Length
            ? romanNumerals[difficultyNumber - 1]
            : difficultyNumber.ToString();
    }
}
