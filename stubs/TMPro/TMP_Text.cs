// Stand-in for TextMesh Pro's TMPro: TMP_Text, TextMeshProUGUI, TMP_TextInfo, TMP_LinkInfo.
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    // There is no font or glyph layout here. Sizes follow one plain rule: every visible character
    // is half the font size wide, every line is one font size high, and rich-text tags (<...>)
    // take no room.
    public abstract partial class TMP_Text : MaskableGraphic
    {
        /// <summary>
        /// Every text in this stub is measured at 36; in TextMesh Pro the size is each text's own
        /// fontSize setting.
        /// </summary>
        private const float FontSize = 36f;
        private const float CharacterWidth = FontSize * 0.5f;
        private const float LineHeight = FontSize;

        private string textValue = string.Empty;
        private TMP_TextInfo textInfoValue;
        private string visibleText = string.Empty;

        public virtual string text
        {
            get => textValue;
            set
            {
                textValue = value ?? string.Empty;
                textInfoValue = null;
            }
        }

        public float alpha
        {
            get => color.a;
            set
            {
                var c = color;
                color = new Color(c.r, c.g, c.b, value);
            }
        }

        public TMP_TextInfo textInfo
        {
            get
            {
                if (textInfoValue == null)
                    ForceMeshUpdate();
                return textInfoValue;
            }
        }

        /// <summary>
        /// A width of 0 means no wrapping, so only '\n' and &lt;br&gt; start new lines; TextMesh
        /// Pro wraps at the rect width when word wrapping is on.
        /// </summary>
        public float preferredHeight => GetPreferredValues(textValue, 0f, 0f).y;

        public void SetText(string sourceText) => text = sourceText;

        // Re-reads the text: the visible characters and the <link> spans in textInfo.
        public void ForceMeshUpdate()
        {
            textInfoValue = new TMP_TextInfo();
            visibleText = Parse(textValue, textInfoValue);
        }

        // Width is the widest line (capped at width when width > 0, lines wrapping to fit);
        // height is the number of lines times the line height.
        public Vector2 GetPreferredValues(string sourceText, float width, float height)
        {
            string visible = Parse(sourceText ?? string.Empty, null);
            if (visible.Length == 0)
                return Vector2.zero;
            float widest = 0f;
            int lines = 0;
            foreach (string line in visible.Split('\n'))
            {
                float lineWidth = line.Length * CharacterWidth;
                widest = System.Math.Max(widest, lineWidth);
                lines += width > 0f && lineWidth > width ? (int)System.Math.Ceiling(lineWidth / width) : 1;
            }
            if (width > 0f)
                widest = System.Math.Min(widest, width);
            return new Vector2(widest, lines * LineHeight);
        }

        internal string VisibleText
        {
            get
            {
                if (textInfoValue == null)
                    ForceMeshUpdate();
                return visibleText;
            }
        }

        // Strips <...> tags and, when info is given, records each <link="id">...</link> span by
        // its visible character range.
        private static string Parse(string source, TMP_TextInfo info)
        {
            var visible = new StringBuilder();
            var links = new List<TMP_LinkInfo>();
            int openLink = -1;
            int i = 0;
            while (i < source.Length)
            {
                int close = source[i] == '<' ? source.IndexOf('>', i + 1) : -1;
                if (close < 0)
                {
                    visible.Append(source[i]);
                    i++;
                    continue;
                }
                // Any <...> is dropped here, whether or not it is a known tag; TextMesh Pro shows
                // a tag it does not recognise as plain text.
                string tag = source.Substring(i + 1, close - i - 1).Trim();
                if (tag.StartsWith("link=", System.StringComparison.OrdinalIgnoreCase))
                {
                    string id = tag.Substring(5).Trim().Trim('"', '\'');
                    links.Add(new TMP_LinkInfo(id, visible.Length));
                    openLink = links.Count - 1;
                }
                else if (tag.Equals("/link", System.StringComparison.OrdinalIgnoreCase) && openLink >= 0)
                {
                    var link = links[openLink];
                    link.linkText = visible.ToString(link.firstCharacterIndex, visible.Length - link.firstCharacterIndex);
                    links[openLink] = link;
                    openLink = -1;
                }
                else if (tag.Equals("br", System.StringComparison.OrdinalIgnoreCase))
                {
                    visible.Append('\n');
                }
                i = close + 1;
            }
            if (openLink >= 0)
            {
                var link = links[openLink];
                link.linkText = visible.ToString(link.firstCharacterIndex, visible.Length - link.firstCharacterIndex);
                links[openLink] = link;
            }
            if (info != null)
            {
                info.linkInfo = links.ToArray();
                info.linkCount = links.Count;
            }
            return visible.ToString();
        }
    }

    public partial class TextMeshProUGUI : TMP_Text
    {
    }

    public partial class TMP_TextInfo
    {
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];

        public int linkCount;
    }

    public partial struct TMP_LinkInfo
    {
        private string linkId;
        internal string linkText;
        internal int firstCharacterIndex;

        internal TMP_LinkInfo(string id, int firstCharacter)
        {
            linkId = id;
            linkText = string.Empty;
            firstCharacterIndex = firstCharacter;
        }

        internal int Length => linkText?.Length ?? 0;

        public string GetLinkID() => linkId ?? string.Empty;
    }
}
