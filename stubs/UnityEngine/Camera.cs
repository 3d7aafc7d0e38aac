// Stand-in for Unity's Camera, Canvas, RenderMode and CanvasGroup.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Camera : Behaviour
    {
        private static readonly List<Camera> all = new List<Camera>();

        public Camera()
        {
            all.Add(this);
        }

        // The first enabled camera tagged MainCamera, else the first enabled camera.
        public static Camera main
        {
            // Unlike Unity, which gives null when no enabled camera is tagged MainCamera, this
            // falls back to the first enabled camera found.
            get
            {
                all.RemoveAll(c => c == null);
                Camera first = null;
                foreach (var cam in all)
                {
                    if (!cam.enabled || cam.gameObject == null || !cam.gameObject.activeInHierarchy) continue;
                    if (cam.CompareTag("MainCamera")) return cam;
                    if (first == null) first = cam;
                }
                return first;
            }
        }

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public RenderTexture targetTexture { get; set; }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;

        /// <summary>
        /// Draws nothing here, so targetTexture is never written.
        /// </summary>
        public void Render()
        {
        }

        // The camera looks along +z from its position; its rotation is not taken into account.
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfHeight = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * position.z;
            float halfWidth = halfHeight * aspect;
            Vector3 p = transform.position;
            return new Vector3(
                p.x + (position.x * 2f - 1f) * halfWidth,
                p.y + (position.y * 2f - 1f) * halfHeight,
                p.z + position.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
        }
    }

    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2
    }

    public sealed partial class Canvas : Behaviour
    {
        // Unity's default distance of a Screen Space - Camera canvas in front of its camera.
        private const float PlaneDistance = 100f;

        private static readonly List<Canvas> all = new List<Canvas>();

        static Canvas()
        {
            EngineHooks.FrameEnd += FitToCameras;
        }

        public Canvas()
        {
            all.Add(this);
        }

        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";

        public static void ForceUpdateCanvases()
        {
        }

        // As Unity does each frame: a root canvas in Screen Space - Camera mode takes the screen's
        // size in pixels, scaled to fill its camera's view at the plane distance, centred on the view.
        private static void FitToCameras()
        {
            all.RemoveAll(c => c == null);
            foreach (Canvas canvas in all)
            {
                Transform parent = canvas.transform.parent;
                Camera cam = canvas.worldCamera;
                if (canvas.renderMode != RenderMode.ScreenSpaceCamera || cam == null || !canvas.isActiveAndEnabled) continue;
                if (parent != null && parent.GetComponentInParent<Canvas>(true) != null) continue;
                Vector3 centre = cam.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, PlaneDistance));
                float scale = 2f * (cam.ViewportToWorldPoint(new Vector3(0.5f, 1f, PlaneDistance)).y - centre.y) / cam.pixelHeight;
                if (canvas.transform is RectTransform rect) rect.sizeDelta = new Vector2(cam.pixelWidth, cam.pixelHeight);
                canvas.transform.position = centre;
                canvas.transform.localScale = Transform.Divide(new Vector3(scale, scale, scale), parent != null ? parent.lossyScale : Vector3.one);
            }
        }
    }

    public sealed partial class CanvasGroup : Component
    {
        private float alphaValue = 1f;

        public float alpha
        {
            get => alphaValue;
            set => alphaValue = Mathf.Clamp01(value);
        }

        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}
