/*
 * Draws crack lines into a transparent RGBA pixel buffer and returns it as a texture or a sprite.
 * GenerateCrackSprite maps a level to crack parameters for GenerateCrackTexture, which fans the
 * main cracks evenly around the center. DrawCrack draws each crack through DrawSegment and
 * recurses into shorter, thinner branches.
 */
using UnityEngine;

/// <summary>
/// 程序化屏幕裂纹生成器：生成 1~3 级逐渐加深的裂纹 Sprite（透明底上的裂纹线），
/// 以及供碎片切割使用的裂缝掩码贴图（只看 Alpha 通道）。
/// 裂纹从画面中心均匀放射，分支在裂纹上均匀分布、左右交替伸出。
/// </summary>
public class CrackTextureGenerator : MonoBehaviour
{
    [Header("贴图设置")]
    [SerializeField] private int textureWidth = 512;
    [SerializeField] private int textureHeight = 288;
    [SerializeField] private float pixelsPerUnit = 100f;
    [SerializeField] private Color crackColor = Color.white;

    /// <summary>
    /// 生成指定等级（1~3）的裂纹 Sprite：等级越高裂纹越多、越长、越粗、分支越多
    /// </summary>
    public Sprite GenerateCrackSprite(int level)
    {
        // Level 2 example: 6 cracks, width 2, 2 branches, depth 1 and 0.55 of the half diagonal;
        // level 1 has depth 0, so it draws no branches.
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
        // 1.2 times the half diagonal is longer than the distance from center to corner, so every
        // main crack runs off the texture and is clipped.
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

        // A new Color array starts as all (0,0,0,0), so untouched pixels stay fully transparent.
        var pixels = new Color[textureWidth * textureHeight];
        // For the default 512×288 this is about 293.7 px, so level 1 cracks are about 88 px long.
        float halfDiagonal = 0.5f * Mathf.Sqrt(textureWidth * textureWidth + textureHeight * textureHeight);
        var center = new Vector2(textureWidth * 0.5f, textureHeight * 0.5f);

        for (int i = 0; i < crackCount; i++)
        {
            // Angles are spread evenly from +x; e.g. 6 cracks sit at 0, 60, … 300 degrees.
            DrawCrack(pixels, center, 360f * i / crackCount, halfDiagonal * lengthFraction, lineWidth, branchCount, branchDepth);
        }

        var texture = new Texture2D(textureWidth, textureHeight, TextureFormat.RGBA32, false);
        // pixels is row-major from the bottom row, the order SetPixels expects, and Apply uploads
        // the result.
        texture.SetPixels(pixels);
        texture.Apply();
        return texture;
    }

    /// <summary>
    /// 画一条从 start 出发的直线裂纹，并在其上递归生成分支
    /// </summary>
    private void DrawCrack(Color[] pixels, Vector2 start, float angle, float length, float width, int branchCount, int depth)
    {
        float rad = angle * Mathf.Deg2Rad;
        var direction = new Vector2(Mathf.Cos(rad), Mathf.Sin(rad));
        DrawSegment(pixels, start, start + direction * length, width);

        if (depth <= 0)
        {
            return;
        }

        for (int b = 0; b < branchCount; b++)
        {
            // Branch origins split the crack evenly; with 2 branches they sit at 1/3 and 2/3 of
            // its length.
            Vector2 origin = start + direction * (length * (b + 1) / (branchCount + 1));
            // Branches alternate +40° and -40°, and each level is 30% as long and 60% as wide as
            // its parent.
            float side = b % 2 == 0 ? 1f : -1f;
            DrawCrack(pixels, origin, angle + side * 40f, length * 0.3f, width * 0.6f, branchCount, depth - 1);
        }
    }

    /// <summary>
    /// 以圆形笔刷沿线段描边
    /// </summary>
    private void DrawSegment(Color[] pixels, Vector2 from, Vector2 to, float width)
    {
        float radius = Mathf.Max(0.5f, width * 0.5f);
        // Samples are at most half a pixel apart and always include both endpoints; e.g. a 10 px
        // segment gets steps = 21.
        int steps = Mathf.Max(1, Mathf.FloorToInt((to - from).magnitude * 2f) + 1);

        for (int s = 0; s <= steps; s++)
        {
            Vector2 p = from + (to - from) * ((float)s / steps);
            // The brush box is clamped to the texture, so parts of a crack beyond the edge draw
            // nothing.
            int xMin = Mathf.Max(0, Mathf.FloorToInt(p.x - radius));
            int xMax = Mathf.Min(textureWidth - 1, Mathf.FloorToInt(p.x + radius));
            int yMin = Mathf.Max(0, Mathf.FloorToInt(p.y - radius));
            int yMax = Mathf.Min(textureHeight - 1, Mathf.FloorToInt(p.y + radius));

            for (int y = yMin; y <= yMax; y++)
            {
                for (int x = xMin; x <= xMax; x++)
                {
                    float dx = x + 0.5f - p.x;
                    float dy = y + 0.5f - p.y;
                    // Distance is measured to pixel centers, and covered pixels are overwritten
                    // with crackColor, not blended.
                    if (dx * dx + dy * dy <= radius * radius)
                    {
                        pixels[y * textureWidth + x] = crackColor;
                    }
                }
            }
        }
    }
}
