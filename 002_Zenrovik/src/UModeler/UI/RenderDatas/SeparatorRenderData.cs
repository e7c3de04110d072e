/*
 * Draws a separator as up to two flat boxes: a background that fills the rect, then a foreground
 * line that is Thickness high, stretched across the width and centered vertically. Each brush is
 * resolved to a color-keyed style from TextureResources. A transparent color, or a brush that is
 * neither solid nor theme, leaves that style null, and that layer is skipped. HasStyle is false,
 * so no Styler exists and measuring falls back to the base Size.Empty.
 */
using Zenrovik.UModeler.UI.Controls;

using GUI = UnityEngine.GUI;
using GUIStyle = UnityEngine.GUIStyle;

namespace Zenrovik.UModeler.UI.RenderDatas
{
    [RenderData(typeof(Separator))]
    class SeparatorRenderData<T> : FrameworkElementRenderData<T> where T : Separator
    {
        private static readonly TextureGraphics drawingContext = new TextureGraphics();
        private readonly T separator;
        private GUIStyle foregroundStyle;
        private GUIStyle backgroundStyle;

        public SeparatorRenderData(T separator, Application application) : base(separator, application)
        {
            UpdateBackground(separator.Background);
            UpdateForeground(separator.Foreground);
            UpdatePadding(separator.Padding);

            this.separator = separator;
        }

        protected override void OnPropertyChanged(UIElementPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (Equals(e.Property, Separator.BackgroundProperty))
            {
                UpdateBackground((Data.Brush)e.NewValue);
            }
            else if (Equals(e.Property, Separator.ForegroundProperty))
            {
                UpdateForeground((Data.Brush)e.NewValue);
            }
            else if (Equals(e.Property, Separator.PaddingProperty))
            {
                UpdatePadding((Data.Thickness)e.NewValue);
            }
        }

        protected override bool OnRender(Data.Rect rect, GUIStyle style)
        {
            // The background is drawn first so the line stays on top of it.
            if (backgroundStyle != null)
            {
                GUI.Box(rect, string.Empty, backgroundStyle);
            }

            if (foregroundStyle != null)
            {
                GUI.Box(LayoutUtility.Arrange(rect, new Data.Size(separator.ActualWidth, separator.Thickness), separator.Padding, HorizontalAlignment.Stretch, VerticalAlignment.Center), string.Empty, foregroundStyle);
            }

            return true;
        }

        protected override bool HasStyle => false;

        private void UpdatePadding(Data.Thickness padding)
        {

        }

        private void UpdateForeground(Data.Brush foreground)
        {
            Data.Color color = RenderDataUtility.GetColor(foreground);
            // Transparent doubles as "draw nothing", because GetColor also returns it for brushes
            // it cannot resolve.
            if (color == Data.Colors.Transparent)
            {
                foregroundStyle = null;
            }
            else
            {
                foregroundStyle = TextureResources.GetStyleByColor(color);
            }
        }

        private void UpdateBackground(Data.Brush background)
        {
            Data.Color color = RenderDataUtility.GetColor(background);
            if (color == Data.Colors.Transparent)
            {
                backgroundStyle = null;
            }
            else
            {
                backgroundStyle = TextureResources.GetStyleByColor(color);
            }
        }
    }
}
