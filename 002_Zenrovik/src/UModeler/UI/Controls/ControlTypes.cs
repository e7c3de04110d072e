/*
 * Control building blocks: a template factory delegate and enums for grid sizing, move placement
 * and orientation.
 */
namespace Zenrovik.UModeler.UI.Controls
{
    public delegate FrameworkElement ContentTemplateCreator<T>(T templatedParent);

    public enum GridLengthType
    {
        Pixel,
        Auto,
        Star,
    }

    public enum MoveState
    {
        None,
        FirstChild,
        LastChild,
        InsertBefore,
        InsertAfter,
    }

    public enum Orientation
    {
        Horizontal,
        Vertical,
    }
}
