/*
 * A reusable scene-selection asset that holds either one fixed SceneNaviData or a weighted list,
 * chosen by mode. IsValid reports whether the active choice can be used.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// SceneNaviCell 预设 —— 以 ScriptableObject 形式保存，可复用的场景选择配置
/// 在 Project 窗口右键 → Create → SceneNavi → Cell Preset 创建
/// </summary>
[CreateAssetMenu(fileName = "SceneNaviCellPreset", menuName = "SceneNavi/Cell Preset")]
public class SceneNaviCellPreset : ScriptableObject
{
    [Header("预设模式")]
    public CellPresetMode mode = CellPresetMode.Weight;

    [Header("指定模式（仅当 mode == Fixed 有效）")]
    public SceneNaviData fixedSceneNaviData;

    [Header("权重模式（仅当 mode == Weight 有效）")]
    public List<SceneNaviDataWeight> weights = new List<SceneNaviDataWeight>();

    [Header("描述")]
    [TextArea(2, 4)]
    public string presetDescription;

    public bool IsValid()
    {
        // Any mode other than Weight counts as fixed, so validity there depends only on the fixed
        // entry being assigned.
        if (mode != CellPresetMode.Weight)
            return fixedSceneNaviData != null;
        if (weights == null || weights.Count == 0)
            return false;
        float total = 0f;
        foreach (var w in weights)
            total += Mathf.Max(0, w.weight);
        return total > 0;
    }
}
