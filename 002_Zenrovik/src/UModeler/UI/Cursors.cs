/*
 * Shared, predefined cursor instances, each created once by a static initializer and named with
 * its own property name through nameof, so the string and the member always match. Code that needs
 * one of these cursors takes it from here instead of constructing a new one. Every read of a
 * property therefore returns the same instance, and cursors taken from here can be compared by
 * reference.
 */
namespace Zenrovik.UModeler.UI
{
    public static class Cursors
    {
        public static Cursor None { get; } = new Cursor(nameof(None));
        public static Cursor Arrow { get; } = new Cursor(nameof(Arrow));
        public static Cursor Text { get; } = new Cursor(nameof(Text));
        public static Cursor ResizeVertical { get; } = new Cursor(nameof(ResizeVertical));
        public static Cursor ResizeHorizontal { get; } = new Cursor(nameof(ResizeHorizontal));
        public static Cursor Link { get; } = new Cursor(nameof(Link));
        public static Cursor SlideArrow { get; } = new Cursor(nameof(SlideArrow));
        public static Cursor ResizeUpRight { get; } = new Cursor(nameof(ResizeUpRight));
        public static Cursor ResizeUpLeft { get; } = new Cursor(nameof(ResizeUpLeft));
        public static Cursor MoveArrow { get; } = new Cursor(nameof(MoveArrow));
        public static Cursor RotateArrow { get; } = new Cursor(nameof(RotateArrow));
        public static Cursor ScaleArrow { get; } = new Cursor(nameof(ScaleArrow));
        public static Cursor ArrowPlus { get; } = new Cursor(nameof(ArrowPlus));
        public static Cursor ArrowMinus { get; } = new Cursor(nameof(ArrowMinus));
        public static Cursor Pan { get; } = new Cursor(nameof(Pan));
        public static Cursor Orbit { get; } = new Cursor(nameof(Orbit));
        public static Cursor Zoom { get; } = new Cursor(nameof(Zoom));
        public static Cursor FPS { get; } = new Cursor(nameof(FPS));
        public static Cursor CustomCursor { get; } = new Cursor(nameof(CustomCursor));
        public static Cursor SplitResizeUpDown { get; } = new Cursor(nameof(SplitResizeUpDown));
        public static Cursor SplitResizeLeftRight { get; } = new Cursor(nameof(SplitResizeLeftRight));
    }
}
