/*
 * Provides a layout-capable UI element that keeps its state in registered UI properties and
 * measures, arranges and renders itself inside a tree of visual parents and children. Layout runs
 * in two passes, and Arrange reads the DesiredSize that Measure stored, so Measure must run first.
 * Measure derives DesiredSize from the Width and Height settings, the margin, the Min and Max
 * limits and OnMeasure. Arrange then sets ActualWidth, ActualHeight and the local rectangle from
 * that size and the alignments. Setting VisualParent moves the element between the parents'
 * VisualChilds collections, copies the parent's RenderContext and refreshes inherited property
 * values. The renderChilds array caches the visible children and is cleared whenever the children
 * collection or a child's IsVisible changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenrovik.UModeler.UI.Controls;
using Zenrovik.UModeler.UI.Data;
using Zenrovik.UModeler.UI.Input;

namespace Zenrovik.UModeler.UI
{
    /// <summary>
    /// UIElementを継承し、レイアウトに必要な機能を追加したクラスです。
    /// </summary>
    public class FrameworkElement : UIElement
    {
        /// <summary>
        /// FrameworkElementPropertyFlags.Inheritsを渡した場合の動作を実装するフィールドです。
        /// プロパティ値をVisual子孫要素に適用します。
        /// </summary>
        public static readonly UIElementProperty IsVisibleProperty = UIElementProperty.Register<FrameworkElement, bool>(
            "IsVisible", new FrameworkElementPropertySettings<FrameworkElement, bool>(FrameworkElementPropertyFlags.Inherits | FrameworkElementPropertyFlags.Layout)
            {
                DefaultValue = true,
                ChangedCallback = IsVisiblePropertyChangedCallback,
            });
        /// <summary>
        /// Registered with the same Inherits and Layout flags as IsVisible, but with no explicit
        /// default and no callbacks.
        /// </summary>
        public static readonly UIElementProperty InvisibleTypeProperty = UIElementProperty.Register<FrameworkElement, InvisibleType>(
            "InvisibleType", FrameworkElementPropertyFlags.Inherits | FrameworkElementPropertyFlags.Layout);
        /// <summary>
        /// Registered with no flags, default or callbacks, so changing it does not by itself mark
        /// layout or rendering.
        /// </summary>
        public static readonly UIElementProperty IsHitTestVisibleProperty = UIElementProperty.Register<FrameworkElement, bool>("IsHitTestVisible");
        /// <summary>
        /// Registered like IsHitTestVisible, with no flags, default or callbacks.
        /// </summary>
        public static readonly UIElementProperty ClipToBoundsProperty = UIElementProperty.Register<FrameworkElement, bool>("ClipToBounds");
        /// <summary>
        /// Focus throws unless this property reads true, so an element cannot take keyboard focus
        /// until it is set.
        /// </summary>
        public static readonly UIElementProperty IsFocusableProperty = UIElementProperty.Register<FrameworkElement, bool>("IsFocusable");
        /// <summary>
        /// Measure shrinks the constraint passed to OnMeasure by this margin. MeasuredWidth and
        /// MeasuredHeight add it back, so a parent sees the element's outer size.
        /// </summary>
        public static readonly UIElementProperty MarginProperty = UIElementProperty.Register<FrameworkElement, Thickness>("Margin", FrameworkElementPropertyFlags.Layout);
        /// <summary>
        /// Defaults to Stretch. In GetActualSize, Stretch makes the element take the whole
        /// available width instead of its desired width, unless Width is set explicitly.
        /// </summary>
        public static readonly UIElementProperty HorizontalAlignmentProperty = UIElementProperty.Register<FrameworkElement, HorizontalAlignment>(
            "HorizontalAlignment", HorizontalAlignment.Stretch, FrameworkElementPropertyFlags.Layout);
        /// <summary>
        /// Works the same way as HorizontalAlignment, but for the vertical axis in GetActualSize.
        /// </summary>
        public static readonly UIElementProperty VerticalAlignmentProperty = UIElementProperty.Register<FrameworkElement, VerticalAlignment>(
            "VerticalAlignment", VerticalAlignment.Stretch, FrameworkElementPropertyFlags.Layout);
        /// <summary>
        /// FrameworkElementPropertyFlags.Inheritsを渡した場合の動作を実装するフィールドです。
        /// プロパティ値をVisual子孫要素に適用します。
        /// </summary>
        public static readonly UIElementProperty DataContextProperty = UIElementProperty.Register<FrameworkElement, object>(
            "DataContext", FrameworkElementPropertyFlags.Inherits);
        /// <summary>
        /// Holds arbitrary data with no flags. No layout or rendering in this class reads it.
        /// </summary>
        public static readonly UIElementProperty TagProperty = UIElementProperty.Register<FrameworkElement, object>("Tag");
        /// <summary>
        /// FrameworkElementPropertyKeyを作成するフィールドです。
        /// </summary>
        private static readonly UIElementPropertyKey ActualWidthPropertyKey = UIElementProperty.RegisterReadOnly<FrameworkElement, float>("ActualWidth");
        /// <summary>
        /// 表示されるActualWidthプロパティの識別子です。
        /// </summary>
        public static readonly UIElementProperty ActualWidthProperty = ActualWidthPropertyKey.Property;
        /// <summary>
        /// FrameworkElementPropertyKeyを作成するフィールドです。
        /// </summary>
        private static readonly UIElementPropertyKey ActualHeightPropertyKey = UIElementProperty.RegisterReadOnly<FrameworkElement, float>("ActualHeight");
        /// <summary>
        /// 表示されるActualHeightプロパティの識別子です。
        /// </summary>
        public static readonly UIElementProperty ActualHeightProperty = ActualHeightPropertyKey.Property;
        /// <summary>
        /// Positive infinity acts as the "not set" marker. Measure and GetActualSize treat Width as
        /// a fixed size only when it is finite, and setting infinity again brings back sizing from
        /// content.
        /// </summary>
        public static readonly UIElementProperty WidthProperty = UIElementProperty.Register<FrameworkElement, float>("Width", float.PositiveInfinity, FrameworkElementPropertyFlags.Layout);
        /// <summary>
        /// Uses the same positive-infinity "not set" rule as Width, applied to the vertical axis.
        /// </summary>
        public static readonly UIElementProperty HeightProperty = UIElementProperty.Register<FrameworkElement, float>("Height", float.PositiveInfinity, FrameworkElementPropertyFlags.Layout);
        /// <summary>
        /// Also defaults to positive infinity rather than zero. The minimum clamp in Measure is
        /// therefore skipped until a finite value is assigned.
        /// </summary>
        public static readonly UIElementProperty MinWidthProperty = UIElementProperty.Register<FrameworkElement, float>("MinWidth", float.PositiveInfinity, FrameworkElementPropertyFlags.Layout);
        /// <summary>
        /// Uses the same infinity default as MinWidth. Measure applies the height minimum only when
        /// the value is finite.
        /// </summary>
        public static readonly UIElementProperty MinHeightProperty = UIElementProperty.Register<FrameworkElement, float>("MinHeight", float.PositiveInfinity, FrameworkElementPropertyFlags.Layout);
        /// <summary>
        /// Measure applies the width maximum only when the value is finite, and only after the
        /// minimum. When MinWidth is greater than MaxWidth, MaxWidth wins.
        /// </summary>
        public static readonly UIElementProperty MaxWidthProperty = UIElementProperty.Register<FrameworkElement, float>("MaxWidth", float.PositiveInfinity, FrameworkElementPropertyFlags.Layout);
        /// <summary>
        /// Measure applies the height maximum after MinHeight, so MaxHeight wins when the two
        /// conflict.
        /// </summary>
        public static readonly UIElementProperty MaxHeightProperty = UIElementProperty.Register<FrameworkElement, float>("MaxHeight", float.PositiveInfinity, FrameworkElementPropertyFlags.Layout);
        /// <summary>
        /// Opacity carries the Render flag and defaults to 1. OpacityPropertyValueCallback clamps
        /// every value into 0 to 1, so 1.5 reads back as 1 and -0.2 as 0.
        /// </summary>
        public static readonly UIElementProperty OpacityProperty = UIElementProperty.Register<FrameworkElement, float>("Opacity", new FrameworkElementPropertySettings<FrameworkElement, float>(FrameworkElementPropertyFlags.Render)
        {
            DefaultValue = 1.0f,
            ValueCallback = OpacityPropertyValueCallback,
        });
        /// <summary>
        /// OnRender draws this element and its children only when Transform is null or reports
        /// IsValid. An invalid transform hides the whole subtree.
        /// </summary>
        public static readonly UIElementProperty TransformProperty = UIElementProperty.Register<FrameworkElement, Transform>(
            "Transform", new FrameworkElementPropertySettings<FrameworkElement, Transform>(FrameworkElementPropertyFlags.Render));
        /// <summary>
        /// Registered with the Render flag and no default. This class does not read it during
        /// layout.
        /// </summary>
        public static readonly UIElementProperty TransformOffsetProperty = UIElementProperty.Register<FrameworkElement, Point>(
            "TransformOffset", new FrameworkElementPropertySettings<FrameworkElement, Point>(FrameworkElementPropertyFlags.Render));
        /// <summary>
        /// Defaults to Anchor.Middle and carries the Render flag like the other transform
        /// properties.
        /// </summary>
        public static readonly UIElementProperty TransformAnchorProperty = UIElementProperty.Register<FrameworkElement, Anchor>(
            "TransformAnchor", new FrameworkElementPropertySettings<FrameworkElement, Anchor>(FrameworkElementPropertyFlags.Render)
            {
                DefaultValue = Anchor.Middle
            });
        /// <summary>
        /// StylePropertyChangedCallback detaches the old style from the element before attaching
        /// the new one.
        /// </summary>
        public static readonly UIElementProperty StyleProperty = UIElementProperty.Register<FrameworkElement, Style>("Style", StylePropertyChangedCallback);
        /// <summary>
        /// FrameworkElementPropertyKeyを作成するフィールドです。
        /// </summary>
        private static readonly UIElementPropertyKey IsMouseOverPropertyKey = UIElementProperty.RegisterReadOnly<FrameworkElement, bool>(
            "IsMouseOver", FrameworkElementPropertyFlags.Render);
        /// <summary>
        /// 表示されるIsMouseOverプロパティの識別子です。
        /// </summary>
        public static readonly UIElementProperty IsMouseOverProperty = IsMouseOverPropertyKey.Property;
        /// <summary>
        /// CursorPropertyChangedCallback raises the routed CursorChanged event each time this value
        /// changes.
        /// </summary>
        public static readonly UIElementProperty CursorProperty = UIElementProperty.Register<FrameworkElement, Cursor>("Cursor",
            CursorPropertyChangedCallback);
        /// <summary>
        /// FrameworkElementPropertyKeyを作成するフィールドです。
        /// </summary>
        private static readonly UIElementPropertyKey IsFocusedPropertyKey = UIElementProperty.RegisterReadOnly<FrameworkElement, bool>("IsFocused", IsFocusedPropertyChangedCallback);
        /// <summary>
        /// 表示されるIsFocusedプロパティの識別子です。
        /// </summary>
        public static readonly UIElementProperty IsFocusedProperty = IsFocusedPropertyKey.Property;
        /// <summary>
        /// FrameworkElementPropertyKeyを作成するフィールドです。
        /// </summary>
        private static readonly UIElementPropertyKey IsKeyboardFocusedPropertyKey =
            UIElementProperty.RegisterReadOnly<FrameworkElement, bool>("IsKeyboardFocused", IsKeyboardFocusedPropertyChangedCallback);
        /// <summary>
        /// 表示されるIsKeyboardFocusedプロパティの識別子です。
        /// </summary>
        public static readonly UIElementProperty IsKeyboardFocusedProperty = IsKeyboardFocusedPropertyKey.Property;
        /// <summary>
        /// FrameworkElementPropertyKeyを作成するフィールドです。
        /// </summary>
        private static readonly UIElementPropertyKey IsKeyboardFocusWithinPropertyKey =
            UIElementProperty.RegisterReadOnly<FrameworkElement, bool>("IsKeyboardFocusWithin", IsKeyboardFocusWithinPropertyChangedCallback);
        /// <summary>
        /// 表示されるIsKeyboardFocusWithinプロパティの識別子です。
        /// </summary>
        public static readonly UIElementProperty IsKeyboardFocusWithinProperty = IsKeyboardFocusWithinPropertyKey.Property;
        /// <summary>
        /// FrameworkElementPropertyKeyを作成するフィールドです。
        /// </summary>
        private static readonly UIElementPropertyKey IsMouseCapturedPropertyKey =
            UIElementProperty.RegisterReadOnly<FrameworkElement, bool>("IsMouseCaptured", IsMouseCapturedPropertyChangedCallback);
        /// <summary>
        /// 表示されるIsMouseCapturedプロパティの識別子です。
        /// </summary>
        public static readonly UIElementProperty IsMouseCapturedProperty = IsMouseCapturedPropertyKey.Property;
        /// <summary>
        /// FrameworkElementPropertyFlags.Inheritsを渡した場合の動作を実装するフィールドです。
        /// プロパティ値をVisual子孫要素に適用します。
        /// </summary>
        public static readonly UIElementProperty IsEnabledProperty = UIElementProperty.Register<FrameworkElement, bool>(
            "IsEnabled", new FrameworkElementPropertySettings<FrameworkElement, bool>(FrameworkElementPropertyFlags.Inherits | FrameworkElementPropertyFlags.Render)
            {
                DefaultValue = true,
                ValueCallback = IsEnabledPropertyValueCallback,
            });
        /// <summary>
        /// FrameworkElementPropertyKeyを作成するフィールドです。
        /// </summary>
        internal static readonly UIElementPropertyKey TemplatedParentPropertyKey = UIElementProperty.RegisterReadOnly<FrameworkElement, FrameworkElement>(
            "TemplatedParent", FrameworkElementPropertyFlags.Inherits);
        /// <summary>
        /// 表示されるTemplatedParentプロパティの識別子です。
        /// </summary>
        public static readonly UIElementProperty TemplatedParentProperty = TemplatedParentPropertyKey.Property;
        /// <summary>
        /// VisibleChangedRoutedEventを作成するフィールドです。
        /// </summary>
        public static readonly UIElementEvent VisibleChangedEvent = UIElementEvent.Register(typeof(FrameworkElement), "VisibleChanged");
        /// <summary>
        /// LoadedRoutedEventを作成するフィールドです。
        /// </summary>
        public static readonly UIElementEvent LoadedEvent = UIElementEvent.Register(typeof(FrameworkElement), "Loaded");
        /// <summary>
        /// UnloadedRoutedEventを作成するフィールドです。
        /// </summary>
        public static readonly UIElementEvent UnloadedEvent = UIElementEvent.Register(typeof(FrameworkElement), "Unloaded");
        /// <summary>
        /// PreviewMouseDownRoutedEventを作成するフィールドです。
        /// </summary>
        public static readonly UIElementEvent PreviewMouseDownEvent = UIElementEvent.Register(typeof(FrameworkElement), "PreviewMouseDown");
        /// <summary>
        /// PreviewMouseMoveRoutedEventを作成するフィールドです。
        /// </summary>
        public static readonly UIElementEvent PreviewMouseMoveEvent = UIElementEvent.Register(typeof(FrameworkElement), "PreviewMouseMove");
        /// <summary>
        /// PreviewMouseUpRoutedEventを作成するフィールドです。
        /// </summary>
        public static readonly UIElementEvent PreviewMouseUpEvent = UIElementEvent.Register(typeof(FrameworkElement), "PreviewMouseUp");
        /// <summary>
        /// PreviewMouseWheelRoutedEventを作成するフィールドです。
        /// </summary>
        public static readonly UIElementEvent PreviewMouseWheelEvent = UIElementEvent.Register(typeof(FrameworkElement), "PreviewMouseWheel");
        /// <summary>
        /// PreviewKeyDownRoutedEventを作成するフィールドです。
        /// </summary>
        public static readonly UIElementEvent PreviewKeyDownEvent = UIElementEvent.Register(typeof(FrameworkElement), "PreviewKeyDown");
        /// <summary>
        /// PreviewTextInputRoutedEventを作成するフィールドです。
        /// </summary>
        public static readonly UIElementEvent PreviewTextInputEvent = UIElementEvent.Register(typeof(FrameworkElement), "PreviewTextInput");
        /// <summary>
        /// PreviewKeyUpRoutedEventを作成するフィールドです。
        /// </summary>
        public static readonly UIElementEvent PreviewKeyUpEvent = UIElementEvent.Register(typeof(FrameworkElement), "PreviewKeyUp");
        /// <summary>
        /// MouseDownRoutedEventを作成するフィールドです。
        /// </summary>
        public static readonly UIElementEvent MouseDownEvent = UIElementEvent.Register(typeof(FrameworkElement), "MouseDown");
        /// <summary>
        /// MouseMoveRoutedEventを作成するフィールドです。
        /// </summary>
        public static readonly UIElementEvent MouseMoveEvent = UIElementEvent.Register(typeof(FrameworkElement), "MouseMove");
        /// <summary>
        /// MouseUpRoutedEventを作成するフィールドです。
        /// </summary>
        public static readonly UIElementEvent MouseUpEvent = UIElementEvent.Register(typeof(FrameworkElement), "MouseUp");
        /// <summary>
        /// MouseWheelRoutedEventを作成するフィールドです。
        /// </summary>
        public static readonly UIElementEvent MouseWheelEvent = UIElementEvent.Register(typeof(FrameworkElement), "MouseWheel");
        /// <summary>
        /// MouseEnterRoutedEventを作成するフィールドです。
        /// </summary>
        public static readonly UIElementEvent MouseEnterEvent = UIElementEvent.Register(typeof(FrameworkElement), "MouseEnter");
        /// <summary>
        /// MouseLeaveRoutedEventを作成するフィールドです。
        /// </summary>
        public static readonly UIElementEvent MouseLeaveEvent = UIElementEvent.Register(typeof(FrameworkElement), "MouseLeave");
        /// <summary>
        /// KeyDownRoutedEventを作成するフィールドです。
        /// </summary>
        public static readonly UIElementEvent KeyDownEvent = UIElementEvent.Register(typeof(FrameworkElement), "KeyDown");
        /// <summary>
        /// TextInputRoutedEventを作成するフィールドです。
        /// </summary>
        public static readonly UIElementEvent TextInputEvent = UIElementEvent.Register(typeof(FrameworkElement), "TextInput");
        /// <summary>
        /// KeyUpRoutedEventを作成するフィールドです。
        /// </summary>
        public static readonly UIElementEvent KeyUpEvent = UIElementEvent.Register(typeof(FrameworkElement), "KeyUp");
        /// <summary>
        /// GotFocusRoutedEventを作成するフィールドです。
        /// </summary>
        public static readonly UIElementEvent GotFocusEvent = UIElementEvent.Register(typeof(FrameworkElement), "GotFocus");
        /// <summary>
        /// LostFocusRoutedEventを作成するフィールドです。
        /// </summary>
        public static readonly UIElementEvent LostFocusEvent = UIElementEvent.Register(typeof(FrameworkElement), "LostFocus");
        /// <summary>
        /// IsKeyboardFocusedChangedRoutedEventを作成するフィールドです。
        /// </summary>
        public static readonly UIElementEvent IsKeyboardFocusedChangedEvent = UIElementEvent.Register(typeof(FrameworkElement), "IsKeyboardFocusedChanged");
        /// <summary>
        /// IsKeyboardFocusWithinChangedRoutedEventを作成するフィールドです。
        /// </summary>
        public static readonly UIElementEvent IsKeyboardFocusWithinChangedEvent = UIElementEvent.Register(typeof(FrameworkElement), "IsKeyboardFocusWithinChanged");
        /// <summary>
        /// CursorChangedRoutedEventを作成するフィールドです。
        /// </summary>
        public static readonly UIElementEvent CursorChangedEvent = UIElementEvent.Register(typeof(FrameworkElement), "CursorChanged");
        
        /// <summary>
        /// Backing field for VisualParent. FindResource walks up through it, and the IsVisible
        /// callback uses it to clear the parent's render cache.
        /// </summary>
        private FrameworkElement visualParent;
        /// <summary>
        /// Cache of the visible children, in collection order. Null means stale, and
        /// GetRenderChilds rebuilds it on the next render.
        /// </summary>
        private FrameworkElement[] renderChilds;
        /// <summary>
        /// Stays null until the element is attached to a parent that has a context. Focus,
        /// ReleaseFocus, CaptureMouse and ReleaseMouseCapture throw while it is null, and
        /// UpdateLayout and Repaint do nothing.
        /// </summary>
        private RenderContext renderContext;
        /// <summary>
        /// Set by Load and cleared by Unload, and read through IsLoaded.
        /// </summary>
        private bool isLoaded;
        private ResourceDictionary parentResources = ResourceDictionary.Root;
        /// <summary>
        /// The empty string means the element has no name yet. The Name setter accepts a value only
        /// while this is still empty.
        /// </summary>
        private string name = string.Empty;

        /// <summary>
        /// <see cref="FrameworkElement"/> の新しいインスタンスを生成します。
        /// </summary>
        public FrameworkElement()
        {
            // This per-element dictionary is passed the element itself. FindResource checks it
            // when the element appears in the visual ancestor walk.
            Resources = new ResourceDictionary(this);
            // Children are kept sorted by OnVisualChildCompare, so adorners come after ordinary
            // elements in both enumeration and render order.
            VisualChilds = new FrameworkElementSortedCollection(OnVisualChildCompare);
            VisualChilds.CollectionChanged += (s, e) =>
            {
                // Any add or remove in the children collection invalidates the cached render
                // array, so the next OnRender sees the current set of children.
                renderChilds = null;
            };
        }
        /// <summary>
        /// 測定時に算出された要素の希望サイズを取得します。
        /// </summary>
        public Size DesiredSize { get; private set; } = Size.Empty;
        /// <summary>
        /// FrameworkElement.DataContextChangedイベントを実行します。
        /// </summary>
        public event EventHandler DataContextChanged;
        /// <summary>
        /// FrameworkElement.VisibleChangedイベントを追加・削除します。
        /// </summary>
        public event UIElementEventHandler VisibleChanged
        {
            // Handlers are stored per routed event through AddHandler. OnVisibleChanged fires them
            // when IsVisible changes.
            add { AddHandler(VisibleChangedEvent, value); }
            remove { RemoveHandler(VisibleChangedEvent, value); }
        }
        /// <summary>
        /// FrameworkElement.Loadedイベントを追加・削除します。
        /// </summary>
        public event UIElementEventHandler Loaded
        {
            // Load raises this event through OnLoaded after isLoaded is already true.
            add { AddHandler(LoadedEvent, value); }
            remove { RemoveHandler(LoadedEvent, value); }
        }
        /// <summary>
        /// FrameworkElement.Unloadedイベントを追加・削除します。
        /// </summary>
        public event UIElementEventHandler Unloaded
        {
            // Unload raises this event through OnUnloaded after isLoaded has been cleared.
            add { AddHandler(UnloadedEvent, value); }
            remove { RemoveHandler(UnloadedEvent, value); }
        }
        /// <summary>
        /// FrameworkElement.PreviewMouseDownイベントを追加・削除します。
        /// </summary>
        public event UIElementEventHandler<MouseEventArgs> PreviewMouseDown
        {
            // The preview events are raised through the internal InvokePreview methods, which call
            // the overridable OnPreview hooks, which call InvokeEvent.
            add { AddHandler(PreviewMouseDownEvent, value); }
            remove { RemoveHandler(PreviewMouseDownEvent, value); }
        }
        /// <summary>
        /// FrameworkElement.PreviewMouseMoveイベントを追加・削除します。
        /// </summary>
        public event UIElementEventHandler<MouseEventArgs> PreviewMouseMove
        {
            add { AddHandler(PreviewMouseMoveEvent, value); }
            remove { RemoveHandler(PreviewMouseMoveEvent, value); }
        }
        /// <summary>
        /// FrameworkElement.PreviewMouseUpイベントを追加・削除します。
        /// </summary>
        public event UIElementEventHandler<MouseEventArgs> PreviewMouseUp
        {
            add { AddHandler(PreviewMouseUpEvent, value); }
            remove { RemoveHandler(PreviewMouseUpEvent, value); }
        }
        /// <summary>
        /// FrameworkElement.PreviewMouseWheelイベントを追加・削除します。
        /// </summary>
        public event UIElementEventHandler<MouseEventArgs> PreviewMouseWheel
        {
            add { AddHandler(PreviewMouseWheelEvent, value); }
            remove { RemoveHandler(PreviewMouseWheelEvent, value); }
        }
        /// <summary>
        /// FrameworkElement.PreviewKeyDownイベントを追加・削除します。
        /// </summary>
        public event UIElementEventHandler<KeyEventArgs> PreviewKeyDown
        {
            add { AddHandler(PreviewKeyDownEvent, value); }
            remove { RemoveHandler(PreviewKeyDownEvent, value); }
        }
        /// <summary>
        /// FrameworkElement.PreviewTextInputイベントを追加・削除します。
        /// </summary>
        public event UIElementEventHandler<TextInputEventArgs> PreviewTextInput
        {
            add { AddHandler(PreviewTextInputEvent, value); }
            remove { RemoveHandler(PreviewTextInputEvent, value); }
        }
        /// <summary>
        /// FrameworkElement.PreviewKeyUpイベントを追加・削除します。
        /// </summary>
        public event UIElementEventHandler<KeyEventArgs> PreviewKeyUp
        {
            add { AddHandler(PreviewKeyUpEvent, value); }
            remove { RemoveHandler(PreviewKeyUpEvent, value); }
        }
        /// <summary>
        /// FrameworkElement.MouseDownイベントを追加・削除します。
        /// </summary>
        public event UIElementEventHandler<MouseEventArgs> MouseDown
        {
            // The non-preview mouse events are raised through the matching internal Invoke
            // methods. This class has no InvokeMouse method for MouseMove, MouseEnter or
            // MouseLeave other than their own wrappers.
            add { AddHandler(MouseDownEvent, value); }
            remove { RemoveHandler(MouseDownEvent, value); }
        }
        /// <summary>
        /// FrameworkElement.MouseMoveイベントを追加・削除します。
        /// </summary>
        public event UIElementEventHandler<MouseEventArgs> MouseMove
        {
            add { AddHandler(MouseMoveEvent, value); }
            remove { RemoveHandler(MouseMoveEvent, value); }
        }
        /// <summary>
        /// FrameworkElement.MouseUpイベントを追加・削除します。
        /// </summary>
        public event UIElementEventHandler<MouseEventArgs> MouseUp
        {
            add { AddHandler(MouseUpEvent, value); }
            remove { RemoveHandler(MouseUpEvent, value); }
        }
        /// <summary>
        /// FrameworkElement.MouseWheelイベントを追加・削除します。
        /// </summary>
        public event UIElementEventHandler<MouseEventArgs> MouseWheel
        {
            add { AddHandler(MouseWheelEvent, value); }
            remove { RemoveHandler(MouseWheelEvent, value); }
        }
        /// <summary>
        /// FrameworkElement.MouseEnterイベントを追加・削除します。
        /// </summary>
        public event UIElementEventHandler<MouseEventArgs> MouseEnter
        {
            add { AddHandler(MouseEnterEvent, value); }
            remove { RemoveHandler(MouseEnterEvent, value); }
        }
        /// <summary>
        /// FrameworkElement.MouseLeaveイベントを追加・削除します。
        /// </summary>
        public event UIElementEventHandler<MouseEventArgs> MouseLeave
        {
            add { AddHandler(MouseLeaveEvent, value); }
            remove { RemoveHandler(MouseLeaveEvent, value); }
        }
        /// <summary>
        /// FrameworkElement.KeyDownイベントを追加・削除します。
        /// </summary>
        public event UIElementEventHandler<KeyEventArgs> KeyDown
        {
            // Key and text events follow the same chain: an internal Invoke method, then the
            // virtual On hook, then InvokeEvent.
            add { AddHandler(KeyDownEvent, value); }
            remove { RemoveHandler(KeyDownEvent, value); }
        }
        /// <summary>
        /// FrameworkElement.TextInputイベントを追加・削除します。
        /// </summary>
        public event UIElementEventHandler<TextInputEventArgs> TextInput
        {
            add { AddHandler(TextInputEvent, value); }
            remove { RemoveHandler(TextInputEvent, value); }
        }
        /// <summary>
        /// FrameworkElement.KeyUpイベントを追加・削除します。
        /// </summary>
        public event UIElementEventHandler<KeyEventArgs> KeyUp
        {
            add { AddHandler(KeyUpEvent, value); }
            remove { RemoveHandler(KeyUpEvent, value); }
        }
        /// <summary>
        /// FrameworkElement.GotFocusイベントを追加・削除します。
        /// </summary>
        public event UIElementEventHandler GotFocus
        {
            // IsFocusedPropertyChangedCallback raises this through OnGotFocus when IsFocused
            // becomes true.
            add { AddHandler(GotFocusEvent, value); }
            remove { RemoveHandler(GotFocusEvent, value); }
        }
        /// <summary>
        /// FrameworkElement.LostFocusイベントを追加・削除します。
        /// </summary>
        public event UIElementEventHandler LostFocus
        {
            // Raised through OnLostFocus when IsFocused becomes false.
            add { AddHandler(LostFocusEvent, value); }
            remove { RemoveHandler(LostFocusEvent, value); }
        }
        /// <summary>
        /// FrameworkElement.IsKeyboardFocusedChangedイベントを追加・削除します。
        /// </summary>
        public event UIElementEventHandler IsKeyboardFocusedChanged
        {
            // Raised on every change of IsKeyboardFocused, in either direction.
            add { AddHandler(IsKeyboardFocusedChangedEvent, value); }
            remove { RemoveHandler(IsKeyboardFocusedChangedEvent, value); }
        }
        /// <summary>
        /// FrameworkElement.IsKeyboardFocusWithinChangedイベントを追加・削除します。
        /// </summary>
        public event UIElementEventHandler IsKeyboardFocusWithinChanged
        {
            // Raised on every change of IsKeyboardFocusWithin, in either direction.
            add { AddHandler(IsKeyboardFocusWithinChangedEvent, value); }
            remove { RemoveHandler(IsKeyboardFocusWithinChangedEvent, value); }
        }
        /// <summary>
        /// FrameworkElement.CursorChangedイベントを追加・削除します。
        /// </summary>
        public event UIElementEventHandler CursorChanged
        {
            // Raised by the Cursor property's changed callback.
            add { AddHandler(CursorChangedEvent, value); }
            remove { RemoveHandler(CursorChangedEvent, value); }
        }
        /// <summary>
        /// FrameworkElement.LayoutChangedイベントを実行します。
        /// </summary>
        public event EventHandler LayoutChanged;
        /// <summary>
        /// FrameworkElement.SizeChangedイベントを実行します。
        /// </summary>
        public event EventHandler SizeChanged;
        /// <summary>
        /// キーボードフォーカスを設定するメソッドです。
        /// </summary>
        public void Focus()
        {
            // Being attached to a render context is required before focus can be taken. A detached
            // element throws here instead of failing later.
            if (RenderContext == null)
            {
                throw new InvalidOperationException($"'{this}' is '{nameof(IsLoaded)}' != '{true}', so Method '{nameof(Focus)}' cannot be executed.");
            }
            // Calling Focus on the element that already has keyboard focus throws; it is not
            // silently ignored.
            if (IsKeyboardFocused)
            {
                throw new InvalidOperationException($"'{this}' is '{nameof(IsKeyboardFocused)}' == '{true}', so Method '{nameof(Focus)}' cannot be executed.");
            }
            if (!IsFocusable)
            {
                throw new InvalidOperationException($"'{this}' is '{nameof(IsFocusable)}' != '{true}', so Method '{nameof(Focus)}' cannot be executed.");
            }
            KeyboardContainerUtility.GetKeyboardContainer(this);
            // Any current focus owner in the same context is released first, so the context holds
            // at most one focused element when Focus(this) runs.
            if (RenderContext.FocusedElement != null)
            {
                RenderContext.ReleaseFocus();
            }
            RenderContext.Focus(this);
        }
        /// <summary>
        /// キーボードフォーカスを解除するメソッドです。
        /// </summary>
        public void ReleaseFocus()
        {
            // Uses the same attachment check as Focus. The element must also be the one holding
            // keyboard focus, or the method throws.
            if (RenderContext == null)
            {
                throw new InvalidOperationException($"'{this}' is '{nameof(IsLoaded)}' != '{true}', so Method '{nameof(ReleaseFocus)}' cannot be executed.");
            }
            if (!IsKeyboardFocused)
            {
                throw new InvalidOperationException($"'{this}' is '{nameof(IsKeyboardFocused)}' != '{true}', so Method '{nameof(ReleaseFocus)}' cannot be executed.");
            }
            // Releases the context's focus. The check above guarantees that this element is the
            // current holder.
            RenderContext.ReleaseFocus();
        }
        /// <summary>
        /// マウスをキャプチャします。
        /// </summary>
        public void CaptureMouse()
        {
            // Mouse capture requires a render context. Capturing twice from the same element
            // throws.
            if (RenderContext == null)
            {
                throw new InvalidOperationException($"'{this}' is '{nameof(IsLoaded)}' != '{true}', so Method '{nameof(CaptureMouse)}' cannot be executed.");
            }
            if (IsMouseCaptured)
            {
                throw new InvalidOperationException($"'{this}' is '{nameof(IsMouseCaptured)}' == '{true}', so Method '{nameof(CaptureMouse)}' cannot be executed.");
            }
            RenderContext.Capture(this);
        }
        /// <summary>
        /// マウスのキャプチャを解除します。
        /// </summary>
        public void ReleaseMouseCapture()
        {
            // Releasing capture is allowed only for the element that currently holds it, as shown
            // by IsMouseCaptured.
            if (RenderContext == null)
            {
                throw new InvalidOperationException($"'{this}' is '{nameof(IsLoaded)}' != '{true}', so Method '{nameof(ReleaseMouseCapture)}' cannot be executed.");
            }
            if (!IsMouseCaptured)
            {
                throw new InvalidOperationException($"'{this}' is '{nameof(IsMouseCaptured)}' != '{true}', " +
                    $"so Method '{nameof(ReleaseMouseCapture)}' cannot be executed.");
            }
            RenderContext.ReleaseCapture();
        }
        /// <summary>
        /// 指定したキーに対応する値をリソースから検索し、見つかった場合はその値を返却します。
        /// </summary>
        /// <param name="key">検索するリソースのキーです。</param>
        /// <returns>指定したキーに対応する値です。</returns>
        public object FindResource(object key)
        {
            // Throws on a null key. Otherwise the lookup returns the first non-null match in a
            // fixed order: style, templated content control, visual ancestors, then the
            // application.
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            // Resources of the element's own style take priority over everything else. A null
            // result falls through to the next source.
            Style style = Style;
            if (style != null)
            {
                object value = style.FindResource(key);
                if (value != null)
                {
                    return value;
                }
            }
            // When the templated parent is a ContentControl, its ContentTemplate is searched
            // first, then its own Resources dictionary. Other templated parent types are skipped
            // here.
            ContentControl contentControl = TemplatedParent as ContentControl;
            if (contentControl != null)
            {
                object contentTemplateResource = contentControl.ContentTemplate?.FindResource(key);
                if (contentTemplateResource != null)
                {
                    return contentTemplateResource;
                }

                if (contentControl.Resources.ContainsKey(key))
                {
                    return contentControl.Resources[key];
                }
            }
            // Walks from this element up through visualParent. At each level it checks the
            // element's Resources and then the resources registered for that element's type. For a
            // child inside a panel the order is: child.Resources, the child type's resources,
            // panel.Resources, the panel type's resources, and so on up the tree.
            for (FrameworkElement frameworkElement = this; frameworkElement != null; frameworkElement = frameworkElement.visualParent)
            {
                if (frameworkElement.Resources.ContainsKey(key))
                {
                    return frameworkElement.Resources[key];
                }
                object resource = ResourceDictionaryUtility.FindResource(frameworkElement.GetType(), key);
                if (resource != null)
                {
                    return resource;
                }
            }
            // The application is reached only through the render context, so a detached element
            // never consults application resources.
            object applicationResource = renderContext?.Application?.FindResource(key);
            if (applicationResource != null)
            {
                return applicationResource;
            }
            // Returns null when no source has the key, and callers must handle that.
            // GetDefaultStyle, for example, turns a miss into DBNull.Value.
            return null;
        }
        /// <summary>
        /// 要素の希望サイズを測定します。
        /// </summary>
        public void Measure(Size availableSize)
        {
            // Margin is read once and reused for the constraint, so OnMeasure receives the space
            // inside the margin.
            Thickness margin = Margin;

            // A finite Width or Height replaces the available size, so the content is measured
            // against the fixed size. Infinity keeps the size offered by the parent.
            float width = float.IsPositiveInfinity(Width) ? availableSize.Width : Width;
            float height = float.IsPositiveInfinity(Height) ? availableSize.Height : Height;
            Size constraint = new Size(width, height) - margin;
            // The subclass hook computes the content size. The base version delegates to
            // RenderData, or returns Size.Empty when RenderData is null.
            Size desiredSize = OnMeasure(constraint);

            // A desired width of infinity is logged and replaced by zero, so the clamps and
            // parents never see an infinite desired size.
            if (float.IsPositiveInfinity(desiredSize.Width))
            {
                UnityEngine.Debug.LogError($"desired width cannot be PositiveInfinity {GetType()}: '{(Name != string.Empty ? Name : "unknown")}'");
                desiredSize.Width = 0.0f;
            }

            if (float.IsPositiveInfinity(desiredSize.Height))
            {
                UnityEngine.Debug.LogError($"desired height cannot be PositiveInfinity {GetType()}: '{(Name != string.Empty ? Name : "unknown")}'");
                desiredSize.Height = 0.0f;
            }

            // An explicit Width overrides the measured width completely, but the Min and Max
            // clamps below still apply to it.
            if (!float.IsPositiveInfinity(Width))
            {
                desiredSize.Width = Width;
            }
            // Min is applied before Max. For example, if OnMeasure returns 50 with MinWidth 80 and
            // MaxWidth 60, the width becomes 80 and then 60, so Max wins any conflict.
            if (!float.IsPositiveInfinity(MinWidth))
            {
                desiredSize.Width = Math.Max(MinWidth, desiredSize.Width);
            }
            if (!float.IsPositiveInfinity(MaxWidth))
            {
                desiredSize.Width = Math.Min(MaxWidth, desiredSize.Width);
            }
            // Height follows the same order as width: explicit value, then minimum, then maximum.
            if (!float.IsPositiveInfinity(Height))
            {
                desiredSize.Height = Height;
            }
            if (!float.IsPositiveInfinity(MinHeight))
            {
                desiredSize.Height = Math.Max(MinHeight, desiredSize.Height);
            }
            if (!float.IsPositiveInfinity(MaxHeight))
            {
                desiredSize.Height = Math.Min(MaxHeight, desiredSize.Height);
            }

            // DesiredSize is stored before the adorners are measured, because MeasureAdoners reads
            // PlacementTarget.DesiredSize.
            DesiredSize = desiredSize;
            MeasureAdoners();
        }
        /// <summary>
        /// 指定した領域に要素を配置します。
        /// </summary>
        public void Arrange(Rect availableRect)
        {
            // The old size is captured before ActualWidth and ActualHeight change, so SizeChanged
            // can be raised only on a real size change.
            Size previousActualSize = ActualSize;

            var margin = Margin;
            // The area inside the margin is resolved into the size the element actually takes,
            // from Width, Height, the alignments and DesiredSize.
            var availableSize = GetActualSize((availableRect - margin).Size);
            // The subclass may change the size. The base OnArrange returns it unchanged.
            var renderSize = OnArrange(availableSize);

            HorizontalAlignment horizontalAlignment = HorizontalAlignment;
            VerticalAlignment verticalAlignment = VerticalAlignment;

            // The local rectangle is computed from the full available rectangle, the chosen size,
            // the margin and both alignments.
            RenderData.LocalRect = LayoutUtility.Arrange(availableRect, renderSize, margin, horizontalAlignment, verticalAlignment);
            // ActualWidth and ActualHeight come from renderSize, not from the rectangle computed
            // above.
            ActualWidth = renderSize.Width;
            ActualHeight = renderSize.Height;

            // RenderData is updated before the adorners are arranged, because ArrangeAdorners
            // reads RenderData.ActualRect.
            RenderData.Arranged(RenderData.LocalRect);
            ArrangeAdorners();

            // Only a change in size raises SizeChanged. A move with the same size does not.
            if (previousActualSize != ActualSize)
            {
                OnSizeChanged(EventArgs.Empty);
            }
        }
        /// <summary>
        /// <see cref="ResourceDictionary"/> を取得します。
        /// </summary>
        public ResourceDictionary Resources { get; }
        /// <summary>
        /// 要素の子に対して適用しようとする横方向のアライメントの特性を表す整数値を取得または設定します。
        /// </summary>
        public HorizontalAlignment HorizontalAlignment
        {
            get
            {
                // The property value is stored as an object and cast back, so a value of another
                // type stored under this property would throw here.
                return (HorizontalAlignment)GetValue(HorizontalAlignmentProperty);
            }
            set
            {
                SetValue(HorizontalAlignmentProperty, value);
            }
        }
        /// <summary>
        /// 要素の子に対して適用しようとする縦方向のアライメントの特性を表す整数値を取得または設定します。
        /// </summary>
        public VerticalAlignment VerticalAlignment
        {
            get
            {
                return (VerticalAlignment)GetValue(VerticalAlignmentProperty);
            }
            set
            {
                SetValue(VerticalAlignmentProperty, value);
            }
        }
        /// <summary>
        /// 要素の幅の最小サイズを表す値を取得または設定します。
        /// </summary>
        public float MinWidth
        {
            get
            {
                return (float)GetValue(MinWidthProperty);
            }
            set
            {
                // Assigning positive infinity turns the minimum off again. Measure skips infinite
                // limits.
                SetValue(MinWidthProperty, value);
            }
        }
        /// <summary>
        /// 要素の幅の最大サイズを表す値を取得または設定します。
        /// </summary>
        public float MaxWidth
        {
            get
            {
                return (float)GetValue(MaxWidthProperty);
            }
            set
            {
                // Assigning positive infinity removes the upper limit. A finite value caps the
                // measured width even when Width is set explicitly.
                SetValue(MaxWidthProperty, value);
            }
        }
        /// <summary>
        /// 要素の高さの最小サイズを表す値を取得または設定します。
        /// </summary>
        public float MinHeight
        {
            get
            {
                return (float)GetValue(MinHeightProperty);
            }
            set
            {
                SetValue(MinHeightProperty, value);
            }
        }
        /// <summary>
        /// 要素の高さの最大サイズを表す値を取得または設定します。
        /// </summary>
        public float MaxHeight
        {
            get
            {
                return (float)GetValue(MaxHeightProperty);
            }
            set
            {
                SetValue(MaxHeightProperty, value);
            }
        }
        /// <summary>
        /// 要素の幅を表す値を取得または設定します。
        /// </summary>
        public float Width
        {
            get
            {
                return (float)GetValue(WidthProperty);
            }
            set
            {
                // A finite value fixes the width in both Measure and GetActualSize. Positive
                // infinity returns to sizing from content and alignment.
                SetValue(WidthProperty, value);
            }
        }
        /// <summary>
        /// 要素の高さを表す値を取得または設定します。
        /// </summary>
        public float Height
        {
            get
            {
                return (float)GetValue(HeightProperty);
            }
            set
            {
                SetValue(HeightProperty, value);
            }
        }
        /// <summary>
        /// 要素のレンダリング後の実際のサイズを表す値を取得します。
        /// </summary>
        public float ActualWidth
        {
            get
            {
                return (float)GetValue(ActualWidthProperty);
            }
            // Only Arrange writes this value, through the private read-only key, so the public
            // property can be read but not set from outside.
            private set
            {
                // The write must go through ActualWidthPropertyKey, because ActualWidthProperty is
                // the read-only public identifier.
                SetValue(ActualWidthPropertyKey, value);
            }
        }
        /// <summary>
        /// 要素のレンダリング後の実際のサイズを表す値を取得します。
        /// </summary>
        public float ActualHeight
        {
            get
            {
                return (float)GetValue(ActualHeightProperty);
            }
            private set
            {
                SetValue(ActualHeightPropertyKey, value);
            }
        }
        /// <summary>
        /// 要素の子にマウスが存在する状態で適用されるカーソルを取得または設定します。
        /// </summary>
        public Cursor Cursor
        {
            get
            {
                return (Cursor)GetValue(CursorProperty);
            }
            set
            {
                SetValue(CursorProperty, value);
            }
        }
        /// <summary>
        /// FrameworkElementに設定するコンテクストデータを取得または設定します。
        /// </summary>
        public object DataContext
        {
            get
            {
                return GetValue(DataContextProperty);
            }
            set
            {
                // DataContext is inherited by descendants. A change raises DataContextChanged
                // through OnPropertyChanged.
                SetValue(DataContextProperty, value);
            }
        }
        /// <summary>
        /// ビジュアルの表示・非表示を取得または設定します。
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return (bool)GetValue(IsVisibleProperty);
            }
            set
            {
                // IsVisible is inherited and carries the Layout flag. Its changed callback clears
                // the parent's render cache, so the next render drops or restores this element.
                SetValue(IsVisibleProperty, value);
            }
        }
        /// <summary>
        /// 要素が非表示になっている時の、レイアウト計算を有効、無効を取得または設定します。
        /// </summary>
        public InvisibleType InvisibleType
        {
            get
            {
                return (InvisibleType)GetValue(InvisibleTypeProperty);
            }
            set
            {
                // Registered with the Inherits flag, so a value set here also applies to the
                // visual descendants.
                SetValue(InvisibleTypeProperty, value);
            }
        }
        /// <summary>
        /// 要素が、キーボードフォーカスを受け取れるかを示す値を取得または設定します。
        /// </summary>
        public bool IsFocusable
        {
            get
            {
                return (bool)GetValue(IsFocusableProperty);
            }
            set
            {
                SetValue(IsFocusableProperty, value);
            }
        }
        /// <summary>
        /// 要素はマウス入力に影響するかを示す値を取得または設定します。uGUIのRaycastTargetに近いです。
        /// </summary>
        public bool IsHitTestVisible
        {
            get
            {
                return (bool)GetValue(IsHitTestVisibleProperty);
            }
            set
            {
                SetValue(IsHitTestVisibleProperty, value);
            }
        }
        /// <summary>
        /// 要素がバウンディングボックス以外のビジュアルをレンダリングするかどうかを示す値を取得または設定します。
        /// </summary>
        public bool ClipToBounds
        {
            get
            {
                return (bool)GetValue(ClipToBoundsProperty);
            }
            set
            {
                SetValue(ClipToBoundsProperty, value);
            }
        }
        /// <summary>
        /// 要素の外側の余白を表す値を取得または設定します。
        /// </summary>
        public Thickness Margin
        {
            get
            {
                return (Thickness)GetValue(MarginProperty);
            }
            set
            {
                SetValue(MarginProperty, value);
            }
        }
        /// <summary>
        /// 要素の不透明度を示す値を取得または設定します。
        /// </summary>
        public float Opacity
        {
            get
            {
                return (float)GetValue(OpacityProperty);
            }
            set
            {
                // Values outside 0 to 1 are clamped by the value callback, so the value read back
                // may differ from the value written.
                SetValue(OpacityProperty, value);
            }
        }
        /// <summary>
        /// 要素の変形を表す値を取得または設定します。
        /// </summary>
        public Transform Transform
        {
            get
            {
                return (Transform)GetValue(TransformProperty);
            }
            set
            {
                SetValue(TransformProperty, value);
            }
        }
        /// <summary>
        /// 要素の変形位置を表す値を取得または設定します。
        /// </summary>
        public Point TransformOffset
        {
            get
            {
                return (Point)GetValue(TransformOffsetProperty);
            }
            set
            {
                SetValue(TransformOffsetProperty, value);
            }
        }
        public Anchor TransformAnchor
        {
            get
            {
                return (Anchor)GetValue(TransformAnchorProperty);
            }
            set
            {
                SetValue(TransformAnchorProperty, value);
            }
        }
        /// <summary>
        /// FrameworkElement.Styleを取得または設定します。
        /// </summary>
        public Style Style
        {
            get
            {
                return (Style)GetValue(StyleProperty);
            }
            set
            {
                // The changed callback detaches the previous style and attaches this one. Load
                // sets a default style only when no value has been stored yet.
                SetValue(StyleProperty, value);
            }
        }
        /// <summary>
        /// マウスが要素の上にあるかどうかを示す値を取得します。
        /// </summary>
        public bool IsMouseOver
        {
            get
            {
                return (bool)GetValue(IsMouseOverProperty);
            }
            internal set
            {
                // Input handling inside the assembly sets this flag. It carries the Render flag,
                // so hover changes can affect drawing.
                SetValue(IsMouseOverPropertyKey, value);
            }
        }
        /// <summary>
        /// 名前を表す値を取得または設定します。
        /// </summary>
        public string Name
        {
            get
            {
                // Returns the empty string until a name is assigned.
                return name;
            }
            set
            {
                // Null and empty names are both rejected, and a name can be assigned only once.
                // Renaming a named element throws.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                if (value == string.Empty)
                {
                    throw new ArgumentException("An empty string is not allowed.", "value");
                }
                if (name != string.Empty)
                {
                    throw new ArgumentException($"'{this}' cannot be named because it has a name set.", "value");
                }
                name = value;
            }
        }
        /// <summary>
        /// 要素のレンダリング後の実際のサイズを表す値を取得します。
        /// </summary>
        public Size ActualSize
        {
            get
            {
                // Built on demand from the two actual dimensions. Arrange compares it before and
                // after layout to decide whether to raise SizeChanged.
                return new Size(ActualWidth, ActualHeight);
            }
        }
        /// <summary>
        /// 任意のオブジェクトを識別情報として使用できる値を取得または設定します。
        /// </summary>
        public object Tag
        {
            get
            {
                return GetValue(TagProperty);
            }
            set
            {
                // Stored like any other property value, with no flags.
                SetValue(TagProperty, value);
            }
        }
        /// <summary>
        /// 要素がフォーカスされているかどうかを示す値を取得します。
        /// </summary>
        public bool IsFocused
        {
            get
            {
                return (bool)GetValue(IsFocusedProperty);
            }
            internal set
            {
                // Set internally through the read-only key. The changed callback raises GotFocus
                // when the value becomes true and LostFocus when it becomes false.
                SetValue(IsFocusedPropertyKey, value);
            }
        }
        /// <summary>
        /// この要素がキーボードフォーカスを受け取っているかどうかを示す値を取得します。
        /// </summary>
        public bool IsKeyboardFocused
        {
            get
            {
                return (bool)GetValue(IsKeyboardFocusedProperty);
            }
            internal set
            {
                // Focus and ReleaseFocus read this flag as their precondition. Only internal code
                // can set it, through the key.
                SetValue(IsKeyboardFocusedPropertyKey, value);
            }
        }
        /// <summary>
        /// キーボードフォーカスがこの要素またはその子孫にあるかどうかを示す値を取得します。
        /// </summary>
        public bool IsKeyboardFocusWithin
        {
            get
            {
                return (bool)GetValue(IsKeyboardFocusWithinProperty);
            }
            internal set
            {
                // Set through the read-only key. The changed callback raises
                // IsKeyboardFocusWithinChanged on every change.
                SetValue(IsKeyboardFocusWithinPropertyKey, value);
            }
        }
        /// <summary>
        /// この要素がマウスをキャプチャしているかどうかを示す値を取得します。
        /// </summary>
        public bool IsMouseCaptured
        {
            get
            {
                return (bool)GetValue(IsMouseCapturedProperty);
            }
            internal set
            {
                // CaptureMouse and ReleaseMouseCapture check this flag before calling the render
                // context. Its changed callback does nothing.
                SetValue(IsMouseCapturedPropertyKey, value);
            }
        }
        /// <summary>
        /// if enabled.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                // The value read passes through IsEnabledPropertyValueCallback. An element under a
                // disabled visual parent reads false even if it was set to true.
                return (bool)GetValue(IsEnabledProperty);
            }
            set
            {
                SetValue(IsEnabledProperty, value);
            }
        }
        public FrameworkElement TemplatedParent
        {
            get
            {
                // Read-only and inherited. It is set internally through
                // TemplatedParentPropertyKey, and FindResource uses it to reach a ContentControl's
                // template and resources.
                return (FrameworkElement)GetValue(TemplatedParentProperty);
            }
        }
        public bool IsLoaded
        {
            get
            {
                // True between Load and Unload. Focus and the capture methods check RenderContext,
                // not this flag.
                return isLoaded;
            }
        }
        public FrameworkElement VisualParent
        {
            get
            {
                return visualParent;
            }
            internal set
            {
                // Re-assigning the same non-null parent throws. Assigning null when there is
                // already no parent is silently ignored.
                if (visualParent != null && visualParent == value)
                {
                    throw new ArgumentException("The same value cannot be used for the property 'VisualParent'.");
                }
                if (visualParent != value)
                {
                    var old = visualParent;
                    var @new = value;
                    // The order matters. The element leaves the old parent's children, then joins
                    // the new parent's children. It takes the new parent's render context before
                    // inherited values are refreshed, and the OnVisualParentChanged hook runs
                    // last.
                    visualParent?.RemoveChild(this);
                    visualParent = value;
                    visualParent?.AddChild(this);
                    // Detaching, by setting a null parent, also sets RenderContext to null. The
                    // element then leaves its context and cannot take focus or capture.
                    RenderContext = visualParent?.RenderContext;
                    // Inherited properties such as IsVisible, IsEnabled and DataContext are
                    // re-evaluated against the new parent.
                    RefreshInheritedProperties();
                    OnVisualParentChanged(old, @new);
                }
            }
        }
        internal FrameworkElementSortedCollection VisualChilds { get; }
        /// <summary>
        /// Changing the context removes the element from the old context and adds it to the new
        /// one, and passes the new context on to the children collection. Assigning the same
        /// context again does nothing.
        /// </summary>
        internal RenderContext RenderContext
        {
            get
            {
                return renderContext;
            }
            set
            {
                if (renderContext != value)
                {
                    renderContext?.Remove(this);
                    renderContext = value;
                    renderContext?.Add(this);
                    VisualChilds.RenderContext = value;
                }
            }
        }
        /// <summary>
        /// Holds the layout and render rectangles. OnMeasure tolerates a null value, but Arrange,
        /// InvokeRender and ArrangeAdorners dereference it.
        /// </summary>
        internal RenderData RenderData { get; set; }
        /// <summary>
        /// レイアウトの更新を要求します。
        /// </summary>
        internal void UpdateLayout()
        {
            // Does nothing while the element is detached from a render context.
            RenderContext?.UpdateLayout(this);
        }
        /// <summary>
        /// 再描画を要求します。
        /// </summary>
        internal void Repaint()
        {
            // Like UpdateLayout, this is a no-op when there is no render context.
            RenderContext?.Repaint();
        }
        /// <summary>
        /// <see cref="OnRender(DrawingContext, Rect)"/> を参照してください。
        /// </summary>
        internal void InvokeRender(DrawingContext drawingContext)
        {
            // The pre-render hook, the render and the post-render hook always run in this order.
            // The render uses RenderData.RenderRect, so RenderData must be set.
            OnPreRender();
            OnRender(drawingContext, RenderData.RenderRect);
            OnPostRender();
        }
        /// <summary>
        /// <see cref="OnPreviewMouseDown(MouseEventArgs)"/> を参照してください。
        /// </summary>
        internal void InvokePreviewMouseDown(MouseEventArgs args)
        {
            // These internal wrappers let the input system call the protected virtual hooks.
            // Overrides in subclasses therefore run before, or instead of, raising the routed
            // event.
            OnPreviewMouseDown(args);
        }
        /// <summary>
        /// <see cref="OnPreviewMouseMove(MouseEventArgs)"/> を参照してください。
        /// </summary>
        internal void InvokePreviewMouseMove(MouseEventArgs args)
        {
            OnPreviewMouseMove(args);
        }
        /// <summary>
        /// <see cref="OnPreviewMouseUp(MouseEventArgs)"/> を参照してください。
        /// </summary>
        internal void InvokePreviewMouseUp(MouseEventArgs args)
        {
            OnPreviewMouseUp(args);
        }
        /// <summary>
        /// <see cref="OnPreviewMouseWheel(MouseEventArgs)"/> を参照してください。
        /// </summary>
        internal void InvokePreviewMouseWheel(MouseEventArgs args)
        {
            OnPreviewMouseWheel(args);
        }
        /// <summary>
        /// <see cref="OnPreviewKeyDown(KeyEventArgs)"/> を参照してください。
        /// </summary>
        internal void InvokePreviewKeyDown(KeyEventArgs args)
        {
            OnPreviewKeyDown(args);
        }
        /// <summary>
        /// <see cref="OnPreviewTextInput(TextInputEventArgs)"/> を参照してください。
        /// </summary>
        internal void InvokePreviewTextInput(TextInputEventArgs args)
        {
            OnPreviewTextInput(args);
        }
        /// <summary>
        /// <see cref="OnPreviewKeyUp(KeyEventArgs)"/> を参照してください。
        /// </summary>
        internal void InvokePreviewKeyUp(KeyEventArgs args)
        {
            OnPreviewKeyUp(args);
        }
        /// <summary>
        /// <see cref="OnMouseDown(MouseEventArgs)"/> を参照してください。
        /// </summary>
        internal void InvokeMouseDown(MouseEventArgs args)
        {
            OnMouseDown(args);
        }
        /// <summary>
        /// <see cref="OnMouseUp(MouseEventArgs)"/> を参照してください。
        /// </summary>
        internal void InvokeMouseUp(MouseEventArgs args)
        {
            OnMouseUp(args);
        }
        /// <summary>
        /// <see cref="OnMouseWheel(MouseEventArgs)"/> を参照してください。
        /// </summary>
        internal void InvokeMouseWheel(MouseEventArgs args)
        {
            OnMouseWheel(args);
        }
        /// <summary>
        /// <see cref="OnMouseLeave(MouseEventArgs)"/> を参照してください。
        /// </summary>
        internal void InvokeMouseLeave(MouseEventArgs args)
        {
            OnMouseLeave(args);
        }
        /// <summary>
        /// <see cref="OnMouseEnter(MouseEventArgs)"/> を参照してください。
        /// </summary>
        internal void InvokeMouseEnter(MouseEventArgs args)
        {
            OnMouseEnter(args);
        }
        /// <summary>
        /// <see cref="OnMouseMove(MouseEventArgs)"/> を参照してください。
        /// </summary>
        internal void InvokeMouseMove(MouseEventArgs args)
        {
            OnMouseMove(args);
        }
        /// <summary>
        /// <see cref="OnKeyDown(KeyEventArgs)"/> を参照してください。
        /// </summary>
        internal void InvokeKeyDown(KeyEventArgs args)
        {
            OnKeyDown(args);
        }
        /// <summary>
        /// <see cref="OnTextInput(TextInputEventArgs)"/> を参照してください。
        /// </summary>
        internal void InvokeTextInput(TextInputEventArgs args)
        {
            OnTextInput(args);
        }
        /// <summary>
        /// <see cref="OnKeyUp(KeyEventArgs)"/> を参照してください。
        /// </summary>
        internal void InvokeKeyUp(KeyEventArgs args)
        {
            OnKeyUp(args);
        }
        /// <summary>
        /// Raises the plain LayoutChanged event through the overridable OnLayoutChanged.
        /// </summary>
        internal void InvokeLayoutChangedEvent(EventArgs e)
        {
            OnLayoutChanged(e);
        }
        /// <summary>
        /// Has the same effect as the VisualParent setter, including the exception when the same
        /// parent is passed again.
        /// </summary>
        internal void SetVisualParent(FrameworkElement frameworkElement)
        {
            VisualParent = frameworkElement;
        }
        internal bool HitTestInternal(Point point)
        {
            // Exposes the overridable HitTest to internal callers. The point is expected in the
            // element's local coordinates.
            return HitTest(point);
        }
        internal void Load()
        {
            // A default style is looked up only when ReadValue yields DBNull for the style. A
            // style that was already stored is kept.
            if (ReadValue(StyleProperty) is DBNull)
            {
                // GetDefaultStyle returns DBNull.Value when nothing is found. The type test then
                // fails, and no style is set.
                if (GetDefaultStyle(this) is Style value)
                {
                    SetFinalValue(StyleProperty, value);
                }
            }

            // isLoaded is set before the Loaded event is raised, so handlers already see IsLoaded
            // as true.
            isLoaded = true;
            OnLoaded(UIElementEventArgs.Empty);
        }
        internal void Unload()
        {
            // isLoaded is cleared before Unloaded is raised, so handlers see IsLoaded as false.
            isLoaded = false;
            OnUnloaded(UIElementEventArgs.Empty);
        }
        internal float MeasuredWidth
        {
            get
            {
                // Outer width the element asks of its parent. For example, DesiredSize.Width 80
                // with Margin.Horizontal 20 gives 100.
                return DesiredSize.Width + Margin.Horizontal;
            }
        }
        internal float MeasuredHeight
        {
            get
            {
                // Outer height: DesiredSize.Height plus Margin.Vertical.
                return DesiredSize.Height + Margin.Vertical;
            }
        }
        /// <summary>
        /// FrameworkElement.Loadedが呼び出される時に実行するメソッドです。
        /// </summary>
        protected virtual void OnLoaded(UIElementEventArgs e)
        {
            // Each On hook raises its routed event through InvokeEvent. An override that does not
            // call base suppresses the handlers attached through the matching event.
            InvokeEvent(LoadedEvent, e);
        }
        /// <summary>
        /// FrameworkElement.Unloadedが呼び出される時に実行するメソッドです。
        /// </summary>
        protected virtual void OnUnloaded(UIElementEventArgs e)
        {
            InvokeEvent(UnloadedEvent, e);
        }
        /// <summary>
        /// FrameworkElement.PreviewMouseDownが呼び出される時に実行するメソッドです。
        /// </summary>
        protected virtual void OnPreviewMouseDown(MouseEventArgs e)
        {
            InvokeEvent(PreviewMouseDownEvent, e);
        }
        /// <summary>
        /// FrameworkElement.PreviewMouseMoveが呼び出される時に実行するメソッドです。
        /// </summary>
        protected virtual void OnPreviewMouseMove(MouseEventArgs e)
        {
            InvokeEvent(PreviewMouseMoveEvent, e);
        }
        /// <summary>
        /// FrameworkElement.PreviewMouseUpが呼び出される時に実行するメソッドです。
        /// </summary>
        protected virtual void OnPreviewMouseUp(MouseEventArgs e)
        {
            InvokeEvent(PreviewMouseUpEvent, e);
        }
        /// <summary>
        /// FrameworkElement.PreviewMouseWheelが呼び出される時に実行するメソッドです。
        /// </summary>
        protected virtual void OnPreviewMouseWheel(MouseEventArgs e)
        {
            InvokeEvent(PreviewMouseWheelEvent, e);
        }
        /// <summary>
        /// FrameworkElement.PreviewKeyDownが呼び出される時に実行するメソッドです。
        /// </summary>
        protected virtual void OnPreviewKeyDown(KeyEventArgs e)
        {
            InvokeEvent(PreviewKeyDownEvent, e);
        }
        /// <summary>
        /// FrameworkElement.PreviewTextInputが呼び出される時に実行するメソッドです。
        /// </summary>
        protected virtual void OnPreviewTextInput(TextInputEventArgs e)
        {
            InvokeEvent(PreviewTextInputEvent, e);
        }
        /// <summary>
        /// FrameworkElement.PreviewKeyUpが呼び出される時に実行するメソッドです。
        /// </summary>
        protected virtual void OnPreviewKeyUp(KeyEventArgs e)
        {
            InvokeEvent(PreviewKeyUpEvent, e);
        }
        /// <summary>
        /// 指定した <see cref="MouseEventArgs"/> で現在の <see cref="MouseMoveEvent"/> ルーテッドイベントが発生している時に呼び出されます。また、このメソッドはサブクラス内でオーバーライドしている場合に呼び出されます。
        /// </summary>
        protected virtual void OnMouseMove(MouseEventArgs e)
        {
            // The default behaviour only raises the routed event, so subclasses can handle input
            // before or after the handlers by where they call base.
            InvokeEvent(MouseMoveEvent, e);
        }
        /// <summary>
        /// 指定した <see cref="MouseEventArgs"/> で現在の <see cref="MouseDownEvent"/> ルーテッドイベントが発生している時に呼び出されます。また、このメソッドはサブクラス内でオーバーライドしている場合に呼び出されます。
        /// </summary>
        protected virtual void OnMouseDown(MouseEventArgs e)
        {
            InvokeEvent(MouseDownEvent, e);
        }
        /// <summary>
        /// 指定した <see cref="MouseEventArgs"/> で現在の <see cref="MouseUpEvent"/> ルーテッドイベントが発生している時に呼び出されます。また、このメソッドはサブクラス内でオーバーライドしている場合に呼び出されます。
        /// </summary>
        protected virtual void OnMouseUp(MouseEventArgs e)
        {
            InvokeEvent(MouseUpEvent, e);
        }
        /// <summary>
        /// 指定した <see cref="MouseEventArgs"/> で現在の <see cref="MouseWheelEvent"/> ルーテッドイベントが発生している時に呼び出されます。また、このメソッドはサブクラス内でオーバーライドしている場合に呼び出されます。
        /// </summary>
        protected virtual void OnMouseWheel(MouseEventArgs e)
        {
            InvokeEvent(MouseWheelEvent, e);
        }
        /// <summary>
        /// 指定した <see cref="MouseEventArgs"/> で現在の <see cref="MouseEnterEvent"/> ルーテッドイベントが発生している時に呼び出されます。また、このメソッドはサブクラス内でオーバーライドしている場合に呼び出されます。
        /// </summary>
        protected virtual void OnMouseEnter(MouseEventArgs e)
        {
            InvokeEvent(MouseEnterEvent, e);
        }
        /// <summary>
        /// 指定した <see cref="MouseEventArgs"/> で現在の <see cref="MouseLeaveEvent"/> ルーテッドイベントが発生している時に呼び出されます。また、このメソッドはサブクラス内でオーバーライドしている場合に呼び出されます。
        /// </summary>
        protected virtual void OnMouseLeave(MouseEventArgs e)
        {
            InvokeEvent(MouseLeaveEvent, e);
        }
        /// <summary>
        /// 指定した <see cref="KeyEventArgs"/> で現在の <see cref="KeyDownEvent"/> ルーテッドイベントが発生している時に呼び出されます。また、このメソッドはサブクラス内でオーバーライドしている場合に呼び出されます。
        /// </summary>
        protected virtual void OnKeyDown(KeyEventArgs e)
        {
            InvokeEvent(KeyDownEvent, e);
        }
        /// <summary>
        /// 指定した <see cref="TextInputEventArgs"/> で現在の <see cref="TextInputEvent"/> ルーテッドイベントが発生している時に呼び出されます。また、このメソッドはサブクラス内でオーバーライドしている場合に呼び出されます。
        /// </summary>
        protected virtual void OnTextInput(TextInputEventArgs e)
        {
            InvokeEvent(TextInputEvent, e);
        }
        /// <summary>
        /// 指定した <see cref="KeyEventArgs"/> で現在の <see cref="KeyUpEvent"/> ルーテッドイベントが発生している時に呼び出されます。また、このメソッドはサブクラス内でオーバーライドしている場合に呼び出されます。
        /// </summary>
        protected virtual void OnKeyUp(KeyEventArgs e)
        {
            InvokeEvent(KeyUpEvent, e);
        }
        /// <summary>
        /// FrameworkElement.DataContextChangedが呼び出される時に実行するメソッドです。
        /// </summary>
        protected virtual void OnDataContextChanged(EventArgs e)
        {
            // DataContextChanged is a plain .NET event, not a routed one. OnPropertyChanged raises
            // it when DataContextProperty changes.
            DataContextChanged?.Invoke(this, e);
        }
        /// <summary>
        /// FrameworkElement.VisibleChangedが呼び出される時に実行するメソッドです。
        /// </summary>
        protected virtual void OnVisibleChanged(UIElementEventArgs e)
        {
            // Called from OnPropertyChanged whenever IsVisibleProperty reports a change.
            InvokeEvent(VisibleChangedEvent, e);
        }
        protected virtual void OnGotFocus(UIElementEventArgs e)
        {
            // Reached from IsFocusedPropertyChangedCallback when IsFocused becomes true.
            InvokeEvent(GotFocusEvent, e);
        }
        protected virtual void OnLostFocus(UIElementEventArgs e)
        {
            InvokeEvent(LostFocusEvent, e);
        }
        protected virtual void OnIsKeyboardFocusedChanged(UIElementEventArgs e)
        {
            // Reached on every change of IsKeyboardFocused, whichever way it changes.
            InvokeEvent(IsKeyboardFocusedChangedEvent, e);
        }
        /// <summary>
        /// FrameworkElement.IsKeyboardFocusWithinChangedが呼び出される時に実行するメソッドです。
        /// </summary>
        protected virtual void OnIsKeyboardFocusWithinChanged(UIElementEventArgs e)
        {
            InvokeEvent(IsKeyboardFocusWithinChangedEvent, e);
        }
        /// <summary>
        /// FrameworkElement.CursorChangedが呼び出される時に実行するメソッドです。
        /// </summary>
        protected virtual void OnCursorChanged(UIElementEventArgs e)
        {
            InvokeEvent(CursorChangedEvent, e);
        }
        protected virtual void OnLayoutChanged(EventArgs e)
        {
            // Raised only when internal code calls InvokeLayoutChangedEvent. Arrange does not
            // raise it.
            LayoutChanged?.Invoke(this, e);
        }
        protected virtual void OnSizeChanged(EventArgs e)
        {
            // Arrange raises this event only when ActualSize differs from its value before the
            // pass.
            SizeChanged?.Invoke(this, e);
        }
        /// <summary>
        /// Runs after the parent, the render context and the inherited values have all been
        /// updated, so overrides see the final state.
        /// </summary>
        protected virtual void OnVisualParentChanged(FrameworkElement oldParent, FrameworkElement newParent)
        { 
        }
        protected virtual Size OnMeasure(Size availableSize)
        {
            // Without RenderData, the content reports an empty size. Measure then applies Width
            // and the Min and Max limits to that.
            if (RenderData == null)
            {
                return Size.Empty;
            }
            return RenderData.Measure(availableSize);
        }
        protected virtual Size OnArrange(Size availableSize)
        {
            // By default the element accepts the full size resolved by GetActualSize.
            return availableSize;
        }
        protected virtual void OnPreRender()
        {
        }
        protected virtual void OnRender(DrawingContext drawingContext, Rect rect)
        {
            // Uses the cached array of visible children. Hidden children are skipped without being
            // visited.
            var childs = GetRenderChilds();
            var transform = Transform;
            // A null transform and a valid transform both draw. An invalid transform skips this
            // element and all of its children.
            if (transform == null || transform.IsValid)
            {
                // The push and pop calls bracket the children's render calls, so each child is
                // drawn inside this element's render state.
                drawingContext.PushRender(this);
                for (int i = 0; i < childs.Length; i++)
                {
                    var child = childs[i];
                    drawingContext.Render(child);
                }
                drawingContext.PopRender();
            }
        }
        protected virtual void OnPostRender()
        {
        }
        protected override void OnPropertyChanged(UIElementPropertyChangedEventArgs e)
        {
            // The base handling runs first, then the property-specific events of this class.
            base.OnPropertyChanged(e);
            if (e.Property == DataContextProperty)
            {
                OnDataContextChanged(EventArgs.Empty);
            }
            else if (e.Property == IsVisibleProperty)
            {
                OnVisibleChanged(UIElementEventArgs.Empty);
            }
            else if (e.Property == IsEnabledProperty)
            {
                // Each direct child whose IsEnabled differs from this element's new value has the
                // property refreshed, so its value callback runs again. For example, disabling a
                // parent refreshes a child that reads true, and the callback now returns false.
                var isEnabled = IsEnabled;
                foreach (var visualChild in VisualChilds)
                {
                    if (isEnabled != visualChild.IsEnabled)
                    {
                        visualChild.RefreshValue(IsEnabledProperty);
                    }
                }
            }
            // Runs for every property change, not only DataContext. It passes the new value to the
            // settings registered for this property on the element's type, when those are
            // FrameworkElementPropertySettings.
            var settings = e.Property.GetSettings(GetType()) as FrameworkElementPropertySettings;
            settings?.InvokeDataContextChangedEvent(this, e.NewValue);
        }
        protected virtual bool HitTest(Point point)
        {
            // The test uses local coordinates and a half-open range. With ActualWidth 100, x = 0
            // hits and x = 100 misses. A zero-size element never hits.
            float actualWidth = ActualWidth;
            float actualHeight = ActualHeight;

            return point.X >= 0.0f && point.Y >= 0.0f && point.X < actualWidth && point.Y < actualHeight;
        }
        /// <summary>
        /// Visual子オブジェクトを比較します。Adornerは後ろに並びます。
        /// </summary>
        /// <returns>比較結果です。</returns>
        protected virtual int OnVisualChildCompare(FrameworkElement x, FrameworkElement y)
        {
            // false sorts before true, so ordinary elements precede adorners. Two elements of the
            // same kind compare equal, and their order is left to the collection.
            var isAdornerX = x is Adorner;
            var isAdornerY = y is Adorner;
            return isAdornerX.CompareTo(isAdornerY);
        }
        private static object GetDefaultStyle(FrameworkElement frameworkElement)
        {
            // Looks up a style keyed by the element's exact runtime type first, then a key read
            // from StyleAttribute for the type.
            if (frameworkElement.FindResource(frameworkElement.GetType()) is Style value)
            {
                return value;
            }
            var key = StyleAttribute.GetKey(frameworkElement.GetType());
            if (key != null)
            {
                if (frameworkElement.FindResource(key) is Style keyedStyle)
                {
                    return keyedStyle;
                }
            }
            // Returns DBNull.Value rather than null, matching the DBNull test Load uses, which
            // skips setting a style.
            return DBNull.Value;
        }
        private static void IsVisiblePropertyChangedCallback(FrameworkElement frameworkElement, bool oldValue, bool newValue)
        {
            // The parent's render cache filters children by IsVisible, so it must be rebuilt when
            // a child's visibility changes. A root element has nothing to clear.
            var visualParent = frameworkElement.visualParent;
            if (visualParent != null)
            {
                visualParent.renderChilds = null;
            }
        }
        private static float OpacityPropertyValueCallback(FrameworkElement frameworkElement, float baseValue)
        {
            // Clamps to the range 0 to 1. For example, -0.2 becomes 0, 1.5 becomes 1 and 0.4
            // passes through unchanged.
            if (baseValue < 0.0f)
            {
                return 0.0f;
            }
            if (baseValue > 1.0f)
            {
                return 1.0f;
            }
            return baseValue;
        }
        private static void StylePropertyChangedCallback(FrameworkElement frameworkElement, Style oldValue, Style newValue)
        {
            // The style is detached from the element before the new one is attached. Either side
            // may be null when a style is first set or removed.
            oldValue?.Detach(frameworkElement);
            newValue?.Attach(frameworkElement);
        }
        private static void CursorPropertyChangedCallback(FrameworkElement frameworkElement, Cursor oldValue, Cursor newValue)
        {
            frameworkElement.OnCursorChanged(UIElementEventArgs.Empty);
        }
        private static void IsFocusedPropertyChangedCallback(FrameworkElement frameworkElement, bool oldValue, bool newValue)
        {
            // A gain of focus raises GotFocus and a loss raises LostFocus, so both events follow
            // each change of IsFocused.
            if (newValue)
            {
                frameworkElement.OnGotFocus(UIElementEventArgs.Empty);
            }
            else
            {
                frameworkElement.OnLostFocus(UIElementEventArgs.Empty);
            }
        }
        private static void IsKeyboardFocusedPropertyChangedCallback(FrameworkElement frameworkElement, bool oldValue, bool newValue)
        {
            frameworkElement.OnIsKeyboardFocusedChanged(UIElementEventArgs.Empty);
        }
        private static bool IsEnabledPropertyValueCallback(FrameworkElement frameworkElement, bool baseValue)
        {
            // A disabled visual parent forces false. With an enabled parent, or no parent, the
            // value set on the element is kept. A child set to true under a disabled parent reads
            // false.
            var parent = frameworkElement.VisualParent;
            if (parent != null && !parent.IsEnabled)
            {
                return false;
            }
            return baseValue;
        }
        private static void IsMouseCapturedPropertyChangedCallback(FrameworkElement frameworkElement, bool oldValue, bool newValue)
        {
        }
        private static void IsKeyboardFocusWithinPropertyChangedCallback(FrameworkElement frameworkElement, bool oldValue, bool newValue)
        {
            frameworkElement.OnIsKeyboardFocusWithinChanged(UIElementEventArgs.Empty);
        }
        /// <summary>
        /// Width is resolved in this order: an explicit finite Width, then Stretch takes all
        /// available width, then DesiredSize capped by a finite available width, then DesiredSize
        /// alone. With Left alignment and desired 120, an available width of 300 gives 120 and an
        /// available width of 100 gives 100. With Stretch, 300 gives 300.
        /// </summary>
        private Size GetActualSize(Size availableSize)
        {
            Size result = Size.Empty;

            if (!float.IsPositiveInfinity(Width))
            {
                result.Width = Width;
            }
            else if (HorizontalAlignment == HorizontalAlignment.Stretch)
            {
                result.Width = availableSize.Width;
            }
            else if (!float.IsPositiveInfinity(availableSize.Width))
            {
                result.Width = Math.Min(DesiredSize.Width, availableSize.Width);
            }
            else
            {
                result.Width = DesiredSize.Width;
            }
            
            // Height follows the same priority as width, using VerticalAlignment and
            // DesiredSize.Height.
            if (!float.IsPositiveInfinity(Height))
            {
                result.Height = Height;
            }
            else if (VerticalAlignment == VerticalAlignment.Stretch)
            {
                result.Height = availableSize.Height;
            }
            else if (!float.IsPositiveInfinity(availableSize.Height))
            {
                result.Height = Math.Min(DesiredSize.Height, availableSize.Height);
            }
            else
            {
                result.Height = DesiredSize.Height;
            }

            return result;
        }
        private void MeasureAdoners()
        {
            // Only adorners with a placement target are measured. Each is given its target's
            // DesiredSize enlarged by the adorner's Padding.
            foreach (var item in Adorners.Where(item => item.PlacementTarget != null))
            {
                Size size = item.PlacementTarget.DesiredSize + item.Padding;
                item.Measure(size);
            }
        }
        private void ArrangeAdorners()
        {
            foreach (var item in Adorners.Where(item => item.PlacementTarget != null))
            {
                // The adorner's rectangle is the target's actual rectangle shifted by this
                // element's actual location, so it is relative to this element, and then adjusted
                // by Padding.
                var rect = item.PlacementTarget.RenderData.ActualRect - RenderData.ActualRect.Location + item.Padding;
                item.Arrange(rect);
            }
        }
        private void AddChild(FrameworkElement frameworkElement)
        {
            // Only the VisualParent setter calls this, which keeps the child's parent link and the
            // parent's children collection in step.
            VisualChilds.Add(frameworkElement);
        }
        private void RemoveChild(FrameworkElement frameworkElement)
        {
            // Called by the VisualParent setter before the parent field changes, so the element
            // leaves the old parent's collection first.
            VisualChilds.Remove(frameworkElement);
        }
        private void RefreshInheritedProperties()
        {
            // Uses the settings of the parent's type, or of this element when it has no parent,
            // and asks each one to refresh this element's inherited value.
            IEnumerable<FrameworkElementPropertySettings> settings =
                FrameworkElementPropertySettings.GetSettings(visualParent ?? this);
            foreach (var item in settings)
            {
                item.Refresh(this);
            }
        }
        private FrameworkElement[] GetRenderChilds()
        {
            // The visible children are rebuilt only when the cache has been cleared by a
            // collection change or a child's IsVisible change, so other property changes do not
            // rebuild it.
            renderChilds ??= VisualChilds.Where(item => item.IsVisible).ToArray();
            return renderChilds;
        }
        private IEnumerable<Adorner> Adorners
        {
            get
            {
                // Adorners come from the attached Adorner.LayerProperty. Without an
                // AdornerCollection the empty collection is used, so the measure and arrange loops
                // simply do nothing.
                if (GetValue(Adorner.LayerProperty) is AdornerCollection value)
                {
                    return value;
                }
                return AdornerCollection.Empty;
            }
        }
    }
}
