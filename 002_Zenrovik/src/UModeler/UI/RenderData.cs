/*
 * Keeps the per-frame geometry of one framework element and relays the element's lifecycle to
 * subclass hooks. The constructor subscribes to the element's PropertyChanged, Loaded and Unloaded
 * events. It also wraps the element's Transform in a TransformRenderData whose callback repaints
 * and marks the cached matrix stale, and Dispose removes those subscriptions through OnDispose.
 * Layout code calls Measure and Arranged, then Update once per frame to place the rects. The
 * render pass calls PushRender, Render and PopRender, which hand RenderRect to the overridable
 * hooks, and Contains hit-tests against the clipped rect.
 */
using System;
using UnityEngine;

namespace Zenrovik.UModeler.UI
{
    using Data;

    public abstract class RenderData : IDisposable
    {
        private TransformRenderData transformRenderData;
        private long frameID;
        private Rect actualRect;
        private Rect clippingRect;
        private Rect renderRect;
        /// <summary>
        /// Set by the transform callback; while it is set, GetTransform reads the matrix from
        /// transformRenderData instead of returning the cached copy.
        /// </summary>
        private bool isTransformDirty;
        private bool isDisposed;
        /// <summary>
        /// Cached matrix returned by GetTransform; it stays identity until the transform data first
        /// reports a change.
        /// </summary>
        private Matrix4x4 transform = Matrix4x4.identity;

        /// <summary>
        /// Shared placeholder built through the private parameterless constructor, so it has no
        /// element, no event subscriptions and no transform data.
        /// </summary>
        public static RenderData Empty { get; } = new EmptyRenderData();

        private RenderData()
        {
        }

        protected RenderData(FrameworkElement frameworkElement, Application application)
        {
            if (frameworkElement == null)
            {
                throw new System.ArgumentNullException(nameof(frameworkElement));
            }
            // The callback asks the element's render context, if one exists, to repaint, and flags
            // the cached matrix as stale so the next GetTransform picks up the new value.
            this.transformRenderData = new TransformRenderData(frameworkElement, () =>
            {
                var renderContext = RenderContext.GetRenderContext(frameworkElement);
                if (renderContext != null)
                {
                    renderContext.Repaint();
                }
                this.isTransformDirty = true;
            });

            this.FrameworkElement = frameworkElement;
            this.Application = application;
            this.transformRenderData.Transform = frameworkElement.Transform;
            // The hash code string gives each element a control name for IMGUI, and ControlID is
            // taken from GUIUtility as a passive control that does not take keyboard focus.
            this.ControlName = $"{frameworkElement.GetHashCode()}";
            this.ControlID = GUIUtility.GetControlID(FocusType.Passive);
            this.FrameworkElement.PropertyChanged += FrameworkElement_PropertyChanged;
            this.FrameworkElement.Loaded += FrameworkElement_Loaded;
            this.FrameworkElement.Unloaded += FrameworkElement_Unloaded;
        }

        private void FrameworkElement_PropertyChanged(object sender, UIElementPropertyChangedEventArgs e)
        {
            this.OnPropertyChanged(e);
            // Subclasses see the change first; a new Transform value then rebinds
            // transformRenderData to the new Transform object.
            if (e.Property == FrameworkElement.TransformProperty)
            {
                this.transformRenderData.Transform = (Transform) e.NewValue;
            }
        }

        private void FrameworkElement_Loaded(object sender, UIElementEventArgs args)
        {
            this.OnLoaded();
        }

        private void FrameworkElement_Unloaded(object sender, UIElementEventArgs args)
        {
            this.OnUnloaded();
        }

        protected virtual void OnLoaded()
        {
        }

        protected virtual void OnUnloaded()
        {
        }

        /// <summary>
        /// The base version detaches the three element handlers attached in the constructor;
        /// overrides must call it, or the element keeps this object reachable through those events.
        /// </summary>
        protected virtual void OnDispose()
        {
            this.FrameworkElement.Unloaded -= FrameworkElement_Unloaded;
            this.FrameworkElement.Loaded -= FrameworkElement_Loaded;
            this.FrameworkElement.PropertyChanged -= FrameworkElement_PropertyChanged;
        }

        protected virtual Size OnMeasure(Size availableSize)
        {
            return Size.Empty;
        }

        protected virtual void OnArranged(Rect rect)
        {

        }

        protected virtual void OnRenderPush(Rect rect)
        {

        }

        protected virtual bool OnRender(Rect rect)
        {
            return false;
        }

        protected virtual void OnRenderPop()
        {

        }

        protected virtual void OnPropertyChanged(UIElementPropertyChangedEventArgs e)
        {
        }

        internal Matrix4x4 GetTransform()
        {
            if (this.isTransformDirty)
            {
                this.transform = this.transformRenderData.Matrix;
            }
            return this.transform;
        }

        void IDisposable.Dispose()
        {
            this.Dispose();
        }

        /// <summary>
        /// Runs OnDispose at most once; later calls return at once.
        /// </summary>
        internal void Dispose()
        {
            if (this.isDisposed)
            {
                return;
            }
            this.OnDispose();
            this.isDisposed = true;
        }

        internal Size Measure(Size availableSize)
        {
            return this.OnMeasure(availableSize);
        }

        internal void Arranged(Rect rect)
        {
            this.OnArranged(rect);
        }

        internal void PushRender()
        {
            this.OnRenderPush(this.RenderRect);
        }

        internal bool Render()
        {
            return this.OnRender(this.RenderRect);
        }

        internal void PopRender()
        {
            this.OnRenderPop();
        }

        /// <summary>
        /// Hit-testing uses the clipped rect, so a point in a part of the element cut off by an
        /// ancestor or by the screen does not count.
        /// </summary>
        internal bool Contains(Point point)
        {
            return this.clippingRect.Contains(point);
        }

        internal Point Offset
        {
            get;
            set;
        }

        internal long Index
        {
            get;
            set;
        }

        internal Point Location => this.actualRect.Location;

        public FrameworkElement FrameworkElement { get; }

        public Application Application { get; }

        internal long FrameID => this.frameID;

        public Rect LocalRect { get; internal set; }

        internal Rect ActualRect => this.actualRect;

        internal Rect ClippingRect => this.clippingRect;

        internal Rect RenderRect => this.renderRect;

        public string ControlName { get; }

        public int ControlID { get; }

        /// <summary>
        /// Must run for a parent before its children in each frame, because the parent's ActualRect
        /// and Offset are read here. Example: LocalRect (10,20,100,50), a parent at (200,100) and
        /// parent Offset (0,-30) give ActualRect (210,90,100,50). With relativeTo at (200,80),
        /// RenderRect becomes (10,10,100,50), and ClippingRect is that ActualRect cut down to
        /// relativeTo's ClippingRect. Without relativeTo, the screen rect does the clipping and
        /// RenderRect equals ActualRect.
        /// </summary>
        internal void Update(long frameID, Rect screenRect, float scaling, FrameworkElement relativeTo)
        {
            var parentElement = this.FrameworkElement.VisualParent;
            Point parentLocation = parentElement != null ? parentElement.RenderData.ActualRect.Location : Point.Empty;
            Rect parentClippingRect = relativeTo != null ? relativeTo.RenderData.ActualRect : screenRect;
            Point parentOffset = parentElement != null ? parentElement.RenderData.Offset : Point.Empty;

            this.frameID = frameID;
            this.actualRect = this.LocalRect + parentLocation + parentOffset;
            this.clippingRect = relativeTo != null ? relativeTo.RenderData.clippingRect.Intersect(this.actualRect) : screenRect.Intersect(this.actualRect);
            this.renderRect = relativeTo != null ? this.actualRect - parentClippingRect.Location : this.actualRect;
        }

        private class EmptyRenderData : RenderData
        {
            public EmptyRenderData()
            {
            }
        }
    }
}
