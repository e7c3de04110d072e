/* Stand-in for Unity's Plane: a normal and a distance from the origin, with ray casts and side tests. */
using System;
using System.Globalization;
using MessagePack;

namespace UnityEngine
{
    /// <summary>
    /// Stores a normal and signed distance: normal (0,1,0) through (0,2,0) gives distance -2, so
    /// (0,5,0) lies 3 away; Raycast reports only hits ahead of the ray.
    /// </summary>
    [Serializable]
    [MessagePackObject]
    public struct Plane
    {
        [SerializeField] private Vector3 m_Normal;
        [SerializeField] private float m_Distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            m_Normal = Vector3.Normalize(inNormal);
            m_Distance = -Vector3.Dot(m_Normal, inPoint);
        }

        public Plane(Vector3 inNormal, float d)
        {
            m_Normal = Vector3.Normalize(inNormal);
            m_Distance = d;
        }

        [Key(0)]
        public Vector3 normal
        {
            get => m_Normal;
            set => m_Normal = value;
        }

        [Key(1)]
        public float distance
        {
            get => m_Distance;
            set => m_Distance = value;
        }

        public void Flip()
        {
            m_Normal = -m_Normal;
            m_Distance = -m_Distance;
        }

        public float GetDistanceToPoint(Vector3 point) => Vector3.Dot(m_Normal, point) + m_Distance;

        public bool Raycast(Ray ray, out float enter)
        {
            float vdot = Vector3.Dot(ray.direction, m_Normal);
            float ndot = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
            if (Mathf.Approximately(vdot, 0f))
            {
                enter = 0f;
                return false;
            }
            enter = ndot / vdot;
            return enter > 0f;
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "(normal:{0}, distance:{1:F2})", m_Normal, m_Distance);
    }
}
