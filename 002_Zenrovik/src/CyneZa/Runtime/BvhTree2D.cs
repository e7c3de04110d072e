/*
 * Two callback interfaces: one tests a target ID, the other collects IDs.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    interface IBvhIntersector
    {
        bool Intersects(int targetID);
    }

    interface IBvhIntersectionAccumulator
    {
        void Add(int id);
    }
}
