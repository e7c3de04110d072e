/*
 * Shows a context menu as a topmost render context that the runtime application tracks. On
 * creation it measures the menu at its natural size and anchors it to its target element. It then
 * keeps the result inside the screen, takes focus and listens for the menu's Closed event. When
 * the menu closes, the context unsubscribes and asks the application to queue it for removal, and
 * the application disposes it on its next GUI pass.
 */
using Zenrovik.UModeler.UI.Controls;
using Zenrovik.UModeler.UI.Data;

namespace Zenrovik.UModeler.UI.Runtimes
{
//============================================================================
// ■ RuntimeContextMenuRenderContext
//============================================================================
    internal sealed class RuntimeContextMenuRenderContext : RuntimeRenderContext
    {
    //========================================================================
    // ● 필드
    //========================================================================
        private readonly ContextMenu contextMenu;

    //========================================================================
    // ● 생성자
    //========================================================================
        public RuntimeContextMenuRenderContext(ContextMenu contextMenu) : base(contextMenu)
        {
            var anchor = contextMenu.Anchor;
            var targetAnchor = contextMenu.TargetAnchor;
            // Without a target element the anchor base is Rect.Empty, so the menu is placed
            // relative to an empty rect.
            var baseRect = contextMenu.Target == null ? Rect.Empty : RenderContext.GetActualRect(contextMenu.Target);

            var screenRect = this.Application.ScreenRect;
            var availableSize = new Size(float.PositiveInfinity, float.PositiveInfinity);
            // Measuring against infinite space gives the menu's natural size, which neither screen
            // nor parent limits.
            var size = this.Measure(availableSize);
            var rect = AnchorUtility.GetRect(baseRect, targetAnchor, anchor, size);
            var decisionRect = new Rect(rect.Location, size);
            // The anchored rect, at its measured size, is moved inside the screen bounds. This
            // keeps a menu opened near an edge fully visible.
            this.RenderRect = decisionRect.PutIn(screenRect);

			this.contextMenu = contextMenu;
			this.contextMenu.Focus();
			this.contextMenu.Closed += this.ContextMenu_Closed;
        }

    //========================================================================
    // ● 속성
    //========================================================================
        public override bool Topmost => true;
        /// <summary>
        /// Casts the base application to the runtime one. This is needed for ScreenRect and for the
        /// menu-specific Remove overload.
        /// </summary>
        public new RuntimeApplication Application => base.Application as RuntimeApplication;

    //========================================================================
    // ● 이벤트 처리
    //========================================================================
        private void ContextMenu_Closed(object sender, UIElementEventArgs args)
        {
            // Unsubscribes before queuing, so a second Closed event cannot queue the same context
            // again.
            this.contextMenu.Closed -= this.ContextMenu_Closed;
            this.Application.Remove(this);
        }
    }
}
