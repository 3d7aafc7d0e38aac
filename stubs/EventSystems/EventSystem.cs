// Stand-in for Unity's UnityEngine.EventSystems: EventSystem.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public partial class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> enabledSystems = new List<EventSystem>();

        // The earliest-enabled EventSystem that is still enabled (and not destroyed), or null.
        public static EventSystem current
        {
            get
            {
                enabledSystems.RemoveAll(system => system == null);
                return enabledSystems.Count > 0 ? enabledSystems[0] : null;
            }
        }

        public GameObject currentSelectedGameObject { get; private set; }

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        // No raycasters exist in the stand-in, so the pointer is never over UI.
        public bool IsPointerOverGameObject() => false;

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!enabledSystems.Contains(this))
                enabledSystems.Add(this);
        }

        protected override void OnDisable()
        {
            enabledSystems.Remove(this);
            base.OnDisable();
        }
    }
}
