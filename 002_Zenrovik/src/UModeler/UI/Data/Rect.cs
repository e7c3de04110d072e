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

        public Point Location
        {
            get => new Point(this.X, this.Y);
            set
            {
                this.X = value.X;
                this.Y = value.Y;
            }
        }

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
        /// True when the other rectangle lies wholly inside this one.
        /// </summary>
        public bool Contains(Rect rect)
        {
            return rect.Left >= this.Left && rect.Top >= this.Top && rect.Right <= this.Right && rect.Bottom <= this.Bottom;
        }

        /// <summary>
        /// True when the point lies in the outer rectangle but not in the inner one: on the frame
        /// between them.
        /// </summary>
        public static bool Contains(Rect outerRect, Rect innerRect, Point point)
        {
            return outerRect.Contains(point) && !innerRect.Contains(point);
        }

        /// <summary>
        /// The part that both rectangles cover; Empty when they don't overlap.
        /// </summary>
        public Rect Intersect(Rect rect)
        {
            var left = Math.Max(this.Left, rect.Left);
            var top = Math.Max(this.Top, rect.Top);
            var right = Math.Min(this.Right, rect.Right);
            var bottom = Math.Min(this.Bottom, rect.Bottom);

            if (right < left || bottom < top)
            {
                return Empty;
            }

            return FromLTRB(left, top, right, bottom);
        }

        /// <summary>
        /// The smallest rectangle that covers both. An inverted rectangle, such as
        /// FromLTRB(+inf, +inf, -inf, -inf), covers nothing: the union is the other one.
        /// </summary>
        public Rect Union(Rect rect)
        {
            if (!(this.Width >= 0 && this.Height >= 0))
            {
                return rect;
            }
            if (!(rect.Width >= 0 && rect.Height >= 0))
            {
                return this;
            }
            return FromLTRB(Math.Min(this.Left, rect.Left), Math.Min(this.Top, rect.Top), Math.Max(this.Right, rect.Right), Math.Max(this.Bottom, rect.Bottom));
        }

        /// <summary>
        /// This rectangle moved the least so that it lies inside the container; one larger than the
        /// container keeps to the container's left or top.
        /// </summary>
        public Rect PutIn(Rect container)
        {
            var x = Math.Max(Math.Min(this.X, container.Right - this.Width), container.Left);
            var y = Math.Max(Math.Min(this.Y, container.Bottom - this.Height), container.Top);
            return new Rect(x, y, this.Width, this.Height);
        }

        /// <summary>
        /// A rectangle of the given size centred in this one.
        /// </summary>
        public Rect Arrange(Size size)
        {
            return new Rect(this.X + (this.Width - size.Width) * 0.5f, this.Y + (this.Height - size.Height) * 0.5f, size.Width, size.Height);
        }

        /// <summary>
        /// The largest rectangle with the proportions of the size that fits in this one, centred.
        /// </summary>
        public Rect Uniform(Size size)
        {
            return this.Arrange(size * Math.Min(this.Width / size.Width, this.Height / size.Height));
        }

        /// <summary>
        /// The smallest rectangle with the proportions of the size that covers this one, centred.
        /// </summary>
        public Rect UniformToFill(Size size)
        {
            return this.Arrange(size * Math.Max(this.Width / size.Width, this.Height / size.Height));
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

        public static Rect operator *(Rect rect, float scale)
        {
            return new Rect(rect.X * scale, rect.Y * scale, rect.Width * scale, rect.Height * scale);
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

        public static implicit operator UnityEngine.Rect(Rect rect)
        {
            return new UnityEngine.Rect(rect.X, rect.Y, rect.Width, rect.Height);
        }

        public static explicit operator Rect(UnityEngine.Rect rect)
        {
            return new Rect(rect.x, rect.y, rect.width, rect.height);
        }
    }
}
