/*
 * Base render context for windows that the runtime application draws in Unity's immediate-mode
 * GUI. Render draws the control into its RenderRect against the screen rect and consumes mouse
 * button events that land on the drawn area. It keeps that area so that Contains hit-tests against
 * the last frame. One static Current context is tracked, and switching it deactivates the old
 * context before activating the new one. UpdateRuntime passes a frame's delta time to the base
 * Update.
 */
namespace Zenrovik.UModeler.UI.Runtimes
{
    using System;
    using Data;

    internal abstract class RuntimeRenderContext : RenderContext
    {
        private static RuntimeRenderContext current;

        private Rect boundsRect;

        protected RuntimeRenderContext(UI.Control control)
            : base(GetName(control), control, RenderContextType.Window)
        {
        }

        /// <summary>
        /// Runs before the base constructor, so a null control throws here. A control without a
        /// name uses its hash code as the context name.
        /// </summary>
        private static string GetName(UI.Control control)
        {
            if (control == null)
            {
                throw new ArgumentNullException(nameof(control));
            }

            if (control.Name != string.Empty)
            {
                return control.Name;
            }

            return $"{control.GetHashCode()}";
        }

        public static RuntimeRenderContext GetRenderContext(UI.FrameworkElement frameworkElement)
        {
            if (RenderContext.GetRenderContext(frameworkElement) is RuntimeRenderContext renderContext)
            {
                return renderContext;
            }

            throw new System.InvalidOperationException();
        }

        [System.Obsolete("use Render() instead")]
        public Size Render(Rect rect)
        {
            return Size.Empty;
        }

        public void Render()
        {
            // Dividing by the application scale puts the mouse position in the same units as the
            // rect returned by the base Render.
            var mousePosition = (Point)UnityEngine.Event.current.mousePosition / this.Application.Scale;
            var parentBoundsRect = RuntimeApplication.Current.ScreenRect;
            var result = this.Render(this.RenderRect, parentBoundsRect);

            switch (UnityEngine.Event.current.type)
            {
                case UnityEngine.EventType.MouseDown:
                {
                    // Marking the event used hides a press on this window from GUI code that runs
                    // after it.
                    if (result.Contains(mousePosition))
                    {
                        UnityEngine.Event.current.Use();
                    }

                    break;
                }
                case UnityEngine.EventType.MouseUp:
                {
                    if (result.Contains(mousePosition))
                    {
                        UnityEngine.Event.current.Use();
                    }

                    break;
                }
            }

            // Saved after drawing, so Contains answers for the most recent frame. Before the first
            // Render it holds the default rect.
            this.boundsRect = result;
        }

        public bool Contains(Point point)
        {
            return this.boundsRect.Contains(point);
        }

        public virtual Rect RenderRect { get; set; }

        public Point RenderLocation
        {
            get => this.RenderRect.Location;
            set
            {
                // RenderRect is replaced only on a real change, and the size is kept, so moving a
                // window never resizes it.
                if (this.RenderRect.Location != value)
                {
                    var size = this.RenderRect.Size;
                    this.RenderRect = new Rect(value, size);
                }
            }
        }

        public override Application Application
        {
            get => RuntimeApplication.Current;
        }

        public override bool Repaint()
        {
            return false;
        }

        public virtual bool Topmost
        {
            get => false;
        }

        public static RuntimeRenderContext Current
        {
            get => current;
            set
            {
                // Assigning the context that is already current does nothing. Either the old or
                // the new value may be null.
                if (current != value)
                {
                    current?.Deactivate();
                    current = value;
                    current?.Activate();
                }
            }
        }

        protected override void RenderCursor(Rect rect, UI.Cursor cursor)
        {
        }

        public void UpdateRuntime(float deltaTime)
        {
            this.Update(deltaTime);
        }

        private void Activate()
        {
            this.IsActive = true;
        }

        private void Deactivate()
        {
            this.IsActive = false;
        }
    }
}
