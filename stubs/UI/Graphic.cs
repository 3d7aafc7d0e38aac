// Stand-in for Unity's UnityEngine.UI: Graphic, MaskableGraphic, Image.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract partial class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;

        public virtual bool raycastTarget { get; set; } = true;

        public virtual Material material { get; set; }

        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract partial class MaskableGraphic : Graphic
    {
        public bool maskable { get; set; } = true;
    }

    public partial class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }

        // Sizes the rect to the sprite's pixel size (one sprite pixel per canvas unit).
        public void SetNativeSize()
        {
            if (sprite == null || rectTransform == null)
                return;
            rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        }
    }
}
