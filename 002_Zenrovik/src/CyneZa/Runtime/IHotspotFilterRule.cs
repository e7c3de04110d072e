using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public interface IHotspotFilterRule
    {
        public enum Rotation
        {
            None = 0x0,
            Up = 0x01,
            Left = 0x2,
            Right = 0x4,
            Down = 0x8,
            All = 0xF,
        }

        bool Filtered(AABB aabb, Vector3[] planePos, Vector2[] planeUV, int[] outlineIndices, PlaneEx plane, ref Rotation allowRotation, ref float priorty);
        Rotation GetRotation(PlaneEx plane);
    }
}
