/*
 * Mouse button press states and button IDs numbered 0, 1 and 2.
 */
using System;

namespace Zenrovik.UModeler.UI.Input
{
    public enum MouseButtonState
    {
        None,
        Pressed,
        Released,
    }

    [Flags]
    public enum MouseButtons
    {
        Left = 0,
        Right = 1,
        Middle = 2,
    }
}
