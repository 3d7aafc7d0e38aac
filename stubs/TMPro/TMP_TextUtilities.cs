// Stand-in for TextMesh Pro's TMPro: TMP_TextUtilities.
using UnityEngine;

namespace TMPro
{
    public static partial class TMP_TextUtilities
    {
        // With no glyph layout, the visible text is laid over the text's rect like this: its lines
        // (split at '\n') share the rect height equally, top line first; every character is
        // rect.width / (length of the longest line) wide, starting at the left edge. The point
        // (a screen position, converted with the camera as RectTransformUtility does) picks one
        // character; the result is the index in textInfo.linkInfo of the link holding that
        // character, or -1 when the point is outside the rect, past a line's end, or on no link.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            RectTransform rectTransform = text != null ? text.rectTransform : null;
            if (rectTransform == null)
                return -1;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, position, camera, out Vector2 local))
                return -1;
            Rect rect = rectTransform.rect;
            if (rect.width <= 0f || rect.height <= 0f || !rect.Contains(local))
                return -1;

            string[] lines = text.VisibleText.Split('\n');
            int longest = 0;
            foreach (string line in lines)
                longest = System.Math.Max(longest, line.Length);
            if (longest == 0)
                return -1;

            int lineIndex = System.Math.Min(lines.Length - 1, (int)((rect.yMax - local.y) / (rect.height / lines.Length)));
            int column = (int)((local.x - rect.xMin) / (rect.width / longest));
            if (column >= lines[lineIndex].Length)
                return -1;
            int characterIndex = column;
            for (int i = 0; i < lineIndex; i++)
                characterIndex += lines[i].Length + 1;

            TMP_TextInfo info = text.textInfo;
            for (int i = 0; i < info.linkCount; i++)
            {
                TMP_LinkInfo link = info.linkInfo[i];
                if (characterIndex >= link.firstCharacterIndex && characterIndex < link.firstCharacterIndex + link.Length)
                    return i;
            }
            return -1;
        }
    }
}
