// Stand-in for the engine's Transform and RectTransform: the parent chain, local and world values, children.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentTransform;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        [NonSerialized] private Vector3 ownPosition = Vector3.zero;
        [NonSerialized] private Quaternion ownRotation = Quaternion.identity;
        [NonSerialized] private Vector3 ownScale = Vector3.one;
        [NonSerialized] private bool worldDirty = true;
        [NonSerialized] private Matrix4x4 worldMatrix;
        [NonSerialized] private Matrix4x4 inverseWorldMatrix;
        [NonSerialized] private bool inverseDirty = true;

        public Vector3 localPosition
        {
            get { return ownPosition; }
            set
            {
                ownPosition = value;
                Changed();
            }
        }

        public Quaternion localRotation
        {
            get { return ownRotation; }
            set
            {
                ownRotation = value;
                Changed();
            }
        }

        public Vector3 localScale
        {
            get { return ownScale; }
            set
            {
                ownScale = value;
                Changed();
            }
        }

        public Vector3 localEulerAngles
        {
            get { return ownRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get { return parentTransform == null ? ownPosition : parentTransform.TransformPoint(ownPosition); }
            set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform == null ? ownRotation : parentTransform.rotation * ownRotation; }
            set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get { return parentTransform == null ? ownScale : Vector3.Scale(parentTransform.lossyScale, ownScale); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 up
        {
            get { return rotation * Vector3.up; }
            set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
            set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
        }

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value); }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                if (worldDirty)
                {
                    Matrix4x4 local = Matrix4x4.TRS(ownPosition, ownRotation, ownScale);
                    worldMatrix = parentTransform == null ? local : parentTransform.localToWorldMatrix * local;
                    worldDirty = false;
                    inverseDirty = true;
                }
                return worldMatrix;
            }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                Matrix4x4 world = localToWorldMatrix;
                if (inverseDirty)
                {
                    inverseWorldMatrix = world.inverse;
                    inverseDirty = false;
                }
                return inverseWorldMatrix;
            }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            return localToWorldMatrix.MultiplyPoint3x4(point);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            return worldToLocalMatrix.MultiplyPoint3x4(point);
        }

        public Vector3 TransformDirection(Vector3 direction)
        {
            return rotation * direction;
        }

        public Vector3 InverseTransformDirection(Vector3 direction)
        {
            return Quaternion.Inverse(rotation) * direction;
        }

        public void SetParent(Transform newParent)
        {
            SetParent(newParent, true);
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            for (Transform t = newParent; t != null; t = t.parentTransform)
            {
                if (t == this)
                {
                    throw new InvalidOperationException("A transform cannot be its own ancestor");
                }
            }
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = newParent == null ? Vector3.one : newParent.lossyScale;
                localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
            }
            Changed();
            EngineHost.ParentChanged(this);
        }

        private void Changed()
        {
            if (worldDirty)
            {
                return;
            }
            worldDirty = true;
            foreach (Transform child in children)
            {
                child.Changed();
            }
        }

        private static float Divide(float a, float b)
        {
            return b == 0 ? a : a / b;
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        /// <summary>
        /// A root transform gives 0 here, while Unity gives its index among the scene's root
        /// objects; likewise SetSiblingIndex below does nothing for a root, where Unity reorders
        /// the roots.
        /// </summary>
        public int GetSiblingIndex()
        {
            return parentTransform == null ? 0 : parentTransform.children.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            if (parentTransform == null)
            {
                return;
            }
            List<Transform> siblings = parentTransform.children;
            siblings.Remove(this);
            siblings.Insert(Math.Clamp(index, 0, siblings.Count), this);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        /// <summary>
        /// Matches only direct children by exact name, while Unity's Find also accepts a
        /// slash-separated path to deeper children.
        /// </summary>
        public Transform Find(string childName)
        {
            foreach (Transform child in children)
            {
                if (child.name == childName)
                {
                    return child;
                }
            }
            return null;
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion turn = Quaternion.AngleAxis(angle, axis);
            position = point + turn * (position - point);
            rotation = turn * rotation;
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToArray().GetEnumerator();
        }

        internal List<T> FindInChildren<T>(bool includeInactive, bool firstOnly)
        {
            List<T> found = new List<T>();
            if (includeInactive || gameObject.activeInHierarchy)
            {
                Collect(this, includeInactive, firstOnly, found);
            }
            return found;
        }

        private static void Collect<T>(Transform node, bool includeInactive, bool firstOnly, List<T> found)
        {
            foreach (Component component in node.gameObject.components)
            {
                if (component is T t && !component.destroyed)
                {
                    found.Add(t);
                    if (firstOnly)
                    {
                        return;
                    }
                }
            }
            foreach (Transform child in node.children)
            {
                if (!includeInactive && !child.gameObject.activeSelf)
                {
                    continue;
                }
                Collect(child, includeInactive, firstOnly, found);
                if (firstOnly && found.Count > 0)
                {
                    return;
                }
            }
        }

        internal virtual void CopyLocalValues(Transform source)
        {
            ownPosition = source.ownPosition;
            ownRotation = source.ownRotation;
            ownScale = source.ownScale;
            Changed();
        }

        internal void MoveInto(Transform replacement)
        {
            replacement.CopyLocalValues(this);
            replacement.parentTransform = parentTransform;
            if (parentTransform != null)
            {
                parentTransform.children[parentTransform.children.IndexOf(this)] = replacement;
            }
            replacement.children.AddRange(children);
            foreach (Transform child in children)
            {
                child.parentTransform = replacement;
            }
            children.Clear();
            parentTransform = null;
            replacement.Changed();
        }
    }

    public class RectTransform : Transform
    {
        [NonSerialized] private Vector2 size = new Vector2(100, 100);
        [NonSerialized] private Vector2 ownPivot = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// No anchors exist here, so sizeDelta is the full size; in Unity it equals the size only
        /// when the anchors coincide.
        /// </summary>
        public Vector2 sizeDelta
        {
            get { return size; }
            set { size = value; }
        }

        public Vector2 pivot
        {
            get { return ownPivot; }
            set { ownPivot = value; }
        }

        /// <summary>
        /// This is the plain x and y of localPosition, ignoring anchors, whereas Unity measures
        /// anchoredPosition from the anchor reference point; offsetMin and offsetMax below are
        /// likewise taken around this point and not from the anchors as in Unity.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - size * ownPivot; }
            set
            {
                Vector2 change = value - offsetMin;
                size -= change;
                anchoredPosition += change * (Vector2.one - ownPivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + size * (Vector2.one - ownPivot); }
            set
            {
                Vector2 change = value - offsetMax;
                size += change;
                anchoredPosition += change * ownPivot;
            }
        }

        internal override void CopyLocalValues(Transform source)
        {
            base.CopyLocalValues(source);
            if (source is RectTransform rectSource)
            {
                size = rectSource.size;
                ownPivot = rectSource.ownPivot;
            }
        }
    }
}
