/*
 * Classifies a point in a resize border as one of eight edge or corner directions by comparing it
 * with the inner rectangle's sides. Points for which Rect.Contains fails yield None.
 */
using Zenrovik.UModeler.UI.Data;

namespace Zenrovik.UModeler.UI
{
    public static class ResizeUtility
    {
        public static ResizeFlags GetResizeType(Rect rect, Thickness thickness, Point point)
        {
            var outer = rect;
            // Convenience overload in which the inner rectangle is the outer one minus the
            // thickness.
            var inner = outer - thickness;
            return GetResizeType(outer, inner, point);
        }

        public static ResizeFlags GetResizeType(Rect outerRect, Rect innerRect, Point point)
        {
            if (Rect.Contains(outerRect, innerRect, point) == false)
                return ResizeFlags.None;


            // Rows are checked first, then columns. With inner Left 8, Top 8, Right 92, Bottom 92,
            // point (95, 2) gives RightTop and (3, 50) gives Left. Comparisons with Left and Top
            // are strict, while Right and Bottom use >=, so those edges themselves count as
            // border.
            if (point.Y < innerRect.Top)
            {
                if (point.X < innerRect.Left)
                    return ResizeFlags.LeftTop; //좌상단

                if (point.X >= innerRect.Right)
                    return ResizeFlags.RightTop; //우상단

                return ResizeFlags.Top; //상단
            }
            else if (point.Y >= innerRect.Bottom)
            {
                if (point.X < innerRect.Left)
                    return ResizeFlags.LeftBottom; //좌하단

                if (point.X >= innerRect.Right)
                    return ResizeFlags.RightBottom; //우하단

                return ResizeFlags.Bottom; //하단
            }
            else
            {
                if (point.X < innerRect.Left)
                    return ResizeFlags.Left; //좌

                if (point.X >= innerRect.Right)
                    return ResizeFlags.Right; //우

                throw new System.NotImplementedException();
            }
        }
    }
}
