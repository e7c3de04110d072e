/*
 * The nine points of a rectangle that a transform or a placement is anchored to.
 */
namespace Zenrovik.UModeler.UI
{
    public enum Anchor
    {
        LeftTop,
        Top,
        RightTop,
        LeftMiddle,
        Middle,
        RightMiddle,
        LeftBottom,
        Bottom,
        RightBottom,
    }
}
