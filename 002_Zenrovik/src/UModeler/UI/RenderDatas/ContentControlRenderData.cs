/*
 * Adds text alignment, font style and tooltip handling on top of ControlRenderData for content
 * controls. Alignment and font style are pushed into the Styler once, at construction. The tooltip
 * lives in a reusable GUIContent, which OnPropertyChanged keeps current and OnRender hands to
 * ContentTooltipScope around the base render.
 */
using Zenrovik.UModeler.UI.Controls;
using Zenrovik.UModeler.UI.RenderDatas.Scopes;
using UnityEngine;
using Brush = Zenrovik.UModeler.UI.Data.Brush;
using Rect = Zenrovik.UModeler.UI.Data.Rect;

namespace Zenrovik.UModeler.UI.RenderDatas
{
    [RenderData(typeof(ContentControl))]
    internal class ContentControlRenderData<T> : ControlRenderData<T> where T : ContentControl
    {
        private readonly T contentControl;
        /// <summary>
        /// A single GUIContent is reused across renders, and this class only sets its tooltip.
        /// </summary>
        private readonly GUIContent content = new GUIContent();

        public ContentControlRenderData(T contentControl, Application application) : base(contentControl, application)
        {
            // Builds a Unity TextAnchor name from a vertical part and a horizontal part. Stretch
            // counts as Center, and only Bottom gives Lower, so Right with Bottom parses as
            // LowerRight while Left with Top parses as MiddleLeft.
            var horizontalName = contentControl.HorizontalContentAlignment != HorizontalAlignment.Stretch ? $"{contentControl.HorizontalContentAlignment}" : $"{HorizontalAlignment.Center}";
            var verticalName = contentControl.VerticalContentAlignment == VerticalAlignment.Bottom ? "Lower" : "Middle";
            var textAnchor = (TextAnchor)System.Enum.Parse(typeof(TextAnchor), verticalName + horizontalName);
            this.Styler.UpdateTextAnchor(textAnchor);
            this.Styler.UpdateFontStyle(FontUtility.GetFontStyle(contentControl));
            this.content.tooltip = contentControl.Tooltip;
            this.contentControl = contentControl;
        }

        protected override bool OnRender(Rect rect, GUIStyle style)
        {
            using (new ContentTooltipScope(this.contentControl, this.content))
            {
                return base.OnRender(rect, style);
            }
        }
        protected override void OnPropertyChanged(UIElementPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == ContentControl.TooltipProperty)
            {
                this.content.tooltip = this.contentControl.Tooltip;
            }
        }
    }
}
