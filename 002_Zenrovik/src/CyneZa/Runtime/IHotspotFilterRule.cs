/*
 * Hotspot filter rule: Filtered inspects a plane's bounds, points, UVs and outline, and it can
 * change the allowed rotations and a priority through ref arguments. Rotations are single bits,
 * for example Up | Down = 0x9.
 */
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

            // The same directions as turns clockwise from up.
            Degree_0 = Up,
            Degree_90 = Right,
            Degree_180 = Down,
            Degree_270 = Left,
        }

        bool Filtered(AABB aabb, Vector3[] planePos, Vector2[] planeUV, int[] outlineIndices, PlaneEx plane, ref Rotation allowRotation, ref float priorty);
        Rotation GetRotation(PlaneEx plane);
    }
}
