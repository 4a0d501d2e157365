// Part of the Unity engine stand-in: Transform, the object tree with local and world position,
// rotation and scale (world values computed through the parent chain). On a placeholder, Find makes
// a child that is asked for by name or path.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        Vector3 pos, scale = Vector3.one;
        Quaternion rot = Quaternion.identity;

        internal Transform(GameObject owner) { gameObject = owner; }

        public Vector3 localPosition { get => pos; set => pos = value; }
        public Quaternion localRotation { get => rot; set => rot = value; }
        public Vector3 localScale { get => scale; set => scale = value; }
        public Vector3 position
        {
            get => parentT == null ? pos : parentT.TransformPoint(pos);
            set => pos = parentT == null ? value : parentT.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentT == null ? rot : parentT.rotation * rot;
            set => rot = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentT == null ? scale : Vector3.Scale(parentT.lossyScale, scale);
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = pos + rot * Vector3.Scale(scale, p);
            return parentT == null ? v : parentT.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentT != null) p = parentT.InverseTransformPoint(p);
            return Divide(Quaternion.Inverse(rot) * (p - pos), scale);
        }
        // The affine map of InverseTransformPoint, as columns: the images of the axes and of the origin.
        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                Vector3 o = InverseTransformPoint(Vector3.zero);
                return new Matrix4x4(InverseTransformPoint(Vector3.right) - o, InverseTransformPoint(Vector3.up) - o, InverseTransformPoint(Vector3.forward) - o, o);
            }
        }
        static Vector3 Divide(Vector3 a, Vector3 b) => new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);

        public void LookAt(Transform target) => LookAt(target.position);
        public void LookAt(Vector3 worldPosition)
        {
            Vector3 d = worldPosition - position;
            if (d.sqrMagnitude > 1e-10f) rotation = Quaternion.LookRotation(d, Vector3.up);
        }
        public void Rotate(Vector3 eulerAngles) => rot = rot * Quaternion.Euler(eulerAngles);
        public void Rotate(float x, float y, float z) => rot = rot * Quaternion.Euler(x, y, z);
        public void Rotate(Vector3 axis, float angle) => rot = rot * Quaternion.AngleAxis(angle, axis);

        // Setting the parent keeps the world position, rotation and scale, as in Unity.
        public Transform parent { get => parentT; set => SetParent(value, true); }
        internal void SetParentRaw(Transform p) => SetParent(p, false, false);
        internal void SetParent(Transform p, bool worldPositionStays, bool refresh = true)
        {
            if (!p) p = null;
            if (p == (object)parentT) return;
            for (Transform a = p; a != null; a = a.parentT) if (a == (object)this) return;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (worldPositionStays) { position = wp; rotation = wr; scale = p == null ? ws : Divide(ws, p.lossyScale); }
            if (refresh) EngineLoop.Refresh(gameObject);
        }
        public Transform root { get { Transform t = this; while (t.parentT != null) t = t.parentT; return t; } }
        public int childCount => children.Count;
        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException here, whereas Unity
        /// throws its own exception for a child out of bounds.
        /// </summary>
        public Transform GetChild(int index) => children[index];
        public void DetachChildren() { foreach (Transform c in children.ToArray()) c.parent = null; }
        public IEnumerator GetEnumerator() { for (int i = 0; i < children.Count; i++) yield return children[i]; }
        internal IEnumerable<Transform> Tree() => new[] { this }.Concat(children.ToArray().SelectMany(c => c.Tree()));

        // Direct children by name, "a/b/c" by path; a placeholder makes the missing part on asking.
        public Transform Find(string name)
        {
            Transform t = this;
            foreach (string part in name.Split('/'))
            {
                Transform next = t.children.FirstOrDefault(c => c.name == part);
                if (next == null && t.gameObject.placeholder >= 0) next = Placeholders.Child(t, part);
                if (next == null) return null;
                t = next;
            }
            return t;
        }
        public Transform FindChild(string name) => Find(name);
    }

    // A 4x4 matrix, as Transform gives it for an affine map.
    public struct Matrix4x4
    {
        public float m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;
        internal Matrix4x4(Vector3 c0, Vector3 c1, Vector3 c2, Vector3 c3)
        {
            m00 = c0.x; m10 = c0.y; m20 = c0.z; m30 = 0f;
            m01 = c1.x; m11 = c1.y; m21 = c1.z; m31 = 0f;
            m02 = c2.x; m12 = c2.y; m22 = c2.z; m32 = 0f;
            m03 = c3.x; m13 = c3.y; m23 = c3.z; m33 = 1f;
        }
    }
}
