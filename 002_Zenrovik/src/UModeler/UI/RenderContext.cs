/*
 * Drives one retained element tree from single IMGUI events. Each Render call snapshots the
 * current Unity event, creates render data for elements added since the last pass, runs a preview
 * pass and then a bubbling pass for mouse, wheel, key and text input, lays the root out on Layout
 * and Repaint events, draws the tree and returns the union of the drawn clipping rectangles. Add
 * and Remove are deferred or applied depending on whether a pass is running. Drawing nests
 * PushRender, Render and PopRender, keeping one stack for the current transform and one for
 * clipping parents. Capture and keyboard focus keep ancestor arrays that the input passes walk
 * instead of hit testing, and every constructed context sits in a static list until disposed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Zenrovik.UModeler.UI;
using Zenrovik.UModeler.UI.Controls;
using Zenrovik.UModeler.UI.Data;
using Zenrovik.UModeler.UI.Input;
using Zenrovik.UModeler.UI.Media;
using Zenrovik.UModeler.UI.RenderDatas;
using UnityEngine;
using Rect = Zenrovik.UModeler.UI.Data.Rect;

namespace Zenrovik.UModeler.UI {
    /// <summary>
    /// Subclasses supply the Application, repaint requests and cursor drawing. The base class owns
    /// event routing, layout and render-data bookkeeping for its Root control.
    /// </summary>
    public abstract class RenderContext : IDisposable, INotifyPropertyChanged {
        /// <summary>
        /// Length of the per-button arrays; an event's button number is used directly as the index
        /// into them.
        /// </summary>
        private const int maxButtons = 10;

        /// <summary>
        /// Maps an element type to the generic RenderData type that draws it. The static
        /// constructor fills it once and CreateRenderData reads it.
        /// </summary>
        private static readonly Dictionary<Type, Type> dataTypeByType = new Dictionary<Type, Type>();
        /// <summary>
        /// Attached flag registered as inherited and with the Render flag; read and written only
        /// through GetUseSemiTransparency and SetUseSemiTransparency.
        /// </summary>
        public static readonly UIElementProperty UseSemiTransparencyProperty = UIElementProperty.RegisterAttached<RenderContext, bool, FrameworkElement>("GetUseSemiTransparency", FrameworkElementPropertyFlags.Inherits | FrameworkElementPropertyFlags.Render);
        /// <summary>
        /// Every live context: constructors add themselves as their last step and Dispose removes
        /// them.
        /// </summary>
        private static readonly ObservableCollection<RenderContext> renderContextList = new ObservableCollection<RenderContext>();

        // 스크롤바를 일정하게보기위해서...
        public static float VerticalScrollbar { get; set; } = 13f;
        public static float HorizontalScrollbar { get; set; } = 13f;

        /// <summary>
        /// Scans every type of the startup assemblies for concrete RenderData classes that carry a
        /// RenderDataAttribute and keys each by the attribute's Type. ToDictionary throws when two
        /// such classes name the same Type, and that exception fails initialization of
        /// RenderContext itself.
        /// </summary>
        static RenderContext() {
            RenderContext.dataTypeByType = Zenrovik.UModeler.Models.StartupAssemblies.Items
                .SelectMany(assembly => assembly.GetTypes(), (assembly, type) => new { assembly, type })
                .Where(a => typeof(RenderData).IsAssignableFrom(a.type) && a.type.IsClass && !a.type.IsAbstract)
                .Select(a => new { a.type, attribute = Attribute.GetCustomAttribute(a.type, typeof(RenderDataAttribute)) as RenderDataAttribute })
                .Where(a => a.attribute != null)
                .Select(a => new { DataType = a.type, a.attribute.Type })
                .ToDictionary(item => item.Type, item => item.DataType);

            // Built over the same list that constructors and Dispose change, so it follows
            // contexts as they are created and disposed.
            RenderContexts = new RenderContextCollection(RenderContext.renderContextList);
        }
        /// <summary>
        /// Setters of Name, IsEnabled, IsActive and RequiresRepaint all go through obj. It is
        /// created after OnInitialize, so setting those properties from an OnInitialize override
        /// would dereference a null field.
        /// </summary>
        private readonly Zenrovik.UModeler.Models.PropertiesObject obj;
        /// <summary>
        /// Elements between PushRender and PopRender, innermost on top; the location of the top
        /// element becomes transform.
        /// </summary>
        private readonly Stack<FrameworkElement> frameworkElementStack = new Stack<FrameworkElement>();
        /// <summary>
        /// Elements added while no pass is running; their render data is created at the start of
        /// the next Measure or Render, in the order added.
        /// </summary>
        private readonly List<FrameworkElement> initializeList = new List<FrameworkElement>();
        /// <summary>
        /// Elements removed during a pass; their render data is released after drawing, or on
        /// Dispose, newest first.
        /// </summary>
        private readonly List<FrameworkElement> releaseList = new List<FrameworkElement>();
        private readonly RenderDataCollection renderDatas;
        private readonly List<Button> defaultButtonList = new List<Button>();
        private readonly List<Button> cancelButtonList = new List<Button>();
        /// <summary>
        /// ClipToBounds elements whose OnRender is running, innermost on top; the top is handed to
        /// RenderData.Update as the clipping parent of whatever renders inside it. Render clears it
        /// in its finally block, so a pass that throws leaves nothing behind.
        /// </summary>
        private readonly Stack<FrameworkElement> relativeStack = new Stack<FrameworkElement>();
        /// <summary>
        /// For each button, the element the bubbling MouseDown starts from: the deepest element the
        /// preview pass reached without the event being handled. It is null after a handled preview
        /// and cleared once the bubble runs.
        /// </summary>
        private readonly FrameworkElement[] mouseDownElements = new FrameworkElement[RenderContext.maxButtons];
        /// <summary>
        /// Same as mouseDownElements, for the bubbling MouseUp.
        /// </summary>
        private readonly FrameworkElement[] mouseUpElements = new FrameworkElement[RenderContext.maxButtons];
        /// <summary>
        /// Per-button state copied into every MouseEventArgs. Released lasts one pass and
        /// UpdateButtonStates turns it into None.
        /// </summary>
        private readonly MouseButtonState[] buttonStates = new MouseButtonState[RenderContext.maxButtons];
        /// <summary>
        /// One RenderState per pushed element, created with the offset of the current pass and
        /// disposed when the element is popped.
        /// </summary>
        private readonly Stack<RenderState> renderStateStack = new Stack<RenderState>();
        private readonly DrawingContext drawingContext;
        private string name = string.Empty;
        private bool isEnabled = true;
        private bool isRendering;
        private bool isDisposed;
        private bool isActive;
        /// <summary>
        /// Starts true so the first Layout or Repaint event measures and arranges the root.
        /// </summary>
        private bool isLayoutChanged = true;
        /// <summary>
        /// True when the mouse position differs from the position of the previous pass.
        /// </summary>
        private bool isMoved;
        private bool isMouseMoveEvent;
        private bool requiresRepaint;
        /// <summary>
        /// Incremented once per Render pass and wraps to 0 after long.MaxValue. Each rendered
        /// element's render data is stamped with it, and GetVisible compares the two.
        /// </summary>
        private long frameID;
        private Point transform;
        private Rect layoutRect;
        private Rect screenRect;
        private Rect boundsRect;
        /// <summary>
        /// Draw-order counter: reset to 0 per pass and stamped onto each rendered element's
        /// RenderData.Index.
        /// </summary>
        private long renderIndex;
        private RenderData eventData;
        private int renderDataCount;
        /// <summary>
        /// Translation from GetOffset for the current pass, stored in every RenderState pushed
        /// during it.
        /// </summary>
        private Matrix4x4 offset;
        private Point point;
        private EventType eventType;
        private int button;
        private int clickCount;
        private Point delta;
        private char character;
        private KeyCode keyCode;
        private EventModifiers modifiers;
        /// <summary>
        /// Keyboard focus chain ordered from Root down to the keyboard-focused element. When
        /// nothing has keyboard focus it holds Root alone, so key passes still reach Root.
        /// </summary>
        private FrameworkElement[] keyboardFocusedElements = new FrameworkElement[0];
        /// <summary>
        /// Capture path ordered from the outermost ancestor down to the captured element. It holds
        /// only hit-test-visible elements, and every mouse pass walks it instead of hit testing
        /// while capture lasts.
        /// </summary>
        private FrameworkElement[] mouseCapturedElements = new FrameworkElement[0];
        /// <summary>
        /// Hover path from the last hover update, outermost first; the next update compares against
        /// it to flip IsMouseOver.
        /// </summary>
        private FrameworkElement[] mouseOverElements = new FrameworkElement[0];
        /// <summary>
        /// An element that was unloaded while it held both keyboard and logical focus. When it
        /// loads again, KeyboardFocusedElementCache_Loaded gives focus back.
        /// </summary>
        private FrameworkElement keyboardFocusedElementCache;
        /// <summary>
        /// Follows focusedElement only while the context is active; key and text events are routed
        /// from here.
        /// </summary>
        private FrameworkElement keyboardFocusedElement;
        private FrameworkElement mouseCapturedElement;
        private FrameworkElement mouseOverElement;
        /// <summary>
        /// Logical focus. It survives deactivation so OnIsActivePropertyChanged can restore
        /// keyboard focus to it.
        /// </summary>
        private FrameworkElement focusedElement;

        /// <summary>
        /// Throws on a null name or control. Root is given this context before renderDatas is built
        /// over it, and OnInitialize runs before obj and the drawing context exist. The context
        /// joins the static list only after every field is set.
        /// </summary>
        protected RenderContext(string name, Control control, RenderContextType type) {
            this.name = name ?? throw new ArgumentNullException(nameof(name));
            this.Root = control ?? throw new ArgumentNullException(nameof(control));
            this.Root.RenderContext = this;
            this.keyboardFocusedElements = new FrameworkElement[] { this.Root };
            this.Type = type;
            this.renderDatas = new RenderDataCollection(control, this.CreateRenderData);
            this.OnInitialize();
            this.obj = new Zenrovik.UModeler.Models.PropertiesObject(this);
            this.drawingContext = new DrawingContext(this);
            RenderContext.renderContextList.Add(this);
        }

        /// <summary>
        /// Asks the host to draw again. Update calls it when animations advance, and UpdateLayout
        /// calls it when layout is invalidated.
        /// </summary>
        public abstract bool Repaint();
        protected abstract void RenderCursor(Rect rect, Cursor cursor);
        public override string ToString() => this.Name;
        public static bool GetUseSemiTransparency(FrameworkElement frameworkElement) => (bool)frameworkElement.GetValue(RenderContext.UseSemiTransparencyProperty);
        public static void SetUseSemiTransparency(FrameworkElement frameworkElement, bool value) => frameworkElement.SetValue(RenderContext.UseSemiTransparencyProperty, value);

        /// <summary>
        /// Throws for a null or unloaded element instead of returning an empty rect; the rectangle
        /// comes from the element's render data as of its last layout.
        /// </summary>
        public static Rect GetActualRect(FrameworkElement frameworkElement) {
            if(frameworkElement == null) {
                throw new ArgumentNullException(nameof(frameworkElement));
            }
            if(frameworkElement.IsLoaded == false) {
                throw new ArgumentException(string.Format("'{0}' is not loaded.", frameworkElement), nameof(frameworkElement));
            }
            return frameworkElement.RenderData.ActualRect;
        }

        /// <summary>
        /// Subtracts the element's render location from the point. For example, point (120, 40)
        /// with location (100, 30) gives (20, 10). Unlike GetActualRect, it checks RenderData
        /// directly and throws InvalidOperationException.
        /// </summary>
        public static Point RelativeTo(FrameworkElement frameworkElement, Point point) {
            if(frameworkElement == null) {
                throw new ArgumentNullException(nameof(frameworkElement));
            }
            if(frameworkElement.RenderData == null) {
                throw new InvalidOperationException(string.Format("'{0}' is not loaded.", frameworkElement));
            }
            return point - frameworkElement.RenderData.Location;
        }

        public static RenderContext GetRenderContext(FrameworkElement frameworkElement) {
            if(frameworkElement == null) {
                throw new ArgumentNullException(nameof(frameworkElement));
            }
            return frameworkElement.RenderContext;
        }

        /// <summary>
        /// The four converters wrap Unity's GUIUtility conversions between GUI and screen
        /// coordinates, going through the casts to and from Unity's vector and rect types.
        /// </summary>
        public static Point PointToScreen(Point point) {
            return (Point)UnityEngine.GUIUtility.GUIToScreenPoint((UnityEngine.Vector2)point);
        }

        public static Point PointToLocal(Point point) {
            return (Point)UnityEngine.GUIUtility.ScreenToGUIPoint((UnityEngine.Vector2)point);
        }

        public static Rect RectToScreen(Rect point) {
            return (Rect)UnityEngine.GUIUtility.GUIToScreenRect((UnityEngine.Rect)point);
        }

        public static Rect RectToLocal(Rect point) {
            return (Rect)UnityEngine.GUIUtility.ScreenToGUIRect((UnityEngine.Rect)point);
        }

        /// <summary>
        /// Visible means drawn in the latest pass of its own context. The element needs a context,
        /// render data, a clipping rect with positive width and height, and a frame stamp equal to
        /// the context's current frame. An element skipped by the latest pass keeps an older stamp
        /// and reports false.
        /// </summary>
        public static bool GetVisible(FrameworkElement frameworkElement) {
            if(frameworkElement == null) {
                throw new ArgumentNullException(nameof(frameworkElement));
            }
            var renderContext = frameworkElement.RenderContext;
            if(renderContext == null) {
                return false;
            }
            var renderData = frameworkElement.RenderData;
            if(renderData == null) {
                return false;
            }
            if(renderData.ClippingRect.Width <= 0 || renderData.ClippingRect.Height <= 0) {
                return false;
            }
            return renderContext.frameID == renderData.FrameID;
        }

        /// <summary>
        /// Looks up application resources keyed by the type object itself. Returns null when the
        /// key is missing or its value is not a Style.
        /// </summary>
        public Style FindStyle(Type type) {
            if(this.Application.Resources.ContainsKey(type)) {
                if(this.Application.Resources[type] is Style style) {
                    return style;
                }
            }
            return null;
        }

        /// <summary>
        /// Tests a single element without walking its children: the point is made relative to the
        /// element's render location and passed to HitTestInternal. It checks IsVisible but ignores
        /// IsEnabled and IsHitTestVisible, which the routing hit tests do consider.
        /// </summary>
        public static bool HitTest(FrameworkElement frameworkElement, Point point) {
            if(frameworkElement == null) {
                throw new ArgumentNullException(nameof(frameworkElement));
            }
            if(frameworkElement.IsLoaded == false) {
                throw new ArgumentException(string.Format("'{0}' is not loaded.", frameworkElement), nameof(frameworkElement));
            }
            var renderData = frameworkElement.RenderData;
            var location = point - renderData.Location;
            return frameworkElement.IsVisible && frameworkElement.HitTestInternal(location);
        }

        /// <summary>
        /// Yields the hit path from the given element downward, outermost first, so its last item
        /// is the deepest element under the point. Children are tried from last to first, topmost
        /// drawn first. The loop stops after the first child that yields itself. A child that is
        /// hit but not hit-test visible still yields its own descendants without stopping the loop.
        /// Any element failing the visible, enabled or shape test cuts off its whole subtree.
        /// </summary>
        private static IEnumerable<FrameworkElement> GetPreviewHitTest(FrameworkElement frameworkElement, Point point) {
            if(frameworkElement.IsLoaded) {
                var renderData = frameworkElement.RenderData;
                var location = point - renderData.Location;
                if(frameworkElement.IsVisible && frameworkElement.IsEnabled && frameworkElement.HitTestInternal(location)) {
                    if(frameworkElement.IsHitTestVisible) {
                        yield return frameworkElement;
                    }
                    var childs = frameworkElement.VisualChilds;
                    for(var i = childs.Count - 1; i >= 0; i--) {
                        var child = childs[i];
                        var isBreak = false;
                        foreach(var item in RenderContext.GetPreviewHitTest(child, point)) {
                            yield return item;
                            if(child == item) {
                                isBreak = true;
                            }
                        }
                        if(isBreak) {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works in the opposite direction to GetPreviewHitTest: yields the deepest element first
        /// and ends with the starting element, which is always yielded and not itself tested. Only
        /// the topmost child that passes the tests is descended into, and then the loop breaks.
        /// Items from that child's recursion are filtered by IsHitTestVisible.
        /// </summary>
        public static IEnumerable<FrameworkElement> GetHitTest(FrameworkElement frameworkElement, Point point) {
            var childs = frameworkElement.VisualChilds;
            for(var i = childs.Count - 1; i >= 0; i--) {
                var child = childs[i];
                if(child.IsLoaded) {
                    var renderData = child.RenderData;
                    var location = point - renderData.Location;
                    if(child.IsVisible && child.IsEnabled && child.HitTestInternal(location)) {
                        foreach(var item in GetHitTest(child, point)) {
                            if(item.IsHitTestVisible) {
                                yield return item;
                            }
                        }
                        break;
                    }
                }
            }
            yield return frameworkElement;
        }

        /// <summary>
        /// Creates pending render data before measuring so that newly added elements can be
        /// measured. isRendering is true only for that step: Add calls made during initialization
        /// apply at once instead of growing initializeList while it is being enumerated. The result
        /// includes Root's margin.
        /// </summary>
        public Size Measure(Size availableSize) {
            using(new CurrentApplicationScope(this.Application)) {
                isRendering = true;
                PrepareRenderData();
                isRendering = false;
                this.Root.Measure(availableSize);
                return this.Root.DesiredSize + this.Root.Margin;
            }
        }

        /// <summary>
        /// Uses one rectangle as both the layout and the screen rectangle, so GetOffset gives a
        /// zero translation whenever the size is finite.
        /// </summary>
        public Rect Render(Rect rect) {
            return Render(rect, rect);
        }

        /// <summary>
        /// Runs one full pass for the current IMGUI event with this context's Application and this
        /// context installed as current, restoring both afterwards. Rectangle checks throw inside
        /// the try, so a NaN or negative rectangle is logged by the general catch and the bounds
        /// from the previous pass are returned.
        /// </summary>
        public Rect Render(Rect rect, Rect screenRect) {
            using(new CurrentApplicationScope(this.Application)) {
                using(new CurrentContextScope(this)) {
                    try {
                        if(float.IsNaN(rect.X)) {
                            throw new ArgumentException(string.Format("invalid x: '{0}', RenderContext: '{1}'", rect.X, this));
                        }
                        if(float.IsNaN(rect.Y)) {
                            throw new ArgumentException(string.Format("invalid y: '{0}', RenderContext: '{1}'", rect.Y, this));
                        }
                        if(rect.Width < 0 || float.IsNaN(rect.Width)) {
                            throw new ArgumentException(string.Format("invalid width: '{0}', RenderContext: '{1}'", rect.Width, this));
                        }
                        if(rect.Height < 0 || float.IsNaN(rect.Height)) {
                            throw new ArgumentException(string.Format("invalid height: '{0}', RenderContext: '{1}'", rect.Height, this));
                        }
                        // Snapshot the current event once. Both routing passes read the copied
                        // fields, and handlers may later mark the Unity event used.
                        var eventType = UnityEngine.Event.current.type;
                        var keyCode = UnityEngine.Event.current.keyCode;
                        var character = UnityEngine.Event.current.character;
                        var modifiers = UnityEngine.Event.current.modifiers;
                        var button = UnityEngine.Event.current.button;
                        var delta = (Point)UnityEngine.Event.current.delta;
                        var clickCount = UnityEngine.Event.current.clickCount;

                        // The mouse position is divided by the application scale. At scale 2, a
                        // GUI position of (200, 100) becomes (100, 50) in element coordinates.
                        var point = (Point)UnityEngine.Event.current.mousePosition / this.Application.Scale;
                        var offset = GetOffset(rect, screenRect);

                        // Compared before this.point is overwritten, so it reflects movement since
                        // the previous pass.
                        isMoved = this.point != point;
                        isRendering = true;
                        transform = Point.Empty;
                        renderIndex = 0;
                        eventData = null;
                        this.eventType = eventType; 
                        this.keyCode = keyCode;
                        this.character = character;
                        this.modifiers = modifiers;
                        this.button = button;
                        this.delta = delta;
                        this.clickCount = clickCount;
                        this.isMouseMoveEvent = RenderContext.IsMouseMoveEvent(UnityEngine.Event.current.type);
                        this.point = point;
                        this.offset = offset;
                        this.RequiresRepaint = false;
                        this.screenRect = screenRect;
                        drawingContext.EventType = eventType;
                        drawingContext.Point = point;
                        // Left and top start at positive infinity and right and bottom at negative
                        // infinity, so the first clipping rect unioned in sets real edges. If
                        // nothing renders, the returned bounds stay inverted.
                        boundsRect = Rect.FromLTRB(float.PositiveInfinity, float.PositiveInfinity, float.NegativeInfinity, float.NegativeInfinity);
                        frameID = frameID == long.MaxValue ? 0 : frameID + 1;

                        // KeyboardUtility is static and shared by every context; each pass
                        // refreshes it from the current event.
                        KeyboardUtility.IsCapsLock = UnityEngine.Event.current.capsLock;
                        KeyboardUtility.IsShift = UnityEngine.Event.current.shift;

                        // The order is fixed. Pending render data must exist before hit tests.
                        // Button states are set before event args are built. Preview handlers run
                        // before bubbling ones and may turn eventType into Used, which skips
                        // bubbling. Layout precedes drawing. Released states clear only after
                        // every handler has seen them. Removals queued during the pass are
                        // released last.
                        PrepareRenderData();
                        PrepareButtonStates();
                        OnPreviewEvent();
                        OnEvent();
                        UpdateLayout(rect);
                        OnPreRender();
                        Render(this.Root);
                        OnPostRender();
                        UpdateButtonStates();
                        ReleaseRenderData();

                        // Computed after everything else so the override sees the final eventType
                        // of this pass.
                        RequiresRepaint = RequiresRepaintOverride();

                        return boundsRect;
                    } catch(ExitGUIException e) {
                        Zenrovik.UModeler.Loggings.UMLogger.ErrorException(e, "RenderContext");
                        throw e;
                    } catch(Exception e) {
                        UnityEngine.Debug.LogException(e);
                        return boundsRect;
                    } finally {
                        relativeStack.Clear();
                        isRendering = false;
                        transform = Point.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Advances this context's animations by deltaTime and requests a repaint only when
        /// AnimationBase.UpdateAll reports a change. A negative delta throws.
        /// </summary>
        protected void Update(float deltaTime) {
            if(deltaTime < 0) {
                throw new ArgumentOutOfRangeException(nameof(deltaTime));
            }

            if(AnimationBase.UpdateAll(deltaTime, this)) {
                Repaint();
            }
        }

        /// <summary>
        /// Only one element can hold capture, so a second Capture without ReleaseCapture throws.
        /// The ancestor walk builds the capture path outermost first and skips elements that are
        /// not hit-test visible. For example, capturing C under Root &gt; A &gt; C, where only A is
        /// not hit-test visible, gives [Root, C].
        /// </summary>
        public void Capture(FrameworkElement frameworkElement) {
            if(frameworkElement == null) {
                throw new ArgumentNullException(nameof(frameworkElement));
            }

            if(mouseCapturedElement != null) {
                throw new InvalidOperationException("already captured.");
            }

            var mouseCapturedElements = new List<FrameworkElement>();
            for(FrameworkElement parent = frameworkElement; parent != null; parent = parent.VisualParent) {
                if(parent.IsHitTestVisible) {
                    mouseCapturedElements.Insert(0, parent);
                }
            }
            this.mouseCapturedElement = frameworkElement;
            this.mouseCapturedElements = mouseCapturedElements.ToArray();
            mouseCapturedElement.IsMouseCaptured = true;
            Zenrovik.UModeler.Loggings.UMLogger.Trace("Capture: " + this.mouseCapturedElement, "RenderContext");

            // Runs after the capture state is fully set; the base implementation hands the
            // element's control ID to IMGUI.
            OnCaptured(frameworkElement, frameworkElement.RenderData);
        }

        /// <summary>
        /// Throws when nothing is captured. Hover is then recomputed by a real hit test, so the
        /// element under the pointer gets MouseEnter without waiting for the next move.
        /// </summary>
        public void ReleaseCapture() {
            if(mouseCapturedElement == null) {
                throw new InvalidOperationException("there is no captured element.");
            }
            Zenrovik.UModeler.Loggings.UMLogger.Trace("Release: " + this.mouseCapturedElement, "RenderContext");
            mouseCapturedElement.IsMouseCaptured = false;
            mouseCapturedElements = new FrameworkElement[0];
            mouseCapturedElement = null;

            OnPreviewMouseOver();
            OnCaptureReleased();
        }

        /// <summary>
        /// Logical focus moves at once and the previous element loses IsFocused. Keyboard focus
        /// follows only while the context is active; otherwise activation applies it later. The
        /// Unloaded handler clears focus if the element leaves the tree.
        /// </summary>
        public void Focus(FrameworkElement frameworkElement) {
            if(frameworkElement == null) {
                throw new ArgumentNullException(nameof(frameworkElement));
            }

            if(focusedElement != null) {
                focusedElement.Unloaded -= FocusedElement_Unloaded;
                focusedElement.IsFocused = false;
            }

            focusedElement = frameworkElement;
            focusedElement.IsFocused = true;

            focusedElement.Unloaded += FocusedElement_Unloaded;

            if(IsActive) {
                FocusKeyboard(frameworkElement);
            }
        }

        /// <summary>
        /// Clears logical focus and also clears keyboard focus, whether or not the context is
        /// active.
        /// </summary>
        private void FocusedElement_Unloaded(object sender, UIElementEventArgs args) {
            if(focusedElement != null) {
                focusedElement.Unloaded -= FocusedElement_Unloaded;
                focusedElement.IsFocused = false;
                focusedElement = null;
            }
            FocusKeyboard(null);
        }

        /// <summary>
        /// Throws when nothing is focused. Keyboard focus is cleared, only while active, before
        /// focusedElement is set to null.
        /// </summary>
        public void ReleaseFocus() {
            if(focusedElement == null) {
                throw new InvalidOperationException("there is no focused element.");
            }
            focusedElement.Unloaded -= FocusedElement_Unloaded;
            focusedElement.IsFocused = false;
            if(IsActive) {
                FocusKeyboard(null);
            }
            focusedElement = null;
        }

        public static FrameworkElement GetParent(FrameworkElement frameworkElement) {
            return frameworkElement.VisualParent;
        }

        public static IEnumerable<FrameworkElement> GetChilds(FrameworkElement frameworkElement) {
            return frameworkElement.VisualChilds;
        }

        #region IDisposable Support
        /// <summary>
        /// A second call only makes sure the context is off the static list. The first call
        /// detaches Root, releases render data queued for release, disposes the collection, then
        /// runs OnRelease, sets the flag and raises Disposed, in that order.
        /// </summary>
        public void Dispose() {
            if(isDisposed) {
                if(renderContextList.Contains(this)) {
                    renderContextList.Remove(this);
                }
                return;
            }

            renderContextList.Remove(this);
            this.Root.RenderContext = null;
            ReleaseRenderData();
            renderDatas.Dispose();
            OnRelease();
            isDisposed = true;
            OnDisposed(EventArgs.Empty);
        }
        #endregion

        /// <summary>
        /// Provides the resources, scale and current-application scope used by every pass.
        /// </summary>
        public abstract Application Application { get; }
        public Control Root { get; }
        public string Name {
            get { return this.name; }
            set {
                obj.SetStringField(ref this.name, value, nameof(Name));
            }
        }
        public FrameworkElement CapturedElement {
            get { return mouseCapturedElement; }
        }
        public FrameworkElement FocusedElement {
            get { return focusedElement; }
        }
        public bool IsEnabled {
            get { return isEnabled; }
            set {
                obj.SetField(ref isEnabled, value, nameof(IsEnabled));
            }
        }
        /// <summary>
        /// The setter is protected. Through the attribute on OnIsActivePropertyChanged, a change
        /// moves keyboard focus and ends capture.
        /// </summary>
        public bool IsActive {
            get { return this.isActive; }
            protected set {
                obj.SetField(ref isActive, value, nameof(IsActive));
            }
        }
        /// <summary>
        /// Reset at the start of every Render and set again at its end from
        /// RequiresRepaintOverride.
        /// </summary>
        public bool RequiresRepaint {
            get { return this.requiresRepaint; }
            private set {
                obj.SetField(ref requiresRepaint, value, nameof(RequiresRepaint));
            }
        }
        public RenderContextType Type { get; }
        public FrameworkElement KeyboardFocusedElement {
            get { return this.keyboardFocusedElement; }
        }
        public static RenderContextCollection RenderContexts { get; }

        public event EventHandler Disposed;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When overridden to return false, the bubbling key-down, key-up and text passes do
        /// nothing; the preview key and text passes still run.
        /// </summary>
        protected virtual bool IsFocus => true;

        protected virtual void OnDisposed(EventArgs e) => this.Disposed?.Invoke(this, e);
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e) => this.PropertyChanged?.Invoke(this, e);
        protected void InvokePropertyChangedEvent(string propertyName) => this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        /// <summary>
        /// Pushes a RenderState carrying the pass offset before the render data's own push.
        /// OnRenderPop undoes both in reverse order, so the two overrides must stay paired.
        /// </summary>
        protected virtual void OnRenderPush(FrameworkElement frameworkElement, RenderData renderData) {
            renderStateStack.Push(new RenderState(frameworkElement, this.offset));
            renderData.PushRender();
        }
        /// <summary>
        /// When the render data's own Render returns false, the element draws itself through the
        /// shared drawing context.
        /// </summary>
        protected virtual void OnRender(FrameworkElement frameworkElement, RenderData renderData) {
            if(renderData.Render() == false) {
                frameworkElement.InvokeRender(drawingContext);
            }
        }
        protected virtual void OnRenderPop(FrameworkElement frameworkElement, RenderData renderData) {
            renderData.PopRender();
            renderStateStack.Pop().Dispose();
        }
        /// <summary>
        /// Makes the element's control ID Unity's hot control, so IMGUI treats it as owning the
        /// mouse while captured. OnCaptureReleased sets it back to 0.
        /// </summary>
        protected virtual void OnCaptured(FrameworkElement frameworkElement, RenderData renderData) {
            UnityEngine.GUIUtility.hotControl = renderData.ControlID;
        }
        protected virtual void OnCaptureReleased() {
            UnityEngine.GUIUtility.hotControl = 0;
        }
        /// <summary>
        /// Walks from the element's runtime type through its base types, stopping before object,
        /// and uses the first type registered in dataTypeByType. That registered type is closed
        /// over the element's runtime type and constructed with the element and the application. A
        /// subclass of a registered control therefore gets the control's render data made generic
        /// over the subclass. Without a match, the plain framework element render data is used.
        /// </summary>
        protected virtual RenderData CreateRenderData(FrameworkElement frameworkElement) {
            var application = this.Application;
            for(Type t = frameworkElement.GetType(); t.BaseType != null; t = t.BaseType) {
                if(dataTypeByType.ContainsKey(t)) {
                    return Activator.CreateInstance(dataTypeByType[t].MakeGenericType(frameworkElement.GetType()), new object[] { frameworkElement, application }) as RenderData;
                }
            }

            return new FrameworkElementRenderData<FrameworkElement>(frameworkElement, application);
        }
        protected virtual void OnInitialize() { }
        protected virtual void OnRelease() { }
        protected virtual void OnPreRender() { }
        protected virtual void OnPostRender() { }
        /// <summary>
        /// The base rule asks for another repaint only for move, drag and wheel events, and only
        /// when eventData refers to an element.
        /// </summary>
        protected virtual bool RequiresRepaintOverride() {
            if(eventData?.FrameworkElement != null) {
                switch(eventType) {
                case EventType.MouseMove:
                case EventType.MouseDrag:
                case EventType.ScrollWheel:
                    return true;
                default:
                    break;
                }
            }
            return false;
        }

        /// <summary>
        /// After the push the stack is never empty, so transform becomes the location of the
        /// element just pushed.
        /// </summary>
        internal void PushRender(FrameworkElement frameworkElement) {
            var renderData = frameworkElement.RenderData;
            frameworkElementStack.Push(frameworkElement);
            transform = frameworkElementStack.Any() ? frameworkElementStack.Peek().RenderData.Location : Point.Empty;
            OnRenderPush(frameworkElement, frameworkElement.RenderData);
        }

        /// <summary>
        /// Stamps draw order and the current frame into the element's render data, passing the
        /// innermost enclosing ClipToBounds element as its clipping parent. Its clipping rect is
        /// unioned into the pass bounds even when empty. Drawing is skipped when that rect has no
        /// width or height. The element sits on relativeStack only around its own OnRender, so
        /// Render calls made inside it see it as their clipping parent.
        /// </summary>
        internal void Render(FrameworkElement frameworkElement) {
            var scale = this.Application.Scale;
            var clipToBounds = frameworkElement.ClipToBounds;
            var renderData = frameworkElement.RenderData;
            var frameworkParent = relativeStack.Any() ? relativeStack.Peek() : null;
            renderData.Index = renderIndex++;
            renderData.Update(this.FrameID, screenRect, scale, frameworkParent);

            if(clipToBounds) {
                relativeStack.Push(frameworkElement);
            }
            boundsRect = renderData.ClippingRect.Union(boundsRect);

            if(renderData.ClippingRect.Width > 0) {
                if(renderData.ClippingRect.Height > 0) {
                    OnRender(frameworkElement, renderData);
                }
            }

            if(clipToBounds) {
                relativeStack.Pop();
            }
        }

        /// <summary>
        /// transform returns to the new top element's location, or to Empty when the stack is empty
        /// or that element has no render data.
        /// </summary>
        internal void PopRender() {
            var frameworkElement = frameworkElementStack.Pop();
            var renderData = frameworkElement.RenderData;
            OnRenderPop(frameworkElement, renderData);
            transform = frameworkElementStack.Any() ? frameworkElementStack.Peek().RenderData?.Location ?? Point.Empty : Point.Empty;
        }

        /// <summary>
        /// Flags the root so the next Layout or Repaint event lays it out again. A repaint is
        /// requested when the element was drawn in the current frame or when no layout change was
        /// pending yet.
        /// </summary>
        internal void UpdateLayout(FrameworkElement frameworkElement) {
            var renderData = frameworkElement.RenderData;
            if(Equals(this.frameID, renderData?.FrameID) || !isLayoutChanged) {
                this.Repaint();
            }
            isLayoutChanged = true;
        }

        /// <summary>
        /// Outside a pass, the element is queued for the next PrepareRenderData. During a pass,
        /// re-adding an element removed in the same pass cancels its queued release and keeps its
        /// existing render data; otherwise its data is created immediately.
        /// </summary>
        internal void Add(FrameworkElement frameworkElement) {
            if(isRendering == false) {
                initializeList.Add(frameworkElement);
            } else {
                if(!releaseList.Remove(frameworkElement)) {
                    renderDatas.Initialize(frameworkElement);
                }
            }
        }

        /// <summary>
        /// Outside a pass, removing an element still waiting in initializeList just drops it;
        /// otherwise its data is released at once. During a pass, the release is queued until
        /// drawing has finished.
        /// </summary>
        internal void Remove(FrameworkElement frameworkElement) {
            if(isRendering == false) {
                if(!initializeList.Remove(frameworkElement)) {
                    renderDatas.Release(frameworkElement);
                }
            } else {
                releaseList.Add(frameworkElement);
            }
        }

        internal long FrameID => frameID;
        /// <summary>
        /// Set by CurrentContextScope for the length of a Render call; nested calls restore the
        /// outer context when they finish.
        /// </summary>
        internal static RenderContext CurrentContext { get; set; }
        /// <summary>
        /// Reads and writes a non-public static property of GUIUtility by reflection. The getter
        /// falls back to Auto, and the setter does nothing when the property cannot be found.
        /// </summary>
        internal static UnityEngine.IMECompositionMode IMECompositionMode {
            get {
                PropertyInfo property = typeof(UnityEngine.GUIUtility).GetProperty("imeCompositionMode", BindingFlags.Static | BindingFlags.NonPublic);
                if(property != null) {
                    return (UnityEngine.IMECompositionMode)property.GetValue(null);
                }
                return UnityEngine.IMECompositionMode.Auto;
            }
            set {
                PropertyInfo property = typeof(UnityEngine.GUIUtility).GetProperty("imeCompositionMode", BindingFlags.Static | BindingFlags.NonPublic);
                if(property != null)
                    property.SetValue(null, value);
            }
        }

        /// <summary>
        /// Reads the non-public static composition string of GUIUtility by reflection.
        /// </summary>
        internal static string CompositionString {
            get {
                PropertyInfo property = typeof(UnityEngine.GUIUtility).GetProperty("compositionString", BindingFlags.Static | BindingFlags.NonPublic);
                return (string)property.GetValue(null);
            }
        }

        /// <summary>
        /// Static and shared by all contexts: it holds the Type of whichever context was activated
        /// most recently.
        /// </summary>
        internal static RenderContextType TooltipScope { get; private set; }

        /// <summary>
        /// On activation, restores keyboard focus to the logical focus and claims the tooltip
        /// scope. On deactivation, ends any capture and drops keyboard focus. focusedElement is
        /// kept so a later activation can restore it.
        /// </summary>
        [Zenrovik.UModeler.Models.OnPropertyChanged(nameof(IsActive))]
        void OnIsActivePropertyChanged(bool isActive) {
            if(isActive) {
                if(focusedElement != null) {
                    FocusKeyboard(focusedElement);
                }
                TooltipScope = this.Type;
            } else {
                if(mouseCapturedElement != null) {
                    ReleaseCapture();
                }
                if(keyboardFocusedElement != null) {
                    FocusKeyboard(null);
                }
            }
        }

        private static bool IsMouseMoveEvent(EventType eventType) {
            switch(eventType) {
            case EventType.MouseMove:
            case EventType.MouseDrag:
                return true;
            }
            return false;
        }

        private void FocusKeyboard(FrameworkElement frameworkElement) {
            FocusKeyboard(frameworkElement, null);
        }

        /// <summary>
        /// Updates IsKeyboardFocusWithin by set difference of the old and new ancestor chains.
        /// Elements only in the old chain lose the flag, elements only in the new chain gain it,
        /// and shared ancestors are untouched. For example, moving from Root &gt; A &gt; B to Root
        /// &gt; A &gt; C clears B, sets C and leaves Root and A alone. With no target, the new
        /// chain is Root alone. frameworkElementCache is remembered so focus can come back when it
        /// loads.
        /// </summary>
        private void FocusKeyboard(FrameworkElement frameworkElement, FrameworkElement frameworkElementCache) {
            FrameworkElement[] a = GetAncestors(keyboardFocusedElement).ToArray();
            FrameworkElement[] b = GetAncestors(frameworkElement ?? Root).ToArray();

            if(keyboardFocusedElement != null) {
                keyboardFocusedElement.Unloaded -= KeyboardFocusedElement_Unloaded;
                keyboardFocusedElement.IsKeyboardFocused = false;
                keyboardFocusedElement.IsKeyboardFocusWithin = false;

                Zenrovik.UModeler.Loggings.UMLogger.Trace($"KeyboardLost: {keyboardFocusedElement}", "RenderContext");
            }
            foreach(var item in a.Except(b)) {
                item.IsKeyboardFocusWithin = false;
            }
            keyboardFocusedElements = new FrameworkElement[0];
            if(keyboardFocusedElementCache != null) {
                keyboardFocusedElementCache.Loaded -= KeyboardFocusedElementCache_Loaded;
            }

            keyboardFocusedElement = frameworkElement;
            keyboardFocusedElementCache = frameworkElementCache;

            if(keyboardFocusedElementCache != null) {
                keyboardFocusedElementCache.Loaded += KeyboardFocusedElementCache_Loaded;
            }

            // GetAncestors yields the deepest element first, so reversing gives the root-first
            // order. Preview passes walk it forward, and OnKeyDown walks it backward.
            keyboardFocusedElements = b.Reverse().ToArray();

            foreach(var item in b.Except(a)) {
                item.IsKeyboardFocusWithin = true;
            }
                
            if(keyboardFocusedElement != null) {
                Zenrovik.UModeler.Loggings.UMLogger.Trace($"KeyboardFocus: {keyboardFocusedElement}", "RenderContext");
                keyboardFocusedElement.IsKeyboardFocusWithin = true;
                keyboardFocusedElement.IsKeyboardFocused = true;
                keyboardFocusedElement.Unloaded += KeyboardFocusedElement_Unloaded;
            }
        }

        /// <summary>
        /// Acts only for the cached element. If it is still logically focused it regains keyboard
        /// focus; otherwise keyboard focus is dropped. Either call clears the cache.
        /// </summary>
        private void KeyboardFocusedElementCache_Loaded(object sender, UIElementEventArgs args) {
            if(sender is FrameworkElement frameworkElement) {
                if(keyboardFocusedElementCache == frameworkElement) {
                    if(keyboardFocusedElementCache.IsFocused) {
                        FocusKeyboard(keyboardFocusedElementCache);
                    } else {
                        FocusKeyboard(null);
                    }
                }
            }
        }

        /// <summary>
        /// Drops keyboard focus when the element leaves the tree. An element that still holds
        /// logical focus becomes the cache, so focus returns when it loads again.
        /// </summary>
        private void KeyboardFocusedElement_Unloaded(object sender, UIElementEventArgs args) {
            if(sender is FrameworkElement frameworkElement) {
                if(frameworkElement.IsFocused) {
                    FocusKeyboard(null, frameworkElement);
                } else {
                    FocusKeyboard(null, null);
                }
            }
        }

        /// <summary>
        /// Translates by how far the screen rectangle exceeds the layout rectangle in each
        /// dimension, counting an infinite layout width or height as 0. For example, a 300 by
        /// infinity rect inside a 400 by 600 screen rect gives a translation of (100, 600).
        /// </summary>
        private static Matrix4x4 GetOffset(Rect rect, Rect screenRect) {
            float x = float.IsPositiveInfinity(rect.Width) ? 0 : rect.Width;
            float y = float.IsPositiveInfinity(rect.Height) ? 0 : rect.Height;
            var offset = new Point(screenRect.Width - x, screenRect.Height - y);
            return Matrix4x4.Translate(new UnityEngine.Vector3(offset.X, offset.Y));
        }

        /// <summary>
        /// Sets the state of this event's button before any MouseEventArgs is built. Down presses
        /// it, up and Ignore release it, and move resets it to None; other event types leave the
        /// array alone.
        /// </summary>
        private void PrepareButtonStates() {
            switch(eventType) {
            case EventType.MouseDown:
                buttonStates[button] = MouseButtonState.Pressed;
                break;
            case EventType.MouseUp:
                buttonStates[button] = MouseButtonState.Released;
                break;
            case EventType.Ignore:
                buttonStates[button] = MouseButtonState.Released;
                break;
            case EventType.MouseMove:
                buttonStates[button] = MouseButtonState.None;
                break;
            }
        }

        /// <summary>
        /// On Layout events the root is measured and arranged only when flagged. On Repaint it is
        /// also laid out again when the rectangle differs from the last one used. An infinite
        /// height is replaced by the root's desired height plus its vertical margin, so a desired
        /// height of 240 with a vertical margin of 16 arranges at 256. Every event then reserves
        /// the root's actual size, so IMGUI layout sees the same request on Layout and Repaint.
        /// </summary>
        private void UpdateLayout(Rect rect) {
            if(eventType == EventType.Layout) {
                if(isLayoutChanged) {
                    Root.Measure(rect.Size);
                    Root.Arrange(rect);
                    layoutRect = rect;
                    isLayoutChanged = false;
                }
            } else if(eventType == EventType.Repaint) {
                if(isLayoutChanged || layoutRect != rect) {
                    Root.Measure(rect.Size);
                    var size = Root.DesiredSize;
                    var arrangeRect = rect;
                    if(float.IsPositiveInfinity(rect.Height)) {
                        arrangeRect.Height = size.Height + Root.Margin.Vertical;
                    }
                    Root.Arrange(arrangeRect);
                    layoutRect = rect;
                    isLayoutChanged = false;
                }
            }
            UnityEngine.GUILayoutUtility.GetRect(Root.ActualWidth, Root.ActualHeight);
        }

        /// <summary>
        /// Released lasts exactly one pass; Pressed persists until an up, Ignore or move event
        /// arrives for that button.
        /// </summary>
        private void UpdateButtonStates() {
            for(var i = 0; i < RenderContext.maxButtons; i++) {
                if(buttonStates[i] == MouseButtonState.Released) {
                    buttonStates[i] = MouseButtonState.None;
                }
            }
        }

        private void PrepareRenderData() {
            foreach(var frameworkElement in initializeList) {
                this.renderDatas.Initialize(frameworkElement);
            }
            initializeList.Clear();
        }

        /// <summary>
        /// Works on a reversed copy, so the element removed last is released first and the list can
        /// be cleared afterwards.
        /// </summary>
        private void ReleaseRenderData() {
            foreach(var frameworkElement in releaseList.Reverse<FrameworkElement>()) {
                this.renderDatas.Release(frameworkElement);
            }
            releaseList.Clear();
        }

        /// <summary>
        /// Dispatches the preview pass by event type. A KeyDown without a key code carries a typed
        /// character and is routed as text input; any other KeyDown is a key press. Move and drag
        /// refresh hover before the move preview, and entering or leaving the window only refreshes
        /// hover.
        /// </summary>
        private void OnPreviewEvent() {
            var keyCode = this.keyCode;

            switch(eventType) {
            case EventType.MouseDown:
                OnPreviewMouseDown();
                break;
            case EventType.MouseUp:
            case EventType.Ignore:
                OnPreviewMouseUp();
                break;
            case EventType.MouseMove:
            case EventType.MouseDrag:
                OnPreviewMouseOver();
                OnPreviewMouseMove();
                break;
            case EventType.ScrollWheel:
                OnPreviewMouseWheel();
                break;
            case EventType.MouseEnterWindow:
                OnPreviewMouseOver();
                break;
            case EventType.MouseLeaveWindow:
                OnPreviewMouseOver();
                break;
            case EventType.KeyDown:
                if(keyCode == KeyCode.None) {
                    OnPreviewTextInput();
                } else {
                    OnPreviewKeyDown();
                }
                break;
            case EventType.KeyUp:
                OnPreviewKeyUp();
                break;
            }
        }

        /// <summary>
        /// Walks the preview path outermost first, or the capture path while captured. Each element
        /// that leaves the event unhandled becomes the bubbling candidate, so the candidate ends at
        /// the deepest one. For example, with Root &gt; Panel &gt; Button and no handler,
        /// OnMouseDown later bubbles from Button. Once a handler sets Handled, the candidate is
        /// cleared and the event is marked Used here and in Unity.
        /// </summary>
        private void OnPreviewMouseDown() {
            var e = new MouseEventArgs(point, buttonStates, clickCount);
            var hitTest = mouseCapturedElement == null ? GetPreviewHitTest(this.Root, point) : mouseCapturedElements;
            foreach(var frameworkElement in hitTest) {
                frameworkElement.InvokePreviewMouseDown(e);
                if(e.Handled) {
                    mouseDownElements[button] = null;
                    eventType = EventType.Used;
                    Event.current.Use();
                    return;
                } else {
                    mouseDownElements[button] = frameworkElement;
                }
            }
        }

        /// <summary>
        /// Ignore events take the same route as MouseUp. The candidate rule and the stop rule match
        /// OnPreviewMouseDown.
        /// </summary>
        private void OnPreviewMouseUp() {
            var e = new MouseEventArgs(point, buttonStates, clickCount);
            var hitTest = mouseCapturedElement == null ? GetPreviewHitTest(this.Root, point) : mouseCapturedElements;
            foreach(var frameworkElement in hitTest) {
                frameworkElement.InvokePreviewMouseUp(e);
                if(e.Handled) {
                    mouseUpElements[button] = null;
                    eventType = EventType.Used;
                    Event.current.Use();
                    return;
                } else {
                    mouseUpElements[button] = frameworkElement;
                }
            }
        }

        /// <summary>
        /// Hover follows the capture path while captured, otherwise the preview hit path, and the
        /// hovered element is its last entry. Elements leaving the path lose IsMouseOver before
        /// MouseLeave and MouseEnter fire, and elements joining it gain the flag afterwards. Leave
        /// and enter go only to the deepest element, and only when it changes.
        /// </summary>
        private void OnPreviewMouseOver() {
            var target = mouseCapturedElement != null ? this.mouseCapturedElements : GetPreviewHitTest(this.Root, this.point).ToArray();
            var next = target.LastOrDefault();
            var now = mouseOverElement;
            var oldMouseOverElements = mouseOverElements;
            var newMouseOverElements = target;
            var point = this.point;
            var buttonStates = this.buttonStates;
            foreach(var frameworkElement in oldMouseOverElements.Except(newMouseOverElements)) {
                frameworkElement.IsMouseOver = false;
            }
            if(now != next) {
                now?.InvokeMouseLeave(new MouseEventArgs(point, buttonStates));

                now = next;
                now?.InvokeMouseEnter(new MouseEventArgs(point, buttonStates));
            }
            foreach(var frameworkElement in newMouseOverElements.Except(oldMouseOverElements)) {
                frameworkElement.IsMouseOver = true;
            }
            mouseOverElement = now;
            mouseOverElements = target;
        }

        /// <summary>
        /// Tunnels outermost first; the first handler that sets Handled stops the walk and marks
        /// the event Used.
        /// </summary>
        private void OnPreviewMouseMove() {
            var hitTest = mouseCapturedElement == null ? GetPreviewHitTest(this.Root, point) : mouseCapturedElements;
            var target = hitTest.LastOrDefault();
            var e = new MouseEventArgs(point, buttonStates);
            foreach(var frameworkElement in hitTest) {
                frameworkElement.InvokePreviewMouseMove(e);
                if(e.Handled) {
                    eventType = EventType.Used;
                    Event.current.Use();
                    return;
                }
            }
        }

        /// <summary>
        /// The event args carry the wheel delta; the walk order and stop rule are the same as in
        /// OnPreviewMouseMove.
        /// </summary>
        private void OnPreviewMouseWheel() {
            var hitTest = mouseCapturedElement == null ? GetPreviewHitTest(this.Root, point) : mouseCapturedElements;
            var target = hitTest.LastOrDefault();
            var e = new MouseEventArgs(point, buttonStates, delta);
            foreach(var frameworkElement in hitTest) {
                frameworkElement.InvokePreviewMouseWheel(e);
                if(e.Handled) {
                    eventType = EventType.Used;
                    Event.current.Use();
                    return;
                }
            }
        }

        /// <summary>
        /// Walks the keyboard focus chain from Root down; with no focused element that is Root
        /// alone.
        /// </summary>
        private void OnPreviewTextInput() {
            var keyboardFocusedElements = this.keyboardFocusedElements;
            var e = new TextInputEventArgs(character);
            foreach(var frameworkElement in keyboardFocusedElements) {
                frameworkElement.InvokePreviewTextInput(e);
                if(e.Handled) {
                    eventType = EventType.Used;
                    Event.current.Use();
                    return;
                }
            }
        }

        /// <summary>
        /// Same root-first walk; key-down args also carry the typed character.
        /// </summary>
        private void OnPreviewKeyDown() {
            var keyboardFocusedElements = this.keyboardFocusedElements;
            var e = new KeyEventArgs(keyCode, modifiers) { Character = this.character };
            foreach(var frameworkElement in keyboardFocusedElements) {
                frameworkElement.InvokePreviewKeyDown(e);
                if(e.Handled) {
                    eventType = EventType.Used;
                    Event.current.Use();
                    return;
                }
            }
        }

        private void OnPreviewKeyUp() {
            var keyboardFocusedElements = this.keyboardFocusedElements;
            var e = new KeyEventArgs(keyCode, modifiers);
            foreach(var frameworkElement in keyboardFocusedElements) {
                frameworkElement.InvokePreviewKeyUp(e);
                if(e.Handled) {
                    eventType = EventType.Used;
                    Event.current.Use();
                    return;
                }
            }
        }

        /// <summary>
        /// Runs after the preview pass. If a preview handler set Handled, eventType is already
        /// Used, so no case matches and nothing bubbles. Entering or leaving the window has no
        /// bubbling step.
        /// </summary>
        private void OnEvent() {
            var keyCode = this.keyCode;

            switch(eventType) {
            case EventType.MouseDown:
                OnMouseDown();
                break;
            case EventType.MouseMove:
            case EventType.MouseDrag:
                OnMouseMove();
                break;
            case EventType.MouseUp:
            case EventType.Ignore:
                OnMouseUp();
                break;
            case EventType.ScrollWheel:
                OnMouseWheel();
                break;
            case EventType.KeyDown:
                if(keyCode == KeyCode.None) {
                    OnTextInput();
                } else {
                    OnKeyDown();
                }
                break;
            case EventType.KeyUp:
                OnKeyUp();
                break;
            }
        }

        /// <summary>
        /// Bubbles from the element chosen by the preview pass through visual parents until
        /// handled. Elements that are not hit-test visible are passed over but do not stop the
        /// walk. The candidate is then cleared so a later event cannot reuse it.
        /// </summary>
        private void OnMouseDown() {
            var frameworkElement = mouseDownElements[button];
            if(frameworkElement != null) {
                var e = new MouseEventArgs(point, buttonStates, clickCount);
                for(FrameworkElement parent = frameworkElement; parent != null && !e.Handled; parent = parent.VisualParent) {
                    if(parent.IsHitTestVisible) {
                        parent.InvokeMouseDown(e);
                    }
                }
                mouseDownElements[button] = null;
                if(e.Handled) {
                    eventType = EventType.Used;
                    Event.current.Use();
                }
            }
        }

        /// <summary>
        /// Bubbles from the hovered element, which while captured is the last entry of the capture
        /// path.
        /// </summary>
        private void OnMouseMove() {
            var frameworkElement = mouseOverElement;
            if(frameworkElement != null) {
                var e = new MouseEventArgs(point, buttonStates);
                for(var parent = frameworkElement; parent != null && !e.Handled; parent = parent.VisualParent) {
                    if(parent.IsHitTestVisible) {
                        parent.InvokeMouseMove(e);
                    }
                }
                if(e.Handled) {
                    eventType = EventType.Used;
                    Event.current.Use();
                }
            }
        }

        /// <summary>
        /// Same walk as OnMouseDown, but the args carry no click count.
        /// </summary>
        private void OnMouseUp() {
            var frameworkElement = mouseUpElements[button];
            if(frameworkElement != null) {
                var e = new MouseEventArgs(point, buttonStates);
                for(FrameworkElement parent = frameworkElement; parent != null && !e.Handled; parent = parent.VisualParent) {
                    if(parent.IsHitTestVisible) {
                        parent.InvokeMouseUp(e);
                    }
                }
                mouseUpElements[button] = null;
                if(e.Handled) {
                    eventType = EventType.Used;
                    Event.current.Use();
                }
            }
        }

        /// <summary>
        /// Wheel events do not refresh hover, so bubbling starts from the element found by the last
        /// move, enter, leave or capture release.
        /// </summary>
        private void OnMouseWheel() {
            FrameworkElement frameworkElement = mouseOverElement;
            if(frameworkElement != null) {
                var e = new MouseEventArgs(point, buttonStates, delta);
                for(FrameworkElement parent = frameworkElement; parent != null && !e.Handled; parent = parent.VisualParent) {
                    if(parent.IsHitTestVisible) {
                        parent.InvokeMouseWheel(e);
                    }
                }
                if(e.Handled) {
                    eventType = EventType.Used;
                    Event.current.Use();
                }
            }
        }

        /// <summary>
        /// Walks the focus chain from its deepest element up to Root, which is Root alone when
        /// nothing has keyboard focus. Unlike text input and key-up, it therefore reaches Root even
        /// with no focused element.
        /// </summary>
        private void OnKeyDown() {
            if(IsFocus) {
                var e = new KeyEventArgs(keyCode, modifiers);
                for(var i = keyboardFocusedElements.Length - 1; i >= 0; i--) {
                    var frameworkElement = keyboardFocusedElements[i];
                    frameworkElement.InvokeKeyDown(e);
                    if(e.Handled) {
                        eventType = EventType.Used;
                        Event.current.Use();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Bubbles through visual parents from the keyboard-focused element and does nothing when
        /// no element has keyboard focus.
        /// </summary>
        private void OnTextInput() {
            if(IsFocus) {
                var frameworkElement = keyboardFocusedElement;
                if(frameworkElement != null) {
                    var e = new TextInputEventArgs(character);
                    for(var parent = frameworkElement; parent != null && !e.Handled; parent = parent.VisualParent) {
                        parent.InvokeTextInput(e);
                    }
                    if(e.Handled) {
                        eventType = EventType.Used;
                        Event.current.Use();
                    }
                }
            }
        }

        /// <summary>
        /// Same bubbling as OnTextInput; key-up args carry no character.
        /// </summary>
        private void OnKeyUp() {
            if(IsFocus) {
                var frameworkElement = keyboardFocusedElement;
                if(frameworkElement != null) {
                    var e = new KeyEventArgs(keyCode, modifiers);
                    for(var parent = frameworkElement; parent != null && !e.Handled; parent = parent.VisualParent) {
                        parent.InvokeKeyUp(e);
                    }
                    if(e.Handled) {
                        eventType = EventType.Used;
                        Event.current.Use();
                    }
                }
            }
        }

        /// <summary>
        /// Yields the element first and then each visual parent up to the top; a null element
        /// yields nothing.
        /// </summary>
        static IEnumerable<FrameworkElement> GetAncestors(FrameworkElement frameworkElement) {
            for(var element = frameworkElement; element != null; element = element.VisualParent) {
                yield return element;
            }
        }

        /// <summary>
        /// Saves Application.Current, installs the given application, and restores the saved one on
        /// Dispose, so nested scopes unwind in order.
        /// </summary>
        class CurrentApplicationScope : IDisposable {
            private readonly Application previousApplication;

            public CurrentApplicationScope(Application application) {
                this.previousApplication = Application.Current;
                Application.Current = application;
            }

            public void Dispose() {
                Application.Current = previousApplication;
            }
        }

        /// <summary>
        /// Same save and restore pattern for RenderContext.CurrentContext.
        /// </summary>
        class CurrentContextScope : IDisposable {
            RenderContext oldContext;

            public CurrentContextScope(RenderContext renderContext) {
                oldContext = RenderContext.CurrentContext;
                RenderContext.CurrentContext = renderContext;
            }

            public void Dispose() {
                RenderContext.CurrentContext = oldContext;
            }
        }
    }
}
