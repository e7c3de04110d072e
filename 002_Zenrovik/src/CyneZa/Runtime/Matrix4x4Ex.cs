/*
 * Bundles two Matrix4x4 values, m and inv_m, in one struct.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public struct Matrix4x4Ex
    {
        public Matrix4x4 m;
        public Matrix4x4 inv_m;
    }
}
