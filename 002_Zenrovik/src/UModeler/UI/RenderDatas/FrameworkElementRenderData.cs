/*
 * Draws a FrameworkElement with Unity's immediate-mode GUI. When a subclass reports HasStyle, a
 * Styler builds the layout and render GUIStyles and keeps them in step with size, margin and
 * alignment changes; otherwise both stay GUIStyle.none. The sealed measure and render overrides
 * forward to overloads that also take a style, which is where subclasses plug in. Focus events
 * from the element are mirrored onto Unity's keyboard focus until disposal unhooks them.
 */
using System.Collections.Generic;
using Zenrovik.UModeler.UI.Controls;
using Zenrovik.UModeler.UI.Data;
using UnityEngine;
using Rect = Zenrovik.UModeler.UI.Data.Rect;
using Size = Zenrovik.UModeler.UI.Data.Size;

namespace Zenrovik.UModeler.UI.RenderDatas
{
    [RenderData(typeof(FrameworkElement))]
    public class FrameworkElementRenderData<T> : RenderData where T : FrameworkElement
    {
        /// <summary>
        /// Null when HasStyle is false, which is why the property handlers reach it through the
        /// null-conditional operator.
        /// </summary>
        protected Styler Styler { get; }

        /// <summary>
        /// Read inside the base constructor, before any subclass constructor body runs, so an
        /// override must not depend on subclass fields.
        /// </summary>
        protected virtual bool HasStyle { get; }

        private readonly T frameworkElement;
        private readonly Dictionary<UIElementProperty, object> valueByProperty = new Dictionary<UIElementProperty, object>();
        private readonly GUIStyle layoutStyle = GUIStyle.none;
        private readonly GUIStyle renderStyle = GUIStyle.none;

        public FrameworkElementRenderData(T frameworkElement, Application application) : base(frameworkElement, application)
        {
            if (HasStyle)
            {
                // Styler fills both style fields through out parameters, and the calls after it
                // seed them from the element's current values so the first measure does not see
                // defaults.
                Styler = new Styler(application, out layoutStyle, out renderStyle);

                Styler.UpdateFixedWidth(frameworkElement.Width);
                Styler.UpdateFixedHeight(frameworkElement.Height);
                Styler.UpdateMargin(frameworkElement.Margin);
                Styler.UpdateStretchWidth(frameworkElement.HorizontalAlignment);
                Styler.UpdateStretchHeight(frameworkElement.VerticalAlignment);
                Styler.UpdateRichText(true);
            }

            this.frameworkElement = frameworkElement;
            this.frameworkElement.GotFocus += FrameworkElement_GotFocus;
            this.frameworkElement.LostFocus += FrameworkElement_LostFocus;
        }

        protected override void OnPropertyChanged(UIElementPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (Equals(e.Property, FrameworkElement.WidthProperty))
            {
                Styler?.UpdateFixedWidth((float)e.NewValue);
            }
            else if (Equals(e.Property, FrameworkElement.HeightProperty))
            {
                Styler?.UpdateFixedHeight((float)e.NewValue);
            }
            else if (Equals(e.Property, FrameworkElement.MarginProperty))
            {
                Styler?.UpdateMargin((Data.Thickness)e.NewValue);
            }
            else if (Equals(e.Property, FrameworkElement.HorizontalAlignmentProperty))
            {
                Styler?.UpdateStretchWidth((HorizontalAlignment)e.NewValue);
            }
            else if (Equals(e.Property, FrameworkElement.VerticalAlignmentProperty))
            {
                Styler?.UpdateStretchHeight((VerticalAlignment)e.NewValue);
            }
        }

        protected sealed override Size OnMeasure(Size availableSize)
        {
            return OnMeasure(availableSize, layoutStyle);
        }

        protected sealed override void OnRenderPush(Rect rect)
        {
            OnRenderPush(rect, renderStyle);
        }

        protected sealed override bool OnRender(Rect rect)
        {
            return OnRender(rect, renderStyle);
        }

        protected sealed override void OnRenderPop()
        {
            OnRenderPop(renderStyle);
        }

        /// <summary>
        /// The default desired size is Size.Empty, so an element that overrides nothing takes no
        /// space in layout.
        /// </summary>
        protected virtual Size OnMeasure(Size availableSize, GUIStyle style)
        {
            return Size.Empty;
        }

        protected virtual void OnRenderPush(Rect rect, GUIStyle style)
        {
            base.OnRenderPush(rect);

            // With ClipToBounds, GUI.BeginGroup draws the style's background and makes later
            // drawing relative to rect and clipped by it; without it, a box is drawn only when the
            // style has a background texture.
            if (frameworkElement.ClipToBounds)
            {
                GUI.BeginGroup(rect, renderStyle);
            }
            else if (renderStyle.normal.background != null)
            {
                GUI.Box(rect, string.Empty, renderStyle);
            }
        }

        protected virtual bool OnRender(Rect rect, GUIStyle style)
        {
            return base.OnRender(rect);
        }

        protected virtual void OnRenderPop(GUIStyle style)
        {
            base.OnRenderPop();

            // Pairs with the BeginGroup in OnRenderPush, so ClipToBounds has to read the same in
            // push and pop to keep Unity's group stack balanced.
            if (frameworkElement.ClipToBounds)
            {
                GUI.EndGroup();
            }
        }

        /// <summary>
        /// Detaches the focus handlers so the element stops calling into this object after
        /// disposal.
        /// </summary>
        protected override void OnDispose()
        {
            frameworkElement.GotFocus -= FrameworkElement_GotFocus;
            frameworkElement.LostFocus -= FrameworkElement_LostFocus;

            base.OnDispose();
        }

        /// <summary>
        /// Moves Unity keyboard focus to this control's name, and skips the call when the control
        /// already holds focus.
        /// </summary>
        protected virtual void OnGotFocus()
        {
            string focus = GUI.GetNameOfFocusedControl();
            if (ControlName != focus)
            {
                GUI.FocusControl(ControlName);
            }
        }

        /// <summary>
        /// Clears Unity focus only if this control holds it, so focus that has already moved to
        /// another control is left alone.
        /// </summary>
        protected virtual void OnLostFocus()
        {
            string focus = GUI.GetNameOfFocusedControl();
            if (ControlName == focus)
            {
                GUI.FocusControl(null);
            }
        }

        private void FrameworkElement_GotFocus(object sender, System.EventArgs e)
        {
            OnGotFocus();
        }

        private void FrameworkElement_LostFocus(object sender, System.EventArgs e)
        {
            OnLostFocus();
        }
    }
}
