/*
 * Holds a list of CurioSO assets set up in the editor and finds one by its CurioName with a linear
 * scan.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 奇物集合配置：一组奇物资产，可按名称查找。
/// </summary>
[CreateAssetMenu(fileName = "New Curio Collection", menuName = "奇物/Curio Collection")]
public class CurioCollectionSO : ScriptableObject
{
    [Header("奇物列表")]
    public List<CurioSO> Curios = new List<CurioSO>();

    /// <summary>
    /// 按奇物名称（CurioName）查找，找不到返回 null
    /// </summary>
    public CurioSO GetCurioByName(string name)
    {
        if (string.IsNullOrEmpty(name) || Curios == null) return null;

        foreach (var curio in Curios)
        {
            // Null entries are skipped, and when two curios share a name the first one in list
            // order is returned.
            if (curio != null && curio.CurioName == name)
            {
                return curio;
            }
        }

        return null;
    }
}
