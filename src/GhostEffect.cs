/*
 * Switches a ghost shader effect on this object's renderer by writing the _EnableGhost float and
 * toggling the _GHOST_EFFECT keyword on each of its materials. Start takes per-renderer material
 * copies and applies the serialized flag. SetGhostEffect stores and reapplies a value, and
 * GetCurrentGhostState reads it back from the first material.
 */
using UnityEngine;

public class GhostEffect : MonoBehaviour
{
    [Header("Ghost Settings")]
    [SerializeField] private bool enableGhost;
    
    [SerializeField] private bool debugGhostMode = true;

    private Material[] materialInstances;
    
    private Renderer targetRenderer;

    private void Start()
    {
        // 获取 Renderer 并创建材质实例（避免修改原始材质）
        targetRenderer = GetComponent<Renderer>();
        if (targetRenderer != null)
        {
            materialInstances = targetRenderer.materials;
            ApplyGhostEffect(enableGhost);
        }
    }

    /// <summary>
    /// 设置无视锁效果（供外部调用）
    /// </summary>
    public void SetGhostEffect(bool enable)
    {
        // If this is called before Start, materialInstances is still null, so only the field is
        // stored and Start applies it later.
        enableGhost = enable;
        ApplyGhostEffect(enable);
    }

    /// <summary>
    /// 应用无视锁效果到所有材质实例
    /// </summary>
    private void ApplyGhostEffect(bool enable)
    {
        if (materialInstances == null) return;

        foreach (var mat in materialInstances)
        {
            ApplyGhostToMaterial(mat, enable);
        }
    }

    /// <summary>
    /// 应用无视锁效果到单个材质
    /// </summary>
    private void ApplyGhostToMaterial(Material mat, bool enable)
    {
        if (mat == null) return;

        // 方式 1: 控制 _EnableGhost float 属性
        if (mat.HasProperty("_EnableGhost"))
        {
            // Both mechanisms are set on each material, so a shader reading either the float or
            // the keyword follows the flag; the float is only written where the shader declares
            // it.
            mat.SetFloat("_EnableGhost", enable ? 1f : 0f);
            if (debugGhostMode) Debug.Log($"[Ghost] Set _EnableGhost={enable} on {mat.name} ,现在为{mat.GetFloat("_EnableGhost")}");
        }
        
        // 方案 2: 使用 Shader Keyword
        if (enable)
        {
            mat.EnableKeyword("_GHOST_EFFECT");
            Debug.Log($"现在为{mat.IsKeywordEnabled("_GHOST_EFFECT")}");
        }
        else
        {
            mat.DisableKeyword("_GHOST_EFFECT");
        }
    }

    /// <summary>
    /// 获取当前无视锁状态
    /// </summary>
    public bool GetCurrentGhostState()
    {
        // --- 实时同步 Inspector 与材质状态 ---
        // 如果在编辑器模式下未进入 Play 模式，materialInstances 可能为空
        var mats = materialInstances;
        if (mats == null || mats.Length == 0)
        {
            targetRenderer = GetComponent<Renderer>();
            if (targetRenderer != null)
            {
                // 使用 sharedMaterials 以避免在编辑器中产生泄漏的材质实例
                mats = targetRenderer.sharedMaterials;
            }
        }

        // 从第一个材质读取状态（如果有的话）
        if (mats != null && mats.Length > 0)
        {
            var mat = mats[0];
            if (mat != null && mat.HasProperty("_EnableGhost"))
            {
                // Only the first material is consulted; 1 reads as on and 0 as off, with 0.5 as
                // the cut. Without a readable material the serialized field is returned.
                return mat.GetFloat("_EnableGhost") > 0.5f;
            }
        }

        return enableGhost; // 返回 Inspector 中的值
    }
}
