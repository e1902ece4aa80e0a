// Stand-in for Unity's Transform: the object hierarchy and local/world placement.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parentValue;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get { return parentValue; }
            // Keeps the world position and rotation but not the world scale, unlike Unity, whose
            // parent setter also keeps the world scale as far as it can.
            set
            {
                Vector3 pos = position;
                Quaternion rot = rotation;
                bool wasActive = gameObject.activeInHierarchy;
                if (parentValue != null)
                    parentValue.children.Remove(this);
                parentValue = value;
                if (value != null)
                    value.children.Add(this);
                position = pos;
                rotation = rot;
                Engine.ActiveChanged(gameObject, wasActive);
            }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentValue != null)
                    t = t.parentValue;
                return t;
            }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public int GetChildCount()
        {
            return children.Count;
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public Transform Find(string name)
        {
            Transform t = this;
            foreach (string part in name.Split('/'))
            {
                t = t.children.Find(c => c.gameObject.name == part);
                if (t == null)
                    return null;
            }
            return t;
        }

        public Transform FindChild(string name)
        {
            return Find(name);
        }

        /// <summary>This transform and every one below it, depth first.</summary>
        internal IEnumerable<Transform> AllInTree()
        {
            yield return this;
            foreach (Transform c in children.ToArray())
                foreach (Transform t in c.AllInTree())
                    yield return t;
        }

        private Vector3 ParentScale()
        {
            return parentValue == null ? Vector3.one : parentValue.lossyScale;
        }

        /// <summary>
        /// Multiplies the parents' scales component by component and ignores their rotation, so
        /// under a rotated, non-uniformly scaled parent this can differ from Unity's lossyScale.
        /// </summary>
        public Vector3 lossyScale
        {
            get { return Vector3.Scale(ParentScale(), localScale); }
        }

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

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public Vector3 right
        {
            get { return rotation * Vector3.right; }
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            return position + rotation * Vector3.Scale(lossyScale, p);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale;
            Vector3 q = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x == 0 ? 0 : q.x / s.x, s.y == 0 ? 0 : q.y / s.y, s.z == 0 ? 0 : q.z / s.z);
        }

        public void Translate(Vector3 translation)
        {
            position += rotation * translation;
        }

        public void Rotate(Vector3 eulerAngles)
        {
            localRotation = localRotation * Quaternion.Euler(eulerAngles);
        }

        /// <summary>
        /// worldUp is ignored in this stub, unlike Unity, which uses it as the up hint for the new
        /// rotation.
        /// </summary>
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            LookAt(worldPosition);
        }

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude > 0f)
                rotation = Quaternion.LookRotation(dir);
        }
    }
}
