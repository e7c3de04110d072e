/*
 * A 3D vector in double precision, for the sums and cross products that lose too much in float
 * (face planes of sliver faces, ray against edge, barycentric coordinates).
 */
using System;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public struct Vector3d
    {
        public double x;
        public double y;
        public double z;

        public static Vector3d zero => new Vector3d(0, 0, 0);

        public Vector3d(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public Vector3d(Vector3 v) : this(v.x, v.y, v.z)
        {
        }

        public double sqrMagnitude => x * x + y * y + z * z;
        public double magnitude => Math.Sqrt(sqrMagnitude);

        public Vector3d normalized
        {
            get
            {
                double length = magnitude;
                return length > 1e-15 ? this / length : zero;
            }
        }

        public static double Dot(Vector3d a, Vector3d b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z;
        }

        public static Vector3d Cross(Vector3d a, Vector3d b)
        {
            return new Vector3d(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        /// <summary>
        /// The part of vector along onNormal; zero when onNormal has no length.
        /// </summary>
        public static Vector3d Project(Vector3d vector, Vector3d onNormal)
        {
            double sqrLength = onNormal.sqrMagnitude;
            return sqrLength < 1e-30 ? zero : onNormal * (Dot(vector, onNormal) / sqrLength);
        }

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3d operator *(Vector3d a, double d) => new Vector3d(a.x * d, a.y * d, a.z * d);
        public static Vector3d operator /(Vector3d a, double d) => new Vector3d(a.x / d, a.y / d, a.z / d);

        /// <summary>
        /// The dot product.
        /// </summary>
        public static double operator *(Vector3d a, Vector3d b) => Dot(a, b);

        public static explicit operator Vector3(Vector3d v) => new Vector3((float)v.x, (float)v.y, (float)v.z);
    }
}
