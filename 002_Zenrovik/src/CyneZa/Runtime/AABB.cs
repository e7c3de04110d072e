/*
 * An axis-aligned bounding box grown point by point. Reset empties it (Min at +infinity, Max at
 * -infinity) so that the first Add sets both corners; Collected tells whether anything was added
 * since. UV boxes use the same type with z left at zero.
 */
using System;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public struct AABB
    {
        public Vector3 Min;
        public Vector3 Max;
        public bool Collected;

        public AABB(Vector3 min, Vector3 max)
        {
            Min = Vector3.Min(min, max);
            Max = Vector3.Max(min, max);
            Collected = true;
        }

        public void Reset()
        {
            Min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            Collected = false;
        }

        public void Add(Vector3 pos)
        {
            if (!Collected)
            {
                Min = pos;
                Max = pos;
                Collected = true;
                return;
            }
            Min = Vector3.Min(Min, pos);
            Max = Vector3.Max(Max, pos);
        }

        public void Add(AABB aabb)
        {
            if (aabb.Collected)
            {
                Add(aabb.Min);
                Add(aabb.Max);
            }
        }

        /// <summary>
        /// Grows the box on every side by the size of each component of amount.
        /// </summary>
        public void Expand(Vector3 amount)
        {
            var grow = new Vector3(Mathf.Abs(amount.x), Mathf.Abs(amount.y), Mathf.Abs(amount.z));
            Min -= grow;
            Max += grow;
        }

        public Vector3 GetCenter()
        {
            return Collected ? (Min + Max) * 0.5f : Vector3.zero;
        }

        public Vector3 GetSize()
        {
            return Collected ? Max - Min : Vector3.zero;
        }

        /// <summary>
        /// True when pos lies in the box grown by range on every side.
        /// </summary>
        public bool Contains(Vector3 pos, float range = 0f)
        {
            return Collected
                && pos.x >= Min.x - range && pos.x <= Max.x + range
                && pos.y >= Min.y - range && pos.y <= Max.y + range
                && pos.z >= Min.z - range && pos.z <= Max.z + range;
        }

        public bool IsIntersectBox(AABB other)
        {
            return Collected && other.Collected
                && Min.x <= other.Max.x && Max.x >= other.Min.x
                && Min.y <= other.Max.y && Max.y >= other.Min.y
                && Min.z <= other.Max.z && Max.z >= other.Min.z;
        }

        /// <summary>
        /// Intersects the ray with the box by the slab method; outT is the distance along the ray
        /// where it enters the box (0 when it starts inside).
        /// </summary>
        public bool Rayhit(Ray ray, out float outT)
        {
            outT = 0f;
            if (!Collected)
            {
                return false;
            }

            float tMin = 0f;
            float tMax = float.MaxValue;
            for (int axis = 0; axis < 3; axis++)
            {
                float origin = ray.origin[axis];
                float dir = ray.direction[axis];
                if (Mathf.Abs(dir) < 1e-12f)
                {
                    if (origin < Min[axis] || origin > Max[axis])
                    {
                        return false;
                    }
                    continue;
                }
                float t0 = (Min[axis] - origin) / dir;
                float t1 = (Max[axis] - origin) / dir;
                if (t0 > t1)
                {
                    float swap = t0;
                    t0 = t1;
                    t1 = swap;
                }
                tMin = Mathf.Max(tMin, t0);
                tMax = Mathf.Min(tMax, t1);
                if (tMin > tMax)
                {
                    return false;
                }
            }
            outT = tMin;
            return true;
        }
    }
}
