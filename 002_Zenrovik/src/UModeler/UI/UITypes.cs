/*
 * Layout, window, resize and property-metadata enums for the UI framework. Only the two [Flags]
 * enums use one bit per value, so only they can be combined.
 */
using System;

namespace Zenrovik.UModeler.UI
{
    public enum PropertyTarget
    {
        None,
        /// <summary>
        /// Self is an alias of None, so both are 0 and compare equal.
        /// </summary>
        Self = None,
        TemplatedParent,
        Ancestor,
    }

    public enum StretchType
    {
        None,
        Fill,
        Uniform,
        UniformToFill,
    }

    /// <summary>
    /// Center is 0, so a default-initialised field is centred.
    /// </summary>
    public enum HorizontalAlignment
    {
        Center,
        Left,
        Right,
        Stretch,
    }

    public enum VerticalAlignment
    {
        Center,
        Top,
        Bottom,
        Stretch,
    }

    public enum RenderContextType
    {
        Window,
        ContextMenu,
        Popup,
    }

    public enum StartupLocation
    {
        Manual,
        Center,
    }

    public enum ResizeMode
    {
        CanResize,
        NoResize,
    }

    public enum WindowState
    {
        Normal,
        Minimized,
        Maximized,
    }

    public enum InvisibleType
    {
        Collapsed,
        Hidden,
    }

    public enum SizeToContent
    {
        Manual,
        Width,
        Height,
        WidthAndHeight,
    }

    /// <summary>
    /// These bits combine, for example Inherits | Render = 0x5.
    /// </summary>
    [Flags]
    public enum FrameworkElementPropertyFlags
    {
        None = 0,
        Inherits = 0x01,
        Layout = 0x02,
        Render = 0x04,
    }

    /// <summary>
    /// Eight single-bit handles; All = 0xFF sets each one, and corners combine with sides, for
    /// example Left | Top = 0xA.
    /// </summary>
    [Flags]
    public enum ResizeFlags
    {
        None = 0,
        LeftTop = 0x01,
        Top = 0x02,
        RightTop = 0x04,
        Left = 0x08,
        Right = 0x10,
        LeftBottom = 0x20,
        Bottom = 0x40,
        RightBottom = 0x80,
        All = 0xFF,
    }
}
