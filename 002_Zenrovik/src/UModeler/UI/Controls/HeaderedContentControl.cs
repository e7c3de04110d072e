/*
 * Adds a header value and its own alignment settings to a content control, and raises
 * HeaderChanged whenever the header value changes. Header layout defaults differ from content
 * defaults: the header sits left and stretches vertically, while content is centred both ways.
 */
using System;
using Zenrovik.UModeler.UI.Views;
namespace Zenrovik.UModeler.UI.Controls
{
    [ViewBaseScope("Header")]
    public class HeaderedContentControl : ContentControl
    {
        public static readonly UIElementProperty HorizontalHeaderAlignmentProperty = UIElementProperty.Register<HeaderedContentControl, HorizontalAlignment>(
            nameof(HorizontalHeaderAlignment),
            HorizontalAlignment.Left,
            FrameworkElementPropertyFlags.Layout);

        public static readonly UIElementProperty VerticalHeaderAlignmentProperty = UIElementProperty.Register<HeaderedContentControl, VerticalAlignment>(
            nameof(VerticalHeaderAlignment),
            VerticalAlignment.Stretch,
            FrameworkElementPropertyFlags.Layout);

        /// <summary>
        /// Header is registered with the Layout flag, and each change goes through
        /// HeaderPropertyChangedCallback to SetHeader.
        /// </summary>
        public static readonly UIElementProperty HeaderProperty = UIElementProperty.Register<HeaderedContentControl, object>(
            nameof(Header),
            new FrameworkElementPropertySettings<HeaderedContentControl, object>(FrameworkElementPropertyFlags.Layout) {
                ChangedCallback = HeaderPropertyChangedCallback,
            });

        public object Header {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public HorizontalAlignment HorizontalHeaderAlignment {
            get { return (HorizontalAlignment)GetValue(HorizontalHeaderAlignmentProperty); }
            set { SetValue(HorizontalHeaderAlignmentProperty, value); }
        }

        public VerticalAlignment VerticalHeaderAlignment {
            get { return (VerticalAlignment)GetValue(VerticalHeaderAlignmentProperty); }
            set { SetValue(VerticalHeaderAlignmentProperty, value); }
        }

        /// <summary>
        /// A plain .NET event, unlike ContentChanged, which is a UIElementEvent registered with
        /// AddHandler.
        /// </summary>
        public event EventHandler HeaderChanged;

        protected virtual void OnHeaderChanged(EventArgs e)
        {
            HeaderChanged?.Invoke(this, e);
        }

        /// <summary>
        /// The old and new values are not used. Any change just raises HeaderChanged with empty
        /// arguments.
        /// </summary>
        private void SetHeader(object oldValue, object newValue)
        {
            OnHeaderChanged(EventArgs.Empty);
        }

        private static void HeaderPropertyChangedCallback(HeaderedContentControl headeredContentControl, object oldValue, object newValue)
        {
            headeredContentControl.SetHeader(oldValue, newValue);
        }
    }
}
