// Stand-in for UnityEngine's Transform and RectTransform: the object hierarchy and local/world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform mParent;
        internal List<Transform> mChildren = new List<Transform>();
        internal Vector3 mLocalPos;
        internal Quaternion mLocalRot = Quaternion.identity;
        internal Vector3 mLocalScale = Vector3.one;

        internal Transform() { }

        public Transform parent { get => mParent; set => SetParent(value, true); }
        public int childCount => mChildren.Count;
        public Transform GetChild(int index) => mChildren[index];
        /// <summary>
        /// The loop runs over a copy of the children taken when it starts, so moving or removing
        /// children inside a foreach still visits each original child once. Unity's Transform
        /// enumerator reads GetChild by index as it goes, so the same loop there can skip children.
        /// </summary>
        public IEnumerator GetEnumerator() => mChildren.ToArray().GetEnumerator();

        // Direct children by name, inactive ones too; "a/b" walks down.
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.mChildren) if (c.mGo.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if ((object)p == mParent) return;
            for (var t = p; t != null; t = t.mParent) if (t == this) { Debug.LogError("SetParent: a transform can't be its own ancestor"); return; }
            Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
            EngineHost.ChangeHierarchy(mGo, () =>
            {
                mParent?.mChildren.Remove(this);
                mParent = p;
                p?.mChildren.Add(this);
            });
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                var ps = p != null ? p.lossyScale : Vector3.one;
                mLocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
        }
        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        public Vector3 localPosition { get => mLocalPos; set => mLocalPos = value; }
        public Quaternion localRotation { get => mLocalRot; set => mLocalRot = value; }
        public Vector3 localScale { get => mLocalScale; set => mLocalScale = value; }
        public Vector3 localEulerAngles { get => mLocalRot.eulerAngles; set => mLocalRot = Quaternion.Euler(value); }
        public Vector3 position
        {
            get => mParent == null ? mLocalPos : mParent.TransformPoint(mLocalPos);
            set => mLocalPos = mParent == null ? value : mParent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => mParent == null ? mLocalRot : mParent.rotation * mLocalRot;
            set => mLocalRot = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value;
        }
        public Vector3 lossyScale => mParent == null ? mLocalScale : Vector3.Scale(mParent.lossyScale, mLocalScale);

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = mLocalPos + mLocalRot * Vector3.Scale(mLocalScale, p);
            return mParent == null ? v : mParent.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (mParent != null) p = mParent.InverseTransformPoint(p);
            var v = Quaternion.Inverse(mLocalRot) * (p - mLocalPos);
            return new Vector3(Div(v.x, mLocalScale.x), Div(v.y, mLocalScale.y), Div(v.z, mLocalScale.z));
        }
    }

    // A transform for UI: anchoredPosition is the local position (anchors at the parent's centre).
    public sealed class RectTransform : Transform
    {
        internal Vector2 mSizeDelta = new Vector2(100, 100);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        public Vector3 anchoredPosition3D { get => localPosition; set => localPosition = value; }
        public Vector2 sizeDelta { get => mSizeDelta; set => mSizeDelta = value; }
        /// <summary>
        /// The rect size here is always sizeDelta, because this stub has no anchors. In Unity,
        /// sizeDelta is added to the span between the anchors, so with stretched anchors the rect
        /// is larger than sizeDelta.
        /// </summary>
        public Rect rect => new Rect(-mSizeDelta.x * pivot.x, -mSizeDelta.y * pivot.y, mSizeDelta.x, mSizeDelta.y);
    }
}
