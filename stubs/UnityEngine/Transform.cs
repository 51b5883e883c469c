// Stand-in for Unity's Transform and RectTransform: the hierarchy, Find by path, local and world
// position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentValue;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        [NonSerialized] Vector3 localPositionValue = Vector3.zero;
        [NonSerialized] Quaternion localRotationValue = Quaternion.identity;
        [NonSerialized] Vector3 localScaleValue = Vector3.one;
        [NonSerialized] long version;
        static long changes;

        public Vector3 localPosition { get { return localPositionValue; } set { localPositionValue = value; version = ++changes; } }

        public Quaternion localRotation { get { return localRotationValue; } set { localRotationValue = value; version = ++changes; } }

        public Vector3 localScale { get { return localScaleValue; } set { localScaleValue = value; version = ++changes; } }

        // Changes when this transform or one above it moves, turns, scales or is put under another parent.
        internal long Stamp()
        {
            long stamp = 17;
            for (Transform t = this; t != null; t = t.parentValue) stamp = stamp * 1000003 + t.version;
            return stamp;
        }

        public Transform parent
        {
            get { return parentValue; }
            set { SetParent(value, true); }
        }

        public Transform root { get { return parentValue == null ? this : parentValue.root; } }

        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index) { return children[index]; }

        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        public Vector3 position
        {
            get { return parentValue == null ? localPosition : parentValue.TransformPoint(localPosition); }
            set { localPosition = parentValue == null ? value : parentValue.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentValue == null ? localRotation : parentValue.rotation * localRotation; }
            set { localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
        }

        public Vector3 lossyScale
        {
            // The parents' scales are multiplied axis by axis and rotations are ignored. Unity
            // derives lossyScale from the world matrix, so the two agree only where no rotated
            // parent has non-uniform scale.
            get { return parentValue == null ? localScale : Vector3.Scale(parentValue.lossyScale, localScale); }
        }

        public Vector3 right { get { return rotation * Vector3.right; } }

        public Vector3 up { get { return rotation * Vector3.up; } }

        public Vector3 forward { get { return rotation * Vector3.forward; } }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parentValue == null ? p : parentValue.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = parentValue == null ? point : parentValue.InverseTransformPoint(point);
            Vector3 q = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(Div(q.x, localScale.x), Div(q.y, localScale.y), Div(q.z, localScale.z));
        }

        public void Rotate(Vector3 eulers) { localRotation = localRotation * Quaternion.Euler(eulers.x, eulers.y, eulers.z); }

        public void SetParent(Transform newParent) { SetParent(newParent, true); }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            if (parentValue != null) parentValue.children.Remove(this);
            parentValue = newParent;
            version = ++changes;
            if (newParent != null) newParent.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = newParent == null ? Vector3.one : newParent.lossyScale;
                localScale = new Vector3(Div(worldScale.x, parentScale.x), Div(worldScale.y, parentScale.y), Div(worldScale.z, parentScale.z));
            }
            Engine.RefreshTree(gameObject);
        }

        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.children)
                    if (child.name == part && !child.destroyed) { next = child; break; }
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

        internal void TakeOver(Transform old)
        {
            GameObject go = old.gameObject;
            Attach(go);
            localPosition = old.localPosition;
            localRotation = old.localRotation;
            localScale = old.localScale;
            parentValue = old.parentValue;
            if (parentValue != null) parentValue.children[parentValue.children.IndexOf(old)] = this;
            children.AddRange(old.children);
            foreach (Transform child in children) child.parentValue = this;
            go.SetTransform(this);
        }
    }

    /// <summary>
    /// In Unity, sizeDelta is a property backed by anchors and offsets, and RectTransform carries
    /// much more layout state; here it is only a plain Vector2 field that nothing else reads,
    /// copied by CopyRect.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta;

        internal void CopyRect(RectTransform other) { sizeDelta = other.sizeDelta; }
    }
}
