/*
 * Renders a Control's background, border and foreground through the Styler, rebuilding them
 * lazily. Each brush is wrapped in a BrushRenderData whose callback raises a dirty flag. The
 * background and border brushes share one flag, because both feed a single generated texture.
 * OnPropertyChanged either assigns a new brush or raises the flag directly for shape and state
 * changes. OnRender rebuilds whatever is dirty just before drawing, so several changes before one
 * render lead to a single regeneration.
 */
using Zenrovik.UModeler.UI.Controls;
using UnityEngine;
using Brush = Zenrovik.UModeler.UI.Data.Brush;
using Rect = Zenrovik.UModeler.UI.Data.Rect;
using Size = Zenrovik.UModeler.UI.Data.Size;

namespace Zenrovik.UModeler.UI.RenderDatas
{
    [RenderData(typeof(Control))]
    internal class ControlRenderData<T> : FrameworkElementRenderData<T> where T : Control
    {
        private readonly T control;
        private readonly BrushRenderData backgroundRenderData;
        private readonly BrushRenderData borderRenderData;
        private readonly BrushRenderData foregroundRenderData;
        /// <summary>
        /// Both flags start true, so the first render builds the background and the text colour
        /// even if no callback has fired.
        /// </summary>
        private bool isBackgroundDirty = true;
        private bool isForegroundDirty = true;

        public ControlRenderData(T control, Application application) : base(control, application)
        {
            // The border colour is baked into the same texture as the background, so a border
            // brush change also marks the background dirty.
            this.backgroundRenderData = new BrushRenderData(() => isBackgroundDirty = true);
            this.borderRenderData = new BrushRenderData(() => isBackgroundDirty = true);
            this.foregroundRenderData = new BrushRenderData(() => isForegroundDirty = true);
            this.control = control;
            this.backgroundRenderData.Value = control.Background;
            this.foregroundRenderData.Value = control.Foreground;
            this.borderRenderData.Value = control.BorderBrush;
            this.Styler.UpdatePadding(control.Padding);
        }

        protected override void OnPropertyChanged(UIElementPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == Control.BackgroundProperty)
            {
                this.backgroundRenderData.Value = (Brush) e.NewValue;
            }
            else if (e.Property == Control.ForegroundProperty)
            {
                this.foregroundRenderData.Value = (Brush) e.NewValue;
            }
            else if (e.Property == Control.BorderBrushProperty)
            {
                this.borderRenderData.Value = (Brush) e.NewValue;
            }
            else if (e.Property == Control.BorderThicknessProperty ||
                     e.Property == Control.CornerRadiusProperty ||
                     e.Property == Control.OmitSelfRenderingProperty ||
                     e.Property == Control.IsKeyboardFocusedProperty ||
                     e.Property == Control.IsMouseOverProperty ||
                     e.Property == Control.StyleProperty)
            {
                // These properties affect the generated texture without replacing a brush, so only
                // the flag is raised and the rebuild waits for the next render.
                this.isBackgroundDirty = true;
            }
            else if (e.Property == Control.PaddingProperty)
            {
                this.Styler?.UpdatePadding((Data.Thickness) e.NewValue);
            }
        }

        protected override bool OnRender(Rect rect, GUIStyle style)
        {
            if (this.isBackgroundDirty)
            {
                this.UpdateBackground();
                // The flag is cleared even when OmitSelfRendering skipped generation, so a later
                // change to that property has to raise it again.
                this.isBackgroundDirty = false;
            }

            if (this.isForegroundDirty)
            {
                this.Styler?.UpdateForeground(this.foregroundRenderData.Value);
                this.isForegroundDirty = false;
            }

            return base.OnRender(rect, style);
        }

        protected override bool HasStyle => true;
        private void UpdateBackground()
        {
            if (!this.control.OmitSelfRendering)
            {
                // Passes the resolved colours held by the brush wrappers rather than the control's
                // brushes, using the Color overload of GenerateBackground.
                this.Styler?.GenerateBackground(this.control.BorderThickness, this.control.CornerRadius, this.borderRenderData.Color, this.backgroundRenderData.Color);
            }
        }
    }
}
