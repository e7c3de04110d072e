/*
 * The widths of the four sides of a frame: margins, paddings and border widths. Horizontal and
 * Vertical are the sums of the opposite sides.
 */
using System;

namespace Zenrovik.UModeler.UI.Data
{
    /// <summary>
    /// Sides are not clamped: negative widths are kept, so Horizontal and Vertical can be negative.
    /// </summary>
    public struct Thickness : IEquatable<Thickness>
    {
        /// <summary>
        /// All four sides 0.
        /// </summary>
        public static readonly Thickness Empty = default(Thickness);

        /// <summary>
        /// With a single argument, overload resolution prefers this constructor over the one with
        /// optional parameters, so Thickness(2) sets all four sides to 2 (Horizontal 4), not just
        /// Left.
        /// </summary>
        public Thickness(float uniformLength)
            : this(uniformLength, uniformLength, uniformLength, uniformLength)
        {
        }

        /// <summary>
        /// Sides come in left, top, right, bottom order and missing ones default to 0: Thickness(1,
        /// 2) is left 1, top 2, right 0, bottom 0.
        /// </summary>
        public Thickness(float left = 0, float top = 0, float right = 0, float bottom = 0)
        {
            this.Left = left;
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;
        }

        public float Left { get; set; }

        public float Top { get; set; }

        public float Right { get; set; }

        public float Bottom { get; set; }

        public float Horizontal => this.Left + this.Right;

        public float Vertical => this.Top + this.Bottom;

        public bool Equals(Thickness other)
        {
            return this.Left == other.Left && this.Top == other.Top && this.Right == other.Right && this.Bottom == other.Bottom;
        }

        public override bool Equals(object obj)
        {
            return obj is Thickness other && this.Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(this.Left, this.Top, this.Right, this.Bottom);
        }

        public override string ToString()
        {
            return $"{this.Left}, {this.Top}, {this.Right}, {this.Bottom}";
        }

        public static bool operator ==(Thickness thickness1, Thickness thickness2)
        {
            return thickness1.Equals(thickness2);
        }

        public static bool operator !=(Thickness thickness1, Thickness thickness2)
        {
            return !thickness1.Equals(thickness2);
        }

        public static Thickness operator +(Thickness thickness1, Thickness thickness2)
        {
            // Adds side by side: a uniform 1 plus a uniform 2 is a uniform 3.
            return new Thickness(thickness1.Left + thickness2.Left, thickness1.Top + thickness2.Top, thickness1.Right + thickness2.Right, thickness1.Bottom + thickness2.Bottom);
        }

        public static Thickness operator *(Thickness thickness, float scale)
        {
            return new Thickness(thickness.Left * scale, thickness.Top * scale, thickness.Right * scale, thickness.Bottom * scale);
        }

        /// <summary>
        /// The sides rounded to whole pixels, as a GUIStyle's border, margin and padding take them.
        /// </summary>
        public static implicit operator UnityEngine.RectOffset(Thickness thickness)
        {
            // RectOffset's constructor takes left, right, top, bottom, hence the reordered
            // arguments; Math.Round rounds halves to even, so 2.5 becomes 2 and 3.5 becomes 4.
            return new UnityEngine.RectOffset((int)Math.Round(thickness.Left), (int)Math.Round(thickness.Right), (int)Math.Round(thickness.Top), (int)Math.Round(thickness.Bottom));
        }

        public static implicit operator Thickness(UnityEngine.RectOffset offset)
        {
            // The int sides convert to float exactly and are passed in the Thickness order left,
            // top, right, bottom.
            return new Thickness(offset.left, offset.top, offset.right, offset.bottom);
        }
    }
}
