/* Stand-in for Unity's RectOffset: the four insets of a GUIStyle's border, margin and padding. */
namespace UnityEngine
{
    /// <summary>
    /// Four integer insets; horizontal and vertical sum opposite sides, and Remove shrinks a
    /// rectangle inward.
    /// </summary>
    public class RectOffset
    {
        public RectOffset()
        {
        }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int left { get; set; }

        public int right { get; set; }

        public int top { get; set; }

        public int bottom { get; set; }

        public int horizontal => this.left + this.right;

        public int vertical => this.top + this.bottom;

        public Rect Remove(Rect rect)
        {
            return new Rect(rect.x + this.left, rect.y + this.top, rect.width - this.horizontal, rect.height - this.vertical);
        }

        public override string ToString()
        {
            return $"RectOffset (l:{this.left} r:{this.right} t:{this.top} b:{this.bottom})";
        }
    }
}
