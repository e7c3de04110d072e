/*
 * Returns a rect of a given content size, placed so that one anchor point of it lands on an anchor
 * point of a target rect. The first switch moves the target's origin to the requested target
 * anchor. The second switch pulls that point back by the content's own anchor offset.
 */
namespace Zenrovik.UModeler.UI
{
    using Data;

    public static class AnchorUtility
    {
        /// <summary>
        /// Example: with target (0,0,200,100), targetAnchor Bottom moves the point to (100,100).
        /// Anchor Top with content 40x20 then subtracts 20 from X, giving (80,100,40,20), centred
        /// just below the target. LeftTop, and any value without a case, adds no shift.
        /// </summary>
        public static Rect GetRect(Rect targetRect, Anchor targetAnchor, Anchor anchor, Size contentSize)
        {
            switch (targetAnchor)
            {
                case Anchor.Top:
                {
                    targetRect.X += targetRect.Width * 0.5f;
                    break;
                }

                case Anchor.RightTop:
                {
                    targetRect.X += targetRect.Width;
                    break;
                }

                case Anchor.LeftMiddle:
                {
                    targetRect.Y += targetRect.Height * 0.5f;
                    break;
                }

                case Anchor.Middle:
                {
                    targetRect.X += targetRect.Width * 0.5f;
                    targetRect.Y += targetRect.Height * 0.5f;
                    break;
                }

                case Anchor.RightMiddle:
                {
                    targetRect.X += targetRect.Width;
                    targetRect.Y += targetRect.Height * 0.5f;
                    break;
                }

                case Anchor.LeftBottom:
                {
                    targetRect.Y += targetRect.Height;
                    break;
                }

                case Anchor.Bottom:
                {
                    targetRect.X += targetRect.Width * 0.5f;
                    targetRect.Y += targetRect.Height;
                    break;
                }

                case Anchor.RightBottom:
                {
                    targetRect.X += targetRect.Width;
                    targetRect.Y += targetRect.Height;
                    break;
                }

                case Anchor.LeftTop:
                {
                    break;
                }
            }

            // Each case subtracts the share of the content size that matches its anchor: half for
            // a centre position, the whole width or height for a right or bottom one.
            switch (anchor)
            {
                case Anchor.Top:
                {
                    targetRect.X -= contentSize.Width * 0.5f;
                    break;
                }

                case Anchor.RightTop:
                {
                    targetRect.X -= contentSize.Width;
                    break;
                }

                case Anchor.LeftMiddle:
                {
                    targetRect.Y -= contentSize.Height * 0.5f;
                    break;
                }

                case Anchor.Middle:
                {
                    targetRect.X -= contentSize.Width * 0.5f;
                    targetRect.Y -= contentSize.Height * 0.5f;
                    break;
                }

                case Anchor.RightMiddle:
                {
                    targetRect.X -= contentSize.Width;
                    targetRect.Y -= contentSize.Height * 0.5f;
                    break;
                }

                case Anchor.LeftBottom:
                {
                    targetRect.Y -= contentSize.Height;
                    break;
                }

                case Anchor.Bottom:
                {
                    targetRect.X -= contentSize.Width * 0.5f;
                    targetRect.Y -= contentSize.Height;
                    break;
                }

                case Anchor.RightBottom:
                {
                    targetRect.X -= contentSize.Width;
                    targetRect.Y -= contentSize.Height;
                    break;
                }

                case Anchor.LeftTop:
                {
                    break;
                }
            }

            // Only the shifted location is kept; the target's own size is dropped in favour of
            // contentSize.
            return new Rect(targetRect.Location, contentSize);
        }
    }
}
