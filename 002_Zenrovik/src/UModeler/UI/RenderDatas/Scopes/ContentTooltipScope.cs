/*
 * Blanks a GUIContent's tooltip for the life of a using block when the element's render context
 * exists and is not the tooltip scope, then puts the saved text back on Dispose.
 */
namespace Zenrovik.UModeler.UI.RenderDatas.Scopes
{
    using System;
    using UnityEngine;

    internal class ContentTooltipScope : IDisposable
    {
        private readonly FrameworkElement frameworkElement;

        private readonly GUIContent content;
        private readonly string tooltip;

        public ContentTooltipScope(FrameworkElement frameworkElement, GUIContent content)
        {
            this.frameworkElement = frameworkElement ?? throw new ArgumentNullException(nameof(frameworkElement));
            this.content = content ?? throw new ArgumentNullException(nameof(content));

            // Saved before any clearing so that Dispose can restore the caller's text.
            this.tooltip = content.tooltip;

            var renderContext = RenderContext.GetRenderContext(this.frameworkElement);

            // A null render context leaves the tooltip untouched.
            if (renderContext != null && renderContext.Type != RenderContext.TooltipScope)
                this.content.tooltip = string.Empty;
        }

        public void Dispose()
        {
            this.content.tooltip = tooltip;
        }
    }
}
