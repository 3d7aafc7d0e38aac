// Stand-in for Unity's UnityEngine.UI: ScrollRect.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // The stand-in does no scrolling physics or layout: the normalized position is a stored value
    // (0..1 per axis, 1 = top for vertical) that callers and tweens read back.
    [RequireComponent(typeof(RectTransform))]
    public partial class ScrollRect : UIBehaviour
    {
        public RectTransform content { get; set; }

        public RectTransform viewport { get; set; }

        public bool horizontal { get; set; } = true;

        public bool vertical { get; set; } = true;

        public Vector2 normalizedPosition { get; set; } = new Vector2(0f, 1f);

        public float horizontalNormalizedPosition
        {
            get => normalizedPosition.x;
            set => normalizedPosition = new Vector2(value, normalizedPosition.y);
        }

        public float verticalNormalizedPosition
        {
            get => normalizedPosition.y;
            set => normalizedPosition = new Vector2(normalizedPosition.x, value);
        }
    }
}
