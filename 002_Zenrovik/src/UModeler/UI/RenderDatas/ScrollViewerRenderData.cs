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
        private Styler si;
        private Styler st;
        private GUIStyle backup;
        private GUIStyle backupThumb;
        private GUIStyle backupUp;
        private GUIStyle backupDown;
        private GUIStyle si1 = new GUIStyle();
        private GUIStyle si2 = new GUIStyle();
        private GUIStyle st1 = new GUIStyle();
        private GUIStyle st2 = new GUIStyle();

        public ScrollViewerRenderData(T scrollViewer, Application application) : base(scrollViewer, application)
        {
            this.scrollViewer = scrollViewer;
            this.si = new Styler(application, out this.si1, out this.si2);
            this.si.GenerateBackground(Thickness.Empty, Thickness.Empty, Colors.Transparent, RenderColors.ScrollViewer.Background);
            this.si.UpdateFixedWidth(RenderContext.VerticalScrollbar);
            this.si.UpdateStretchWidth(true);
            this.si.UpdateStretchHeight(false);
            this.si.UpdateMargin(new Thickness(-RenderContext.VerticalScrollbar * 0.5f, 0, 0, 0));
            this.st = new Styler(application, out this.st1, out this.st2);
            this.st.GenerateBackground(new Thickness(1f), new Thickness(3f), RenderColors.ScrollViewer.BackgroundThumb, RenderColors.ScrollViewer.BackgroundThumb);
            this.st.UpdateFixedWidth(RenderContext.VerticalScrollbar);
        }

        protected override void OnRenderPush(Rect rect, GUIStyle style)
        {
            var scale = this.Application.Scale;
            var position = new Point(scrollViewer.HorizontalPosition, scrollViewer.VerticalPosition) * scale;
            var viewRect = new Rect(this.Offset, this.scrollViewer.ContentSize) * scale;

            if (this.Application is RuntimeApplication)
            {
                backup = GUI.skin.verticalScrollbar;
                backupThumb = GUI.skin.verticalScrollbarThumb;
                backupUp = GUI.skin.verticalScrollbarUpButton;
                backupDown = GUI.skin.verticalScrollbarDownButton;
                GUI.skin.verticalScrollbar = si2;
                GUI.skin.verticalScrollbarThumb = st2;
                GUI.skin.verticalScrollbarUpButton = emptyStyle;
                GUI.skin.verticalScrollbarDownButton = emptyStyle;
            }


            var newPosition = GUI.BeginScrollView(rect, position, viewRect, false, false);
            if (this.Application is RuntimeApplication)
            {
                GUI.skin.verticalScrollbar = backup;
                GUI.skin.verticalScrollbarThumb = backupThumb;
                GUI.skin.verticalScrollbarUpButton = backupUp;
                GUI.skin.verticalScrollbarDownButton = backupDown;
            }
            this.scrollViewer.HorizontalPosition = newPosition.x / scale;
            this.scrollViewer.VerticalPosition = newPosition.y / scale;
        }

        protected override bool OnRender(Rect rect, GUIStyle style)
        {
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
                GUI.skin.verticalScrollbar = si2;
                GUI.skin.verticalScrollbarThumb = st2;
                GUI.skin.verticalScrollbarUpButton = emptyStyle;
                GUI.skin.verticalScrollbarDownButton = emptyStyle;
            }
            GUI.EndScrollView();
            if (this.Application is RuntimeApplication)
            {
                GUI.skin.verticalScrollbar = backup;
                GUI.skin.verticalScrollbarThumb = backupThumb;
                GUI.skin.verticalScrollbarUpButton = backupUp;
                GUI.skin.verticalScrollbarDownButton = backupDown;
            }
        }

        private static readonly GUIStyle emptyStyle = TextureResources.GetStyleByColor(Colors.Red);
    }
}
