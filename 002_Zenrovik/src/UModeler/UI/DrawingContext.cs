/*
 * Thin internal facade over a RenderContext: PushRender, Render and PopRender forward straight to
 * it, while EventType and Point carry an event type and a point alongside. The context is required
 * at construction and is never replaced.
 */
using UnityEngine;
using Zenrovik.UModeler.UI.Data;

namespace Zenrovik.UModeler.UI
{
    public sealed class DrawingContext
    {
        private readonly RenderContext renderContext;

        internal DrawingContext(RenderContext renderContext)
        {
            this.renderContext = renderContext ?? throw new System.ArgumentNullException("renderContext");
        }

        internal void PushRender(FrameworkElement frameworkElement)
        {
            renderContext.PushRender(frameworkElement);
        }

        internal void Render(FrameworkElement frameworkElement)
        {
            renderContext.Render(frameworkElement);
        }

        internal void PopRender()
        {
            renderContext.PopRender();
        }

        internal EventType EventType { get; set; }
        
        internal Point Point { get; set; }
    }
}
