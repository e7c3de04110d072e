/*
 * Draws a ScrollViewer with Unity's IMGUI scroll view and converts between the element's unscaled
 * scroll positions and scaled GUI coordinates. OnRenderPush opens the view with
 * GUI.BeginScrollView and writes any changed position back. Child content is then drawn inside the
 * view, and OnRenderPop closes it with GUI.EndScrollView, so the two calls must be paired. For a
 * RuntimeApplication, the skin's vertical scrollbar styles are replaced around each of those GUI
 * calls with styles built by two private Stylers, then restored right after.
 */
using Zenrovik.UModeler.UI.Controls;
using Zenrovik.UModeler.UI.Data;
using Zenrovik.UModeler.UI.Runtimes;
using UnityEngine;
using Point = Zenrovik.UModeler.UI.Data.Point;
using Rect = Zenrovik.UModeler.UI.Data.Rect;

namespace Zenrovik.UModeler.UI.RenderDatas
{
    [RenderData(typeof(ScrollViewer))]
    internal class ScrollViewerRenderData<T> : ContentControlRenderData<T> where T : ScrollViewer
    {
        private readonly T scrollViewer;
        /// <summary>
        /// Styler for the scrollbar track; its render style is swapped into GUI.skin when the
        /// application is a RuntimeApplication.
        /// </summary>
        private Styler scrollbarStyler;
        private Styler thumbStyler;
        /// <summary>
        /// Hold the skin's own scrollbar styles while the custom ones are swapped in; they are
        /// refilled before each swap, in push and pop alike.
        /// </summary>
        private GUIStyle backup;
        private GUIStyle backupThumb;
        private GUIStyle backupUp;
        private GUIStyle backupDown;
        private GUIStyle scrollbarLayoutStyle = new GUIStyle();
        private GUIStyle scrollbarRenderStyle = new GUIStyle();
        private GUIStyle thumbLayoutStyle = new GUIStyle();
        private GUIStyle thumbRenderStyle = new GUIStyle();

        public ScrollViewerRenderData(T scrollViewer, Application application) : base(scrollViewer, application)
        {
            this.scrollViewer = scrollViewer;
            this.scrollbarStyler = new Styler(application, out this.scrollbarLayoutStyle, out this.scrollbarRenderStyle);
            this.scrollbarStyler.GenerateBackground(Thickness.Empty, Thickness.Empty, Colors.Transparent, RenderColors.ScrollViewer.Background);
            this.scrollbarStyler.UpdateFixedWidth(RenderContext.VerticalScrollbar);
            this.scrollbarStyler.UpdateStretchWidth(true);
            this.scrollbarStyler.UpdateStretchHeight(false);
            // A negative left margin of half the scrollbar width pulls the track left by that
            // amount.
            this.scrollbarStyler.UpdateMargin(new Thickness(-RenderContext.VerticalScrollbar * 0.5f, 0, 0, 0));
            this.thumbStyler = new Styler(application, out this.thumbLayoutStyle, out this.thumbRenderStyle);
            this.thumbStyler.GenerateBackground(new Thickness(1f), new Thickness(3f), RenderColors.ScrollViewer.BackgroundThumb, RenderColors.ScrollViewer.BackgroundThumb);
            this.thumbStyler.UpdateFixedWidth(RenderContext.VerticalScrollbar);
        }

        protected override void OnRenderPush(Rect rect, GUIStyle style)
        {
            var scale = this.Application.Scale;
            // Positions are stored unscaled, so at scale 2 a VerticalPosition of 10 is passed to
            // Unity as 20.
            var position = new Point(scrollViewer.HorizontalPosition, scrollViewer.VerticalPosition) * scale;
            var viewRect = new Rect(this.Offset, this.scrollViewer.ContentSize) * scale;

            if (this.Application is RuntimeApplication)
            {
                backup = GUI.skin.verticalScrollbar;
                backupThumb = GUI.skin.verticalScrollbarThumb;
                backupUp = GUI.skin.verticalScrollbarUpButton;
                backupDown = GUI.skin.verticalScrollbarDownButton;
                GUI.skin.verticalScrollbar = scrollbarRenderStyle;
                GUI.skin.verticalScrollbarThumb = thumbRenderStyle;
                GUI.skin.verticalScrollbarUpButton = emptyStyle;
                GUI.skin.verticalScrollbarDownButton = emptyStyle;
            }


            // Neither scrollbar is forced visible; Unity shows one only when viewRect exceeds
            // rect.
            var newPosition = GUI.BeginScrollView(rect, position, viewRect, false, false);
            if (this.Application is RuntimeApplication)
            {
                // Restored at once so the replaced styles affect only this scroll view and not GUI
                // drawn later.
                GUI.skin.verticalScrollbar = backup;
                GUI.skin.verticalScrollbarThumb = backupThumb;
                GUI.skin.verticalScrollbarUpButton = backupUp;
                GUI.skin.verticalScrollbarDownButton = backupDown;
            }
            // Dividing by scale maps Unity's result back: a returned y of 30 at scale 2 stores a
            // VerticalPosition of 15.
            this.scrollViewer.HorizontalPosition = newPosition.x / scale;
            this.scrollViewer.VerticalPosition = newPosition.y / scale;
        }

        protected override bool OnRender(Rect rect, GUIStyle style)
        {
            // Draws the control's own styled box behind the content before the base render.
            GUI.Box(rect, string.Empty, style);
            return base.OnRender(rect, style);
        }

        protected override void OnRenderPop(GUIStyle style)
        {
            if (this.Application is RuntimeApplication)
            {
                backup = GUI.skin.verticalScrollbar;
                backupThumb = GUI.skin.verticalScrollbarThumb;
                backupUp = GUI.skin.verticalScrollbarUpButton;
                backupDown = GUI.skin.verticalScrollbarDownButton;
                GUI.skin.verticalScrollbar = scrollbarRenderStyle;
                GUI.skin.verticalScrollbarThumb = thumbRenderStyle;
                GUI.skin.verticalScrollbarUpButton = emptyStyle;
                GUI.skin.verticalScrollbarDownButton = emptyStyle;
            }
            // The same swap and restore wraps EndScrollView, so the custom scrollbar styles are
            // also in place while the view is closed.
            GUI.EndScrollView();
            if (this.Application is RuntimeApplication)
            {
                GUI.skin.verticalScrollbar = backup;
                GUI.skin.verticalScrollbarThumb = backupThumb;
                GUI.skin.verticalScrollbarUpButton = backupUp;
                GUI.skin.verticalScrollbarDownButton = backupDown;
            }
        }

        /// <summary>
        /// Shared single-colour style used for the up and down scrollbar buttons while the skin is
        /// swapped.
        /// </summary>
        private static readonly GUIStyle emptyStyle = TextureResources.GetStyleByColor(Colors.Red);
    }
}
