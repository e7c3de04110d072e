/*
 * Scrolls a single content element: measure asks the content for its natural size on each
 * scrollable axis and reserves room for scrollbars on overflow, and arrange places the content at
 * the padding offset. Arrange also publishes the read-only extent and viewport values that
 * scrollbars use. VerticalPosition and HorizontalPosition become a negative render offset, applied
 * in both arrange and render, so content slides under the clipped viewport. Arrange reads the
 * DesiredSize that measure produced, so the two passes must run in that order.
 */
using Zenrovik.UModeler.UI.Data;

namespace Zenrovik.UModeler.UI.Controls
{
    public class ScrollViewer : ContentControl
    {
        /// <summary>
        /// Scroll offsets in content units; both flag Layout and Render, so setting one relayouts
        /// and redraws the viewer.
        /// </summary>
        public static readonly UIElementProperty VerticalPositionProperty;
        public static readonly UIElementProperty HorizontalPositionProperty;

        /// <summary>
        /// Vertical scrolling defaults to true; the horizontal setting is registered without a
        /// DefaultValue.
        /// </summary>
        public static readonly UIElementProperty CanVerticalScrollProperty;
        public static readonly UIElementProperty CanHorizontalScrollProperty;

        /// <summary>
        /// The private keys let only this class write these values; outside code gets the public
        /// read-only properties.
        /// </summary>
        private static readonly UIElementPropertyKey VerticalSizePropertyKey;
        public static readonly UIElementProperty VerticalSizeProperty;

        private static readonly UIElementPropertyKey HorizontalSizePropertyKey;
        public static readonly UIElementProperty HorizontalSizeProperty;

        private static readonly UIElementPropertyKey ViewportHeightPropertyKey;
        public static readonly UIElementProperty ViewportHeightProperty;

        private static readonly UIElementPropertyKey ViewportWidthPropertyKey;
        public static readonly UIElementProperty ViewportWidthProperty;


        public bool CanVerticalScroll
        {
            get => (bool)GetValue(CanVerticalScrollProperty);
            set => SetValue(CanVerticalScrollProperty, value);
        }

        public bool CanHorizontalScroll
        {
            get => (bool)GetValue(CanHorizontalScrollProperty);
            set => SetValue(CanHorizontalScrollProperty, value);
        }

        /// <summary>
        /// Padded size the content was last arranged at; it stays at its default until an arrange
        /// with content has run.
        /// </summary>
        public Size ContentSize => contentSize;

        static ScrollViewer()
        {
            VerticalPositionProperty = UIElementProperty.Register<ScrollViewer, float>("VerticalPosition"
                , FrameworkElementPropertyFlags.Layout | FrameworkElementPropertyFlags.Render);
            HorizontalPositionProperty = UIElementProperty.Register<ScrollViewer, float>("HorizontalPosition"
                , FrameworkElementPropertyFlags.Layout | FrameworkElementPropertyFlags.Render);

            CanVerticalScrollProperty = UIElementProperty.Register<ScrollViewer, bool>(nameof(CanVerticalScroll)
                , new FrameworkElementPropertySettings<ScrollViewer, bool>(FrameworkElementPropertyFlags.Layout | FrameworkElementPropertyFlags.Render)
                {
                    DefaultValue = true,
                });
            CanHorizontalScrollProperty = UIElementProperty.Register<ScrollViewer, bool>(nameof(CanHorizontalScroll)
                , new FrameworkElementPropertySettings<ScrollViewer, bool>(FrameworkElementPropertyFlags.Layout | FrameworkElementPropertyFlags.Render));

            VerticalSizePropertyKey = UIElementProperty.RegisterReadOnly<ScrollViewer, float>("VerticalSize");
            VerticalSizeProperty = VerticalSizePropertyKey.Property;
            HorizontalSizePropertyKey = UIElementProperty.RegisterReadOnly<ScrollViewer, float>("HorizontalSize");
            HorizontalSizeProperty = HorizontalSizePropertyKey.Property;
            
            ViewportHeightPropertyKey = UIElementProperty.RegisterReadOnly<ScrollViewer, float>("ViewportHeight");
            ViewportHeightProperty = ViewportHeightPropertyKey.Property;

            ViewportWidthPropertyKey = UIElementProperty.RegisterReadOnly<ScrollViewer, float>("ViewportWidth");
            ViewportWidthProperty = ViewportWidthPropertyKey.Property;

            // Clipping defaults on so content shifted by the scroll offset is cut at the viewer's
            // bounds.
            ClipToBoundsProperty.AddOverride(typeof(ScrollViewer), new UIElementPropertySettings() { DefaultValue = true });
        }

        public float VerticalPosition
        {
            get => (float)GetValue(VerticalPositionProperty);
            set => SetValue(VerticalPositionProperty, value);
        }

        public float HorizontalPosition
        {
            get => (float)GetValue(HorizontalPositionProperty);
            set => SetValue(HorizontalPositionProperty, value);
        }

        public float VerticalSize
        {
            get => (float)GetValue(VerticalSizeProperty);
            private set => SetValue(VerticalSizePropertyKey, value);
        }
        public float HorizontalSize
        {
            get => (float)GetValue(HorizontalSizeProperty);
            private set => SetValue(HorizontalSizePropertyKey, value);
        }
        public float ViewportHeight
        {
            get => (float)GetValue(ViewportHeightProperty);
            private set => SetValue(ViewportHeightPropertyKey, value);
        }
        public float ViewportWidth
        {
            get => (float)GetValue(ViewportWidthProperty);
            private set => SetValue(ViewportWidthPropertyKey, value);
        }
        
        private bool isHorizontal;
        private bool isVertical;

        private Size contentSize;

        protected override Size OnMeasure(Size availableSize)
        {
            Thickness padding = Padding;
            // Padding is taken off only for the first measure; the second measure below receives
            // the unpadded size.
            Size availableContentSize = availableSize - padding;

            FrameworkElement element = ContentElement;
            // An infinite length on a scrollable axis lets the content report its full natural
            // length there instead of being squeezed to fit.
            Size suggestSize = new Size(
                CanHorizontalScroll ? float.PositiveInfinity : availableContentSize.Width, 
                CanVerticalScroll   ? float.PositiveInfinity : availableContentSize.Height);
            Size contentSize = element is { } ? element.MeasureSize(suggestSize) : Size.Empty;

            // When the parent offers unlimited space on an axis, the viewer sizes to the content
            // on that axis.
            availableSize.Width = float.IsPositiveInfinity(availableSize.Width) ? contentSize.Width : availableSize.Width;
            availableSize.Height = float.IsPositiveInfinity(availableSize.Height) ? contentSize.Height : availableSize.Height;

            // Example with zero padding: available 200x100, only vertical scrolling allowed,
            // content measures 150x300, so the vertical bar is needed, the width shrinks by
            // VerticalScrollbar, and the result is (200 - VerticalScrollbar, 100).
            bool isHositontal = CanHorizontalScroll && contentSize.Width > availableSize.Width;
            bool isVertical = CanVerticalScroll && contentSize.Height > availableSize.Height;
            if (isHositontal || isVertical)
            {
                // A horizontal bar takes height and a vertical bar takes width, so the content is
                // measured again in the reduced space.
                if (isHositontal)
                    availableSize.Height -= RenderContext.HorizontalScrollbar;
                if (isVertical)
                    availableSize.Width -= RenderContext.VerticalScrollbar;
                Size availableSize2 = element is { } ? element.MeasureSize(availableSize) : Size.Empty;
                availableSize.Width = float.IsPositiveInfinity(availableSize.Width) ? availableSize2.Width : availableSize.Width;
                availableSize.Height = float.IsPositiveInfinity(availableSize.Height) ? availableSize2.Height : availableSize.Height;
            }

            // The viewer asks for the offered size, minus any scrollbar room, and not for the
            // content size, unless the offer was infinite.
            return availableSize;
        }
        
        /// <summary>
        /// Arranges the content and then records the scroll range and viewport from the final size.
        /// </summary>
        protected override Size OnArrange(Size availableSize)
        {
            FrameworkElement element = ContentElement;
            if (element is { })
            {
                Thickness padding = Padding;
                Size availableContentSize = availableSize - padding;
                Thickness margin = element.Margin;
                Size desiredSize = element.DesiredSize;
                Point vector = new Point(padding.Left, padding.Top);
                // Overflow here compares the content's measured size with the padded space.
                bool isHorizontal = CanHorizontalScroll && desiredSize.Width > availableContentSize.Width;
                bool isVertical = CanVerticalScroll && desiredSize.Height > availableContentSize.Height;

                // On an axis that cannot scroll, the content loses room to the other axis's
                // scrollbar.
                if (!CanHorizontalScroll)
                    availableContentSize.Width = isVertical ? (availableContentSize.Width - RenderContext.VerticalScrollbar) : availableContentSize.Width;
                if (!CanVerticalScroll)
                    availableContentSize.Height = isHorizontal ? (availableContentSize.Height - RenderContext.HorizontalScrollbar) : availableContentSize.Height;

                // On an overflowing axis the content keeps its full desired length; the offset and
                // clipping show only part of it.
                if (isVertical)
                    availableContentSize.Height = desiredSize.Height;
                if (isHorizontal)
                    availableContentSize.Width = desiredSize.Width;

                Rect rect = new Rect(vector, availableContentSize);
                element.Arrange(rect);

                // Negative positions move the content up and left as the scroll position grows.
                RenderData.Offset = new Point(-HorizontalPosition, -VerticalPosition);
                contentSize = availableContentSize + padding;
                // Scroll range beyond the viewport. Example: height 100, zero padding, content 300
                // tall gives VerticalSize 200; content that fits gives 100 - 100 = 0.
                VerticalSize = availableContentSize.Height - availableSize.Height + padding.Vertical;
                HorizontalSize = availableContentSize.Width - availableSize.Width + padding.Horizontal;
                // Visible area inside the padding.
                ViewportHeight = availableSize.Height - padding.Vertical;
                ViewportWidth = availableSize.Width - padding.Horizontal;
            }
            return availableSize;
        }
        
        protected override void OnRender(DrawingContext drawingContext, Rect rect)
        {
            base.OnRender(drawingContext, rect);

            // The offset is set again after the base render, so each render pass uses the current
            // positions.
            RenderData.Offset = new Point(-HorizontalPosition, -VerticalPosition);
        }
    }
}
