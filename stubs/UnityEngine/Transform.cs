// Stand-in for the Unity engine: Transform, the hierarchy and local/world positions.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform() { }

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get { return parentT; } set { SetParent(value); } }

        // Keeps the world position, rotation and scale unless told otherwise.
        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            if (!ReferenceEquals(parentT, null)) parentT.children.Remove(this);
            parentT = p;
            if (!ReferenceEquals(p, null)) p.children.Add(this);
            if (worldPositionStays) {
                position = pos;
                rotation = rot;
                localScale = ReferenceEquals(p, null) ? scale : Div(scale, p.lossyScale);
            }
            Engine.Refresh(gameObject);
        }

        public Transform root { get { return ReferenceEquals(parentT, null) ? this : parentT.root; } }

        public Vector3 lossyScale { get { return ReferenceEquals(parentT, null) ? localScale : Vector3.Scale(parentT.lossyScale, localScale); } }

        public Vector3 TransformPoint(Vector3 p)
        {
            var l = localPosition + localRotation * Vector3.Scale(localScale, p);
            return ReferenceEquals(parentT, null) ? l : parentT.TransformPoint(l);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var l = ReferenceEquals(parentT, null) ? p : parentT.InverseTransformPoint(p);
            return Div(Quaternion.Inverse(localRotation) * (l - localPosition), localScale);
        }

        public Vector3 position
        {
            get { return ReferenceEquals(parentT, null) ? localPosition : parentT.TransformPoint(localPosition); }
            set { localPosition = ReferenceEquals(parentT, null) ? value : parentT.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return ReferenceEquals(parentT, null) ? localRotation : parentT.rotation * localRotation; }
            set { localRotation = ReferenceEquals(parentT, null) ? value : Quaternion.Inverse(parentT.rotation) * value; }
        }

        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

        public void Rotate(Vector3 eulers) { localRotation = Quaternion.Normalize(localRotation * Quaternion.Euler(eulers)); }

        static Vector3 Div(Vector3 a, Vector3 b) { return new Vector3(a.x / b.x, a.y / b.y, a.z / b.z); }
    }
}
