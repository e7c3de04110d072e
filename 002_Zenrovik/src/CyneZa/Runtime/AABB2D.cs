/*
 * An axis-aligned rectangle in the fixed-point plane coordinates (Vector2Long) that the 2D
 * boolean works in. Reset empties it so that the first Add sets both corners.
 */
using System;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public struct AABB2D
    {
        public Vector2Long Min;
        public Vector2Long Max;
        public bool Collected;

        public void Reset()
        {
            Min = new Vector2Long(long.MaxValue, long.MaxValue);
            Max = new Vector2Long(long.MinValue, long.MinValue);
            Collected = false;
        }

        public void Add(Vector2Long pos)
        {
            if (!Collected)
            {
                Min = pos;
                Max = pos;
                Collected = true;
                return;
            }
            Min = new Vector2Long(Math.Min(Min.x, pos.x), Math.Min(Min.y, pos.y));
            Max = new Vector2Long(Math.Max(Max.x, pos.x), Math.Max(Max.y, pos.y));
        }

        public void Add(AABB2D aabb)
        {
            if (aabb.Collected)
            {
                Add(aabb.Min);
                Add(aabb.Max);
            }
        }

        /// <summary>
        /// True when the two rectangles overlap or touch.
        /// </summary>
        public bool IsIntersectRect(AABB2D other)
        {
            return Collected && other.Collected
                && Min.x <= other.Max.x && Max.x >= other.Min.x
                && Min.y <= other.Max.y && Max.y >= other.Min.y;
        }
    }
}
