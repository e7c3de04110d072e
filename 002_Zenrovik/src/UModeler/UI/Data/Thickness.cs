/*
 * The widths of the four sides of a frame: margins, paddings and border widths. Horizontal and
 * Vertical are the sums of the opposite sides.
 */
using System;

namespace Zenrovik.UModeler.UI.Data
{
    public struct Thickness : IEquatable<Thickness>
    {
        public static readonly Thickness Empty = default(Thickness);

        public Thickness(float uniformLength)
            : this(uniformLength, uniformLength, uniformLength, uniformLength)
        {
        }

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
    }
}
