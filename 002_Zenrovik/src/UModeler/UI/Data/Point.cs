/*
 * A position in the UI's coordinates: X to the right, Y downwards, as IMGUI has them.
 */
using System;

namespace Zenrovik.UModeler.UI.Data
{
    /// <summary>
    /// Compared by exact float equality on X and Y, so a point with a NaN coordinate never equals
    /// any point, itself included, while 0 and -0 compare equal.
    /// </summary>
    public struct Point : IEquatable<Point>
    {
        /// <summary>
        /// The default value, (0, 0): equal to new Point(0, 0), not a separate marker for no
        /// position.
        /// </summary>
        public static readonly Point Empty = default(Point);

        public Point(float x, float y)
        {
            this.X = x;
            this.Y = y;
        }

        public float X { get; set; }

        public float Y { get; set; }

        public bool Equals(Point other)
        {
            return this.X == other.X && this.Y == other.Y;
        }

        public override bool Equals(object obj)
        {
            return obj is Point other && this.Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(this.X, this.Y);
        }

        public override string ToString()
        {
            return $"{this.X}, {this.Y}";
        }

        public static bool operator ==(Point point1, Point point2)
        {
            return point1.Equals(point2);
        }

        public static bool operator !=(Point point1, Point point2)
        {
            return !point1.Equals(point2);
        }

        public static Point operator +(Point point1, Point point2)
        {
            return new Point(point1.X + point2.X, point1.Y + point2.Y);
        }

        public static Point operator -(Point point1, Point point2)
        {
            return new Point(point1.X - point2.X, point1.Y - point2.Y);
        }

        /// <summary>
        /// Scales both coordinates about the origin: (4, 6) * 0.5 gives (2, 3).
        /// </summary>
        public static Point operator *(Point point, float scale)
        {
            return new Point(point.X * scale, point.Y * scale);
        }

        /// <summary>
        /// Float division: a divisor of 0 gives infinities or NaN rather than throwing.
        /// </summary>
        public static Point operator /(Point point, float divisor)
        {
            return new Point(point.X / divisor, point.Y / divisor);
        }

        public static explicit operator Point(UnityEngine.Vector2 vector)
        {
            return new Point(vector.x, vector.y);
        }

        /// <summary>
        /// Implicit because both hold two floats and nothing is lost, so a Point can be passed
        /// wherever Unity expects a Vector2; the other direction needs a cast.
        /// </summary>
        public static implicit operator UnityEngine.Vector2(Point point)
        {
            return new UnityEngine.Vector2(point.X, point.Y);
        }
    }
}
