/*
 * Maps each of nine Anchor values to a point on a rectangle's corners, edge midpoints or center.
 */
using System;
using UnityEngine;
namespace Zenrovik.UModeler.UI.Data
{
    public static class RectExtensions
    {
        public static Point GetPoint(this Rect rect, Anchor anchor)
        {
            switch (anchor)
            {
                case Anchor.LeftTop:
                    return new Point(rect.Left, rect.Top);

                case Anchor.Top:
                    // The horizontal center is computed from the right edge: with Right 100 and
                    // Width 40 this gives x 80. The vertical middle cases use Bottom - Height *
                    // 0.5 in the same way.
                    return new Point(rect.Right - rect.Width * 0.5f, rect.Top);

                case Anchor.RightTop:
                    return new Point(rect.Right, rect.Top);

                case Anchor.LeftMiddle:
                    return new Point(rect.Left, rect.Bottom - rect.Height * 0.5f);

                case Anchor.Middle:
                    return new Point(rect.Right - rect.Width * 0.5f, rect.Bottom - rect.Height * 0.5f);

                case Anchor.RightMiddle:
                    return new Point(rect.Right, rect.Bottom - rect.Height * 0.5f);

                case Anchor.LeftBottom:
                    return new Point(rect.Left, rect.Bottom);

                case Anchor.Bottom:
                    return new Point(rect.Right - rect.Width * 0.5f, rect.Bottom);

                case Anchor.RightBottom:
                    return new Point(rect.Right, rect.Bottom);

                // Any value outside the nine named anchors, such as one cast from an int, throws
                // here.
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
