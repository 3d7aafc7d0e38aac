/*
 * Serializable pairing of one candidate area asset with its selection weight.
 */
using UnityEngine;

[System.Serializable]
public class SceneNaviDataWeight
{
    [Tooltip("候选区域")]
    public SceneNaviData sceneNaviData;
    [Tooltip("概率权重（0 表示永不选中）")]
    [Range(0f, 100f)]
    public float weight = 1f;
}
