/* Stand-in for Unity's Ray2D: a 2D origin and a normalized direction. */
using System;
using MessagePack;

namespace UnityEngine
{
    [Serializable]
    [MessagePackObject]
    public struct Ray2D
    {
        [SerializeField] private Vector2 m_Origin;
        [SerializeField] private Vector2 m_Direction;

        public Ray2D(Vector2 origin, Vector2 direction)
        {
            m_Origin = origin;
            m_Direction = direction.normalized;
        }

        /// <summary>
        /// Unlike Unity's Ray2D, MessagePack serializes this stub: origin as key 0, direction as
        /// key 1.
        /// </summary>
        [Key(0)]
        public Vector2 origin
        {
            get => m_Origin;
            set => m_Origin = value;
        }

        [Key(1)]
        public Vector2 direction
        {
            get => m_Direction;
            set => m_Direction = value.normalized;
        }

        public Vector2 GetPoint(float distance) => m_Origin + m_Direction * distance;
    }
}
