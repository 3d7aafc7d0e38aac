// Stand-in for Unity's RectTransformUtility.
namespace UnityEngine
{
    // Plain maths: with no camera, screen pixels are world units (a screen-space overlay canvas);
    // with a camera, the screen point is taken at the rect's depth through Camera.ScreenToWorldPoint
    // (the camera looks along +z). Rect rotation is not taken into account.
    public static partial class RectTransformUtility
    {
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            float depth = rect.position.z;
            worldPoint = cam == null
                ? new Vector3(screenPoint.x, screenPoint.y, depth)
                : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, depth - cam.transform.position.z));
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 world);
            Vector3 offset = world - rect.position;
            Vector3 scale = rect.lossyScale;
            localPoint = new Vector2(
                scale.x != 0f ? offset.x / scale.x : 0f,
                scale.y != 0f ? offset.y / scale.y : 0f);
            return true;
        }

        // Inverts Camera.ScreenToWorldPoint at the point's depth: that mapping is linear in the
        // screen coordinates, so two probe points give its origin and scale.
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null)
                return new Vector2(worldPoint.x, worldPoint.y);
            float depth = worldPoint.z - cam.transform.position.z;
            Vector3 origin = cam.ScreenToWorldPoint(new Vector3(0f, 0f, depth));
            Vector3 unitX = cam.ScreenToWorldPoint(new Vector3(1f, 0f, depth)) - origin;
            Vector3 unitY = cam.ScreenToWorldPoint(new Vector3(0f, 1f, depth)) - origin;
            return new Vector2(
                unitX.x != 0f ? (worldPoint.x - origin.x) / unitX.x : 0f,
                unitY.y != 0f ? (worldPoint.y - origin.y) / unitY.y : 0f);
        }
    }
}
