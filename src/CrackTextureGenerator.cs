using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 程序化屏幕裂纹生成器：生成 1~3 级逐渐加深的裂纹 Sprite（透明底上的裂纹线），
/// 以及供碎片切割使用的裂缝掩码贴图（只看 Alpha 通道）。
/// 同一实例的裂纹共用中心与随机种子，高等级裂纹沿着低等级裂纹延伸，掩码与可见裂纹走向一致。
/// </summary>
public class CrackTextureGenerator : MonoBehaviour
{
    [Header("贴图设置")]
    [SerializeField] private int textureWidth = 512;
    [SerializeField] private int textureHeight = 288;
    [SerializeField] private float pixelsPerUnit = 100f;
    [SerializeField] private Color crackColor = Color.white;

    [Header("裂纹形状")]
    [Tooltip("随机种子，0 表示每个实例随机")]
    [SerializeField] private int seed = 0;
    [Tooltip("裂纹中心偏离画面中心的最大比例")]
    [Range(0f, 0.4f)]
    [SerializeField] private float centerJitter = 0.1f;
    [Tooltip("每段折线长度范围（像素）")]
    [SerializeField] private Vector2 segmentLengthRange = new Vector2(10f, 26f);
    [Tooltip("每段折线的最大偏转角（度）")]
    [SerializeField] private float maxBendAngle = 25f;
    [Tooltip("分支与主裂纹的夹角范围（度）")]
    [SerializeField] private Vector2 branchAngleRange = new Vector2(25f, 60f);

    private const float GoldenAngle = 137.508f;

    private bool initialized;
    private int baseSeed;
    private Vector2 crackCenter;

    /// <summary>
    /// 生成指定等级（1~3）的裂纹 Sprite：等级越高裂纹越多、越长、越粗、分支越多
    /// </summary>
    public Sprite GenerateCrackSprite(int level)
    {
        level = Mathf.Clamp(level, 1, 3);

        int crackCount = 3 * level;
        float lineWidth = 1f + 0.5f * level;
        int branchCount = level;
        int branchDepth = level - 1;
        float lengthFraction = 0.3f + 0.25f * (level - 1);

        Texture2D texture = GenerateCrackTexture(crackCount, lineWidth, branchCount, branchDepth, lengthFraction);
        if (texture == null)
        {
            return null;
        }

        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), pixelsPerUnit);
    }

    /// <summary>
    /// 生成贯穿全屏的裂缝掩码贴图（Alpha 通道为裂缝）
    /// </summary>
    /// <param name="crackCount">从中心放射出的主裂纹数量</param>
    /// <param name="lineWidth">主裂纹线宽（像素），分支逐级变细</param>
    /// <param name="branchCount">每条裂纹上的分支数量</param>
    /// <param name="branchDepth">分支的递归层数（0 表示没有分支）</param>
    public Texture2D GenerateCrackTexturePublic(int crackCount, float lineWidth, int branchCount, int branchDepth)
    {
        return GenerateCrackTexture(crackCount, lineWidth, branchCount, branchDepth, 1.2f);
    }

    /// <param name="lengthFraction">主裂纹长度，占画面半对角线的比例（≥1 时延伸到画面边缘）</param>
    private Texture2D GenerateCrackTexture(int crackCount, float lineWidth, int branchCount, int branchDepth, float lengthFraction)
    {
        if (textureWidth <= 0 || textureHeight <= 0)
        {
            Debug.LogWarning("[CrackTextureGenerator] 贴图尺寸无效");
            return null;
        }

        EnsureInitialized();

        float[] alpha = new float[textureWidth * textureHeight];
        float halfDiagonal = 0.5f * Mathf.Sqrt(textureWidth * textureWidth + textureHeight * textureHeight);
        float maxLength = halfDiagonal * lengthFraction;
        float width = Mathf.Max(0.5f, lineWidth);

        for (int i = 0; i < Mathf.Max(0, crackCount); i++)
        {
            // 每条裂纹使用独立的随机序列，裂纹数量变化时前面的裂纹走向不变
            var pathRng = new System.Random(baseSeed + i * 7919);
            var branchRng = new System.Random(baseSeed + i * 7919 + 104729);
            float angle = i * GoldenAngle + RandomRange(pathRng, -15f, 15f);

            DrawCrack(alpha, crackCenter, angle, maxLength, width, branchCount, branchDepth, pathRng, branchRng);
        }

        var pixels = new Color[alpha.Length];
        for (int p = 0; p < alpha.Length; p++)
        {
            Color c = crackColor;
            c.a = crackColor.a * alpha[p];
            pixels[p] = c;
        }

        var texture = new Texture2D(textureWidth, textureHeight, TextureFormat.RGBA32, false);
        texture.SetPixels(pixels);
        texture.Apply();
        return texture;
    }

    private void EnsureInitialized()
    {
        if (initialized)
        {
            return;
        }

        baseSeed = seed != 0 ? seed : Random.Range(1, int.MaxValue / 2);
        var rng = new System.Random(baseSeed);
        crackCenter = new Vector2(
            textureWidth * (0.5f + RandomRange(rng, -centerJitter, centerJitter)),
            textureHeight * (0.5f + RandomRange(rng, -centerJitter, centerJitter)));
        initialized = true;
    }

    /// <summary>
    /// 画一条从 start 出发的折线裂纹，并在其上递归生成分支
    /// </summary>
    private void DrawCrack(float[] alpha, Vector2 start, float angle, float maxLength, float width,
        int branchCount, int depth, System.Random pathRng, System.Random branchRng)
    {
        var points = new List<Vector2> { start };
        var angles = new List<float> { angle };
        Vector2 current = start;
        float travelled = 0f;

        while (travelled < maxLength && IsInsideTexture(current, 2f))
        {
            float segment = Mathf.Min(RandomRange(pathRng, segmentLengthRange.x, segmentLengthRange.y), maxLength - travelled);
            if (segment <= 0.01f)
            {
                break;
            }

            angle += RandomRange(pathRng, -maxBendAngle, maxBendAngle);
            float rad = angle * Mathf.Deg2Rad;
            Vector2 next = current + new Vector2(Mathf.Cos(rad), Mathf.Sin(rad)) * segment;

            // 线宽从起点到末端逐渐收窄到 40%
            float w0 = width * Mathf.Lerp(1f, 0.4f, travelled / maxLength);
            float w1 = width * Mathf.Lerp(1f, 0.4f, (travelled + segment) / maxLength);
            DrawSegment(alpha, current, next, w0, w1);

            travelled += segment;
            current = next;
            points.Add(current);
            angles.Add(angle);
        }

        if (depth <= 0 || points.Count < 3)
        {
            return;
        }

        for (int b = 0; b < branchCount; b++)
        {
            int index = branchRng.Next(1, points.Count - 1);
            float side = branchRng.NextDouble() < 0.5 ? -1f : 1f;
            float branchAngle = angles[index] + side * RandomRange(branchRng, branchAngleRange.x, branchAngleRange.y);
            float branchLength = maxLength * RandomRange(branchRng, 0.2f, 0.4f);
            float branchWidth = width * Mathf.Lerp(1f, 0.4f, (float)index / points.Count) * 0.6f;

            DrawCrack(alpha, points[index], branchAngle, branchLength, branchWidth, branchCount, depth - 1, branchRng, branchRng);
        }
    }

    /// <summary>
    /// 以圆形笔刷沿线段描边（边缘 1 像素抗锯齿），线宽从 w0 线性变到 w1
    /// </summary>
    private void DrawSegment(float[] alpha, Vector2 from, Vector2 to, float w0, float w1)
    {
        float length = (to - from).magnitude;
        int steps = Mathf.Max(1, Mathf.FloorToInt(length * 2f) + 1);

        for (int s = 0; s <= steps; s++)
        {
            float t = (float)s / steps;
            Vector2 p = from + (to - from) * t;
            float radius = Mathf.Max(0.5f, Mathf.Lerp(w0, w1, t) * 0.5f);

            int xMin = Mathf.Max(0, Mathf.FloorToInt(p.x - radius - 1f));
            int xMax = Mathf.Min(textureWidth - 1, Mathf.FloorToInt(p.x + radius + 2f));
            int yMin = Mathf.Max(0, Mathf.FloorToInt(p.y - radius - 1f));
            int yMax = Mathf.Min(textureHeight - 1, Mathf.FloorToInt(p.y + radius + 2f));

            for (int y = yMin; y <= yMax; y++)
            {
                for (int x = xMin; x <= xMax; x++)
                {
                    float dx = x + 0.5f - p.x;
                    float dy = y + 0.5f - p.y;
                    float coverage = Mathf.Clamp01(radius + 0.5f - Mathf.Sqrt(dx * dx + dy * dy));
                    int index = y * textureWidth + x;
                    if (coverage > alpha[index])
                    {
                        alpha[index] = coverage;
                    }
                }
            }
        }
    }

    private bool IsInsideTexture(Vector2 p, float margin)
    {
        return p.x >= -margin && p.y >= -margin && p.x <= textureWidth + margin && p.y <= textureHeight + margin;
    }

    private static float RandomRange(System.Random rng, float min, float max)
    {
        return min + (float)rng.NextDouble() * (max - min);
    }
}
