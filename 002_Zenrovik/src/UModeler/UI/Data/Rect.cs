/*
 * A rectangle given by its left-top corner and its size. Adding a Thickness grows it outwards by
 * the frame's sides, subtracting one shrinks it inwards; adding a Point moves it.
 */
using System;

namespace Zenrovik.UModeler.UI.Data
{
    public struct Rect : IEquatable<Rect>
    {
        public static readonly Rect Empty = default(Rect);

        public Rect(float x, float y, float width, float height)
        {
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
        }

        public Rect(Point location, Size size)
            : this(location.X, location.Y, size.Width, size.Height)
        {
        }

        public float X { get; set; }

        public float Y { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }

        public float Left => this.X;

        public float Top => this.Y;

        public float Right => this.X + this.Width;

        public float Bottom => this.Y + this.Height;

        public Point Location => new Point(this.X, this.Y);

        public Size Size => new Size(this.Width, this.Height);

        public static Rect FromLTRB(float left, float top, float right, float bottom)
        {
            return new Rect(left, top, right - left, bottom - top);
        }

        public bool Contains(Point point)
        {
            return point.X >= this.Left && point.X < this.Right && point.Y >= this.Top && point.Y < this.Bottom;
        }

        /// <summary>
        /// The part that both rectangles cover; Empty when they don't overlap.
        /// </summary>
        public static Rect Intersect(Rect rect1, Rect rect2)
        {
            var left = Math.Max(rect1.Left, rect2.Left);
            var top = Math.Max(rect1.Top, rect2.Top);
            var right = Math.Min(rect1.Right, rect2.Right);
            var bottom = Math.Min(rect1.Bottom, rect2.Bottom);

            if (right < left || bottom < top)
            {
                return Empty;
            }

            return FromLTRB(left, top, right, bottom);
        }

        public bool Equals(Rect other)
        {
            return this.X == other.X && this.Y == other.Y && this.Width == other.Width && this.Height == other.Height;
        }

        public override bool Equals(object obj)
        {
            return obj is Rect other && this.Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(this.X, this.Y, this.Width, this.Height);
        }

        public override string ToString()
        {
            return $"{this.X}, {this.Y}, {this.Width}, {this.Height}";
        }

        public static bool operator ==(Rect rect1, Rect rect2)
        {
            return rect1.Equals(rect2);
        }

        public static bool operator !=(Rect rect1, Rect rect2)
        {
            return !rect1.Equals(rect2);
        }

        public static Rect operator +(Rect rect, Point offset)
        {
            return new Rect(rect.X + offset.X, rect.Y + offset.Y, rect.Width, rect.Height);
        }

        public static Rect operator -(Rect rect, Point offset)
        {
            return new Rect(rect.X - offset.X, rect.Y - offset.Y, rect.Width, rect.Height);
        }

        public static Rect operator +(Rect rect, Size size)
        {
            return new Rect(rect.X, rect.Y, rect.Width + size.Width, rect.Height + size.Height);
        }

        public static Rect operator +(Rect rect, Thickness thickness)
        {
            return new Rect(rect.X - thickness.Left, rect.Y - thickness.Top, rect.Width + thickness.Horizontal, rect.Height + thickness.Vertical);
        }

        public static Rect operator -(Rect rect, Thickness thickness)
        {
            return new Rect(rect.X + thickness.Left, rect.Y + thickness.Top, Math.Max(0, rect.Width - thickness.Horizontal), Math.Max(0, rect.Height - thickness.Vertical));
        }

        public static explicit operator UnityEngine.Rect(Rect rect)
        {
            return new UnityEngine.Rect(rect.X, rect.Y, rect.Width, rect.Height);
        }

        public static explicit operator Rect(UnityEngine.Rect rect)
        {
            return new Rect(rect.x, rect.y, rect.width, rect.height);
        }
    }
}
