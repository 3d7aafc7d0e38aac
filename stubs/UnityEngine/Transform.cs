// Stand-in for Unity's Transform and RectTransform.
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        private readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Vector3 localPosition { get; set; } = Vector3.zero;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        internal List<Transform> ChildList => children;

        // ---- hierarchy ----

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value, true);
        }

        public int childCount => children.Count;

        /// <summary>
        /// An index out of range throws List's ArgumentOutOfRangeException in this stub, where
        /// Unity throws a UnityException.
        /// </summary>
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, parentTransform)) return;
            for (Transform t = parent; t != null; t = t.parentTransform)
            {
                if (t == this)
                {
                    Debug.LogError("Cannot make a transform a child of itself or of its own children.");
                    return;
                }
            }
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            Transform oldParent = parentTransform;

            SetParentSilently(parent);
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                localScale = parent == null ? worldScale : Divide(worldScale, parent.lossyScale);
            }

            bool nowActive = gameObject.activeInHierarchy;
            if (oldParent != null) Engine.ChildrenChanged(oldParent);
            if (parent != null) Engine.ChildrenChanged(parent);
            if (wasActive && !nowActive) Engine.Deactivate(gameObject);
            else if (!wasActive && nowActive) Engine.Activate(gameObject);
        }

        // Moves this transform under parent (null: to its scene's roots) with no maths or messages.
        internal void SetParentSilently(Transform parent)
        {
            SceneData scene = SceneManager.DataOf(gameObject.scene);
            if (parentTransform != null) parentTransform.children.Remove(this);
            else scene?.roots.Remove(gameObject);
            parentTransform = parent;
            if (parent != null) parent.children.Add(this);
            else SceneManager.AddRoot(gameObject, scene);
        }

        // Used when a RectTransform replaces this transform on its GameObject.
        internal void TakeOver(Transform old)
        {
            CopyLocalFrom(old);
            parentTransform = old.parentTransform;
            if (parentTransform != null) parentTransform.children[parentTransform.children.IndexOf(old)] = this;
            foreach (Transform child in old.children)
            {
                child.parentTransform = this;
                children.Add(child);
            }
            old.children.Clear();
        }

        internal void CopyLocalFrom(Transform other)
        {
            localPosition = other.localPosition;
            localRotation = other.localRotation;
            localScale = other.localScale;
        }

        public int GetSiblingIndex()
        {
            if (parentTransform != null) return parentTransform.children.IndexOf(this);
            return SceneManager.DataOf(gameObject.scene)?.roots.IndexOf(gameObject) ?? 0;
        }

        public void SetSiblingIndex(int index)
        {
            if (parentTransform != null)
            {
                var list = parentTransform.children;
                list.Remove(this);
                list.Insert(System.Math.Clamp(index, 0, list.Count), this);
                Engine.ChildrenChanged(parentTransform);
            }
            else if (SceneManager.DataOf(gameObject.scene) is SceneData scene)
            {
                scene.roots.Remove(gameObject);
                scene.roots.Insert(System.Math.Clamp(index, 0, scene.roots.Count), gameObject);
            }
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (Transform child in current.children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++) yield return children[i];
        }

        // ---- world space ----

        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        /// <summary>
        /// Scales multiply per axis and ignore rotation in this stub, while Unity derives
        /// lossyScale from the world matrix, so the two differ under rotated, unevenly scaled
        /// parents.
        /// </summary>
        public Vector3 lossyScale =>
            parentTransform == null ? localScale : Multiply(parentTransform.lossyScale, localScale);

        public Vector3 TransformPoint(Vector3 point)
        {
            for (Transform t = this; t != null; t = t.parentTransform)
                point = t.localRotation * Multiply(t.localScale, point) + t.localPosition;
            return point;
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var chain = new List<Transform>();
            for (Transform t = this; t != null; t = t.parentTransform) chain.Add(t);
            for (int i = chain.Count - 1; i >= 0; i--)
            {
                Transform t = chain[i];
                point = Divide(Quaternion.Inverse(t.localRotation) * (point - t.localPosition), t.localScale);
            }
            return point;
        }

        public Vector3 TransformVector(Vector3 vector)
        {
            for (Transform t = this; t != null; t = t.parentTransform)
                vector = t.localRotation * Multiply(t.localScale, vector);
            return vector;
        }

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = localRotation * q;
            else rotation = q * rotation;
        }

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self) =>
            Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);

        private static Vector3 Multiply(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        internal static Vector3 Divide(Vector3 a, Vector3 b) => new Vector3(
            b.x == 0f ? 0f : a.x / b.x,
            b.y == 0f ? 0f : a.y / b.y,
            b.z == 0f ? 0f : a.z / b.z);
    }

    public sealed partial class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1,
        }

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        private Rect ParentRect => parent is RectTransform p ? p.rect : default;

        public Rect rect
        {
            get
            {
                Rect pr = ParentRect;
                float w = sizeDelta.x + pr.width * (anchorMax.x - anchorMin.x);
                float h = sizeDelta.y + pr.height * (anchorMax.y - anchorMin.y);
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }

        // Where anchoredPosition (0,0) lies in the parent's local space.
        private Vector2 AnchorReference
        {
            get
            {
                Rect pr = ParentRect;
                float ax = anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x;
                float ay = anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y;
                return new Vector2(pr.x + pr.width * ax, pr.y + pr.height * ay);
            }
        }

        public Vector2 anchoredPosition
        {
            get
            {
                Vector2 r = AnchorReference;
                return new Vector2(localPosition.x - r.x, localPosition.y - r.y);
            }
            set
            {
                Vector2 r = AnchorReference;
                localPosition = new Vector3(value.x + r.x, value.y + r.y, localPosition.z);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Rect pr = ParentRect;
            Vector2 s = sizeDelta;
            if (axis == Axis.Horizontal) s.x = size - pr.width * (anchorMax.x - anchorMin.x);
            else s.y = size - pr.height * (anchorMax.y - anchorMin.y);
            sizeDelta = s;
        }

        internal void CopyRectFrom(RectTransform other)
        {
            anchorMin = other.anchorMin;
            anchorMax = other.anchorMax;
            pivot = other.pivot;
            sizeDelta = other.sizeDelta;
        }
    }
}
