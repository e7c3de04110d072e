/*
 * Renders a grid splitter as a single coloured bar. The bar is the splitter's Length wide and as
 * tall as the rect, centred horizontally inside the padding. It is drawn with a style built from
 * the Foreground brush. That style is built in the constructor and rebuilt only when
 * ForegroundProperty changes.
 */
using Zenrovik.UModeler.UI.Controls;
using Zenrovik.UModeler.UI.Data;
using UnityEngine;
using Color = Zenrovik.UModeler.UI.Data.Color;
using Rect = Zenrovik.UModeler.UI.Data.Rect;

namespace Zenrovik.UModeler.UI.RenderDatas {
    [RenderData(typeof(GridSplitter))]
    internal class GridSplitterRenderData<T> : FrameworkElementRenderData<T> where T : GridSplitter {
        private readonly GridSplitter gridSplitter;
        private Color lineColor;
        private GUIStyle lineStyle = GUIStyle.none;

        public GridSplitterRenderData(T gridSplitter, Application application) : base(gridSplitter, application) {
            this.gridSplitter = gridSplitter;

            this.UpdateLineColor();
        }

        protected override bool OnRender(Rect rect, GUIStyle style) {
            Size size = new Size(this.gridSplitter.Length, rect.Height);
            Thickness padding = this.gridSplitter.Padding;
            // Arrange centres the bar horizontally and stretches it vertically, and the empty text
            // leaves only the style's background visible.
            UnityEngine.GUI.Box(LayoutUtility.Arrange(rect, size, padding, HorizontalAlignment.Center, VerticalAlignment.Stretch), string.Empty, this.lineStyle);
            return true;
        }

        protected override void OnPropertyChanged(UIElementPropertyChangedEventArgs e) {
            base.OnPropertyChanged(e);

            if (e.Property == Control.ForegroundProperty) {
                this.UpdateLineColor();
            }
        }

        protected override bool HasStyle => false;

        private void UpdateLineColor() {
            this.lineColor = RenderDataUtility.GetColor(this.gridSplitter.Foreground);
            // The style fetched for the colour replaces the GUIStyle.none the field starts with.
            this.lineStyle = TextureResources.GetStyleByColor(this.lineColor);
        }
    }
}
