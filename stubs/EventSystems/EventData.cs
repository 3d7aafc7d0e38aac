// Stand-in for Unity's UnityEngine.EventSystems: BaseEventData, PointerEventData, RaycastResult.
namespace UnityEngine.EventSystems
{
    public partial class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public partial class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }

        public InputButton button { get; set; }

        public RaycastResult pointerCurrentRaycast { get; set; }

        // Unity derives this from the raycaster that found the press; a stand-in has no raycaster,
        // so whoever builds the event sets it (null means a screen-space overlay canvas).
        public Camera pressEventCamera { get; set; }
    }

    public partial struct RaycastResult
    {
        public GameObject gameObject { get; set; }
    }
}
