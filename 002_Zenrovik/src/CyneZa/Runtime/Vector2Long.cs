/*
 * Stores 2D coordinates as fixed-point longs scaled by VectorLongPrecision (10,000), rounding
 * halves away from zero, and converts implicitly to and from Unity's Vector2.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public struct Vector2Long
    {
        public long x;
        public long y;
        internal static Vector2Long zero = new Vector2Long(0, 0);
        public const double VectorLongPrecision = 10_000d;

        public Vector2Long(Vector2 vector) : this(vector.x, vector.y)
        {
        }

        /// <summary>
        /// Point64's long coordinates go to the long constructor, so they are taken as already
        /// scaled.
        /// </summary>
        public Vector2Long(UMX3rdParty.Clipper2Lib.Point64 vector) : this(vector.X, vector.Y)
        {
        }

        public Vector2Long(long x, long y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Example: 0.25 becomes 2500, and converting back to Vector2 divides by 10,000.
        /// </summary>
        public Vector2Long(double x, double y)
        {
            this.x = (long)Math.Round(x * VectorLongPrecision, MidpointRounding.AwayFromZero);
            this.y = (long)Math.Round(y * VectorLongPrecision, MidpointRounding.AwayFromZero);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator Vector2Long(Vector2 v)
            => new Vector2Long(v.x, v.y);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator Vector2(Vector2Long v)
            => new Vector2((float)(v.x / VectorLongPrecision), (float)(v.y / VectorLongPrecision));

        public static Vector2Long operator +(Vector2Long a, Vector2Long b)
            => new Vector2Long(a.x + b.x, a.y + b.y);

        public static Vector2Long operator -(Vector2Long a, Vector2Long b)
            => new Vector2Long(a.x - b.x, a.y - b.y);

        /// <summary>
        /// Dot product of the raw scaled values, so it carries the scale squared: (1,0)·(1,0) built
        /// from doubles gives 100,000,000.
        /// </summary>
        public static double operator *(Vector2Long a, Vector2Long b)
            => (a.x * b.x) + (a.y * b.y);

        /// <summary>
        /// Scales the raw values: a raw x of 3 times 0.5 rounds 1.5 up to 2, and -3 gives -2.
        /// </summary>
        public static Vector2Long operator *(Vector2Long a, double b)
            => new Vector2Long((long)Math.Round(a.x * b, MidpointRounding.AwayFromZero), (long)Math.Round(a.y * b, MidpointRounding.AwayFromZero));
    }
}
