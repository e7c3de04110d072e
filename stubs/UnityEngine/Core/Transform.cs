/* Stand-in for Unity's Transform: local position, rotation and scale under a parent, the world values and matrices
 * computed from them, and the children in sibling order. */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        [NonSerialized] internal readonly List<Transform> m_Children = new List<Transform>();
        [NonSerialized] private Transform m_Parent;
        private Vector3 m_LocalPosition = Vector3.zero;
        private Quaternion m_LocalRotation = Quaternion.identity;
        private Vector3 m_LocalScale = Vector3.one;

        protected internal Transform()
        {
        }

        /// <summary>Set whenever this transform or one of its parents moves; code clears it.</summary>
        public bool hasChanged { get; set; } = true;

        public Vector3 localPosition
        {
            get => m_LocalPosition;
            set { m_LocalPosition = value; MarkChanged(); }
        }

        public Quaternion localRotation
        {
            get => m_LocalRotation;
            set { m_LocalRotation = value; MarkChanged(); }
        }

        public Vector3 localScale
        {
            get => m_LocalScale;
            set { m_LocalScale = value; MarkChanged(); }
        }

        public Vector3 position
        {
            get => m_Parent == null ? m_LocalPosition : m_Parent.localToWorldMatrix.MultiplyPoint3x4(m_LocalPosition);
            set => localPosition = m_Parent == null ? value : m_Parent.worldToLocalMatrix.MultiplyPoint3x4(value);
        }

        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        /// <summary>The world scale, read off the world matrix with the world rotation taken out, as Unity approximates it.</summary>
        public Vector3 lossyScale
        {
            get
            {
                if (m_Parent == null)
                    return m_LocalScale;
                Matrix4x4 m = Matrix4x4.Rotate(Quaternion.Inverse(rotation)) * localToWorldMatrix;
                return new Vector3(m.m00, m.m11, m.m22);
            }
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
                return m_Parent == null ? local : m_Parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 right
        {
            get => rotation * Vector3.right;
            set => rotation = Quaternion.FromToRotation(Vector3.right, value);
        }

        public Vector3 up
        {
            get => rotation * Vector3.up;
            set => rotation = Quaternion.FromToRotation(Vector3.up, value);
        }

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public Transform parent
        {
            get => m_Parent;
            set => SetParent(value, true);
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_Parent != null)
                    t = t.m_Parent;
                return t;
            }
        }

        public int childCount => m_Children.Count;

        public Transform GetChild(int index) => m_Children[index];

        public int GetSiblingIndex() => m_Parent == null ? Engine.RootIndex(gameObject) : m_Parent.m_Children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            // A root transform keeps its place here, unlike Unity, where SetSiblingIndex on a root
            // object also reorders it among the scene's root objects.
            if (m_Parent == null)
                return;
            m_Parent.m_Children.Remove(this);
            m_Parent.m_Children.Insert(Mathf.Clamp(index, 0, m_Parent.m_Children.Count), this);
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.m_Parent)
                if (t == parent)
                    return true;
            return false;
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        /// <summary>Moves this under parent (null: to the root of its scene), keeping its world placement when worldPositionStays.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == m_Parent)
                return;
            for (Transform t = parent; t != null; t = t.m_Parent)
                if (t == this)
                {
                    Debug.LogError("Cannot make a transform a child of itself or of its own children.");
                    return;
                }
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            int scene = root.gameObject.m_Scene;
            if (m_Parent != null)
                m_Parent.m_Children.Remove(this);
            m_Parent = parent;
            if (parent != null)
                parent.m_Children.Add(this);
            else
                gameObject.m_Scene = scene;
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = parent == null ? Vector3.one : parent.lossyScale;
                localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
            }
            MarkChanged();
            Lifecycle.OnActiveChanged(gameObject, wasActive);
        }

        /// <summary>Puts this under parent keeping its local values, without firing the lifecycle (Instantiate builds with it).</summary>
        internal void AttachTo(Transform parent)
        {
            // Unity's public Transform has no such method: unlike SetParent, this skips the cycle
            // check, keeps no world placement and leaves hasChanged unset on this transform and
            // its children.
            m_Parent = parent;
            parent.m_Children.Add(this);
        }

        private void MarkChanged()
        {
            hasChanged = true;
            foreach (Transform child in m_Children)
                child.MarkChanged();
        }

        private static float Divide(float a, float b) => b == 0f ? 0f : a / b;

        /// <summary>The descendant at the path of child names separated by '/', or null.</summary>
        public Transform Find(string n)
        {
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform child in current.m_Children)
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                current = next;
                if (current == null)
                    return null;
            }
            return current;
        }

        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers.x, eulers.y, eulers.z);
            if (relativeTo == Space.Self)
                localRotation = localRotation * q;
            else
                rotation = q * rotation;
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self)
                localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
            else
                rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }

        public void LookAt(Transform target)
        {
            Vector3 direction = target.position - position;
            if (direction.sqrMagnitude > 0f)
                rotation = Quaternion.LookRotation(direction, Vector3.up);
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        internal void CopyTo(Transform other)
        {
            // Unity's public Transform has no such method: other takes this transform's local
            // values, its parent, its slot at the same sibling index in that parent's children,
            // and its children, which now name other as their parent.
            other.m_LocalPosition = m_LocalPosition;
            other.m_LocalRotation = m_LocalRotation;
            other.m_LocalScale = m_LocalScale;
            other.m_Parent = m_Parent;
            other.m_Children.AddRange(m_Children);
            foreach (Transform child in m_Children)
                child.m_Parent = other;
            if (m_Parent != null)
                m_Parent.m_Children[m_Parent.m_Children.IndexOf(this)] = other;
        }

        /// <summary>Enumerates the children by index, as Unity does, so objects destroyed at the end of the frame stay in the walk.</summary>
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < m_Children.Count; i++)
                yield return m_Children[i];
        }
    }
}
