/*
 * A width and a height. Adding a Thickness grows the size by the frame's sides, subtracting one
 * shrinks it; neither goes below zero.
 */
using System;

namespace Zenrovik.UModeler.UI.Data
{
    /// <summary>
    /// Width and Height hold any float, negatives included; only adding or subtracting a Thickness
    /// clamps the result at zero, while the constructor, * and / do not.
    /// </summary>
    public struct Size : IEquatable<Size>
    {
        public static readonly Size Empty = default(Size);

        public Size(float width, float height)
        {
            this.Width = width;
            this.Height = height;
        }

        public float Width { get; set; }

        public float Height { get; set; }

        public bool Equals(Size other)
        {
            return this.Width == other.Width && this.Height == other.Height;
        }

        public override bool Equals(object obj)
        {
            return obj is Size other && this.Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(this.Width, this.Height);
        }

        public override string ToString()
        {
            return $"{this.Width}, {this.Height}";
        }

        public static bool operator ==(Size size1, Size size2)
        {
            return size1.Equals(size2);
        }

        public static bool operator !=(Size size1, Size size2)
        {
            return !size1.Equals(size2);
        }

        public static Size operator +(Size size, Thickness thickness)
        {
            // Each axis grows by the sum of its two sides: (10, 4) plus left 2, right 3, top 1,
            // bottom 1 gives (15, 6); a negative thickness can shrink it, but never below 0.
            return new Size(Math.Max(0, size.Width + thickness.Horizontal), Math.Max(0, size.Height + thickness.Vertical));
        }

        public static Size operator -(Size size, Thickness thickness)
        {
            // Each axis shrinks by its two sides and stops at 0: (10, 4) minus a uniform 3 gives
            // (4, 0), since 4 - 6 would be -2.
            return new Size(Math.Max(0, size.Width - thickness.Horizontal), Math.Max(0, size.Height - thickness.Vertical));
        }

        public static Size operator *(Size size, float scale)
        {
            return new Size(size.Width * scale, size.Height * scale);
        }

        /// <summary>
        /// A scale of 0 yields infinite or NaN sizes rather than an exception.
        /// </summary>
        public static Size operator /(Size size, float scale)
        {
            return new Size(size.Width / scale, size.Height / scale);
        }

        /// <summary>
        /// Maps x to Width and y to Height.
        /// </summary>
        public static implicit operator Size(UnityEngine.Vector2 vector)
        {
            return new Size(vector.x, vector.y);
        }
    }
}
