/*
 * A popup element whose opening and closing are driven by IsOpen. Setting it to true hands the
 * popup to an Application (the recorded one, else Application.Current) and records that
 * application. It then raises Opened and focuses DefaultFocus, waiting for that element's Loaded
 * event if it is not loaded yet. Setting it to false releases focus from DefaultFocus if that
 * element holds keyboard focus, then raises Closed and clears the recorded application. The other
 * properties are plain element properties with no behavior in this code.
 */
using Zenrovik.UModeler.UI.Data;
using Zenrovik.UModeler.UI.Controls.Extensions;

namespace Zenrovik.UModeler.UI.Controls
{
    public class Popup : FrameworkElement
    {
        public static readonly UIElementProperty IsOpenProperty;
        public static readonly UIElementProperty TargetProperty;
        public static readonly UIElementProperty HorizontalOffsetProperty;
        public static readonly UIElementProperty VerticalOffsetProperty;
        public static readonly UIElementProperty TargetAnchorProperty;
        public static readonly UIElementProperty AnchorProperty;
        public static readonly UIElementProperty ContentProperty;
        public static readonly UIElementProperty DefaultFocusProperty;

        public static readonly UIElementProperty StaysOpenProperty;

        public static readonly UIElementProperty TitleProperty;
        public static readonly UIElementProperty ResizeModeProperty;
        public static readonly UIElementProperty SizeToContentProperty;


        public static readonly UIElementEvent OpenedEvent;
        public static readonly UIElementEvent ClosedEvent;

        /// <summary>
        /// All properties and events are registered once, in the static constructor, before any
        /// Popup instance uses them.
        /// </summary>
        static Popup()
        {
            Popup.IsOpenProperty = UIElementProperty.Register<Popup, bool>("IsOpen", new UIElementPropertyChangedCallback<Popup, bool>(Popup.IsOpenPropertyChangedCallback));
            Popup.TargetProperty = UIElementProperty.Register<Popup, FrameworkElement>("Target");
            Popup.HorizontalOffsetProperty = UIElementProperty.Register<Popup, float>("HorizontalOffset");
            Popup.VerticalOffsetProperty = UIElementProperty.Register<Popup, float>("VerticalOffset");
            // Target anchor defaults to LeftBottom and the popup's own anchor to LeftTop.
            Popup.TargetAnchorProperty = UIElementProperty.Register<Popup, Anchor>("TargetAnchor", Anchor.LeftBottom);
            Popup.AnchorProperty = UIElementProperty.Register<Popup, object>("Anchor", Anchor.LeftTop);
            Popup.ContentProperty = UIElementProperty.Register<Popup, FrameworkElement>("Content", FrameworkElementPropertyFlags.Layout);
            Popup.DefaultFocusProperty = UIElementProperty.Register<Popup, FrameworkElement>("DefaultFocus");
            Popup.StaysOpenProperty = UIElementProperty.Register<Popup, bool>("StaysOpen");
            Popup.TitleProperty = UIElementProperty.RegisterString<Popup>("Title");
            Popup.ResizeModeProperty = UIElementProperty.Register<Popup, ResizeMode>("ResizeMode");
            Popup.SizeToContentProperty = UIElementProperty.Register<Popup, SizeToContent>("SizeToContent");
            Popup.OpenedEvent = UIElementEvent.Register(typeof(Popup), "Opened");
            Popup.ClosedEvent = UIElementEvent.Register(typeof(Popup), "Closed");
            // Popups become focusable by default, overriding the inherited IsFocusable default for
            // this type only.
            Popup.IsFocusableProperty.AddOverride(typeof(Popup), new UIElementPropertySettings
            {
                DefaultValue = true
            });

        }


        /// <summary>
        /// Holds the application the popup was shown in, from opening until closing, and is null
        /// otherwise.
        /// </summary>
        private Application application;


        public bool IsOpen
        {
            get { return (bool)this.GetValue(Popup.IsOpenProperty); }
            set { this.SetValue(Popup.IsOpenProperty, value); }
        }

        public FrameworkElement Target
        {
            get { return (FrameworkElement)this.GetValue(Popup.TargetProperty); }
            set { this.SetValue(Popup.TargetProperty, value); }
        }

        public float HorizontalOffset
        {
            get { return (float)this.GetValue(Popup.HorizontalOffsetProperty); }
            set { this.SetValue(Popup.HorizontalOffsetProperty, value); }
        }

        public float VerticalOffset
        {
            get { return (float)this.GetValue(Popup.VerticalOffsetProperty); }
            set { this.SetValue(Popup.VerticalOffsetProperty, value); }
        }

        public Anchor TargetAnchor
        {
            get { return (Anchor)this.GetValue(Popup.TargetAnchorProperty); }
            set { this.SetValue(Popup.TargetAnchorProperty, value); }
        }

        public Anchor Anchor
        {
            get { return (Anchor)this.GetValue(Popup.AnchorProperty); }
            set { this.SetValue(Popup.AnchorProperty, value); }
        }

        public FrameworkElement Content
        {
            get { return (FrameworkElement)this.GetValue(Popup.ContentProperty); }
            set { this.SetValue(Popup.ContentProperty, value); }
        }

        public FrameworkElement DefaultFocus
        {
            get { return (FrameworkElement)this.GetValue(Popup.DefaultFocusProperty); }
            set { this.SetValue(Popup.DefaultFocusProperty, value); }
        }

        public bool StaysOpen
        {
            get { return (bool)this.GetValue(Popup.StaysOpenProperty); }
            set { this.SetValue(Popup.StaysOpenProperty, value); }
        }

        public string Title
        {
            get { return (string)this.GetValue(Popup.TitleProperty); }
            set { this.SetValue(Popup.TitleProperty, value); }
        }

        public ResizeMode ResizeMode
        {
            get { return (ResizeMode)this.GetValue(Popup.ResizeModeProperty); }
            set { this.SetValue(Popup.ResizeModeProperty, value); }
        }

        public SizeToContent SizeToContent
        {
            get { return (SizeToContent)this.GetValue(Popup.SizeToContentProperty); }
            set { this.SetValue(Popup.SizeToContentProperty, value); }
        }


        public event UIElementEventHandler Opened
        {
            add { this.AddHandler(Popup.OpenedEvent, value); }
            remove { this.RemoveHandler(Popup.OpenedEvent, value); }
        }

        public event UIElementEventHandler Closed
        {
            add { this.AddHandler(Popup.ClosedEvent, value); }
            remove { this.RemoveHandler(Popup.ClosedEvent, value); }
        }


        protected virtual void OnOpened(UIElementEventArgs e)
        {
            this.InvokeEvent(Popup.OpenedEvent, e);
        }

        protected virtual void OnClosed(UIElementEventArgs e)
        {
            this.InvokeEvent(Popup.ClosedEvent, e);
        }

        private static void IsOpenPropertyChangedCallback(Popup popup, bool oldValue, bool newValue)
        {
            if (newValue)
            {
                // When no application is recorded, Application.Current is used, so it must be
                // non-null at that point for the ShowPopupInternal call.
                Application application = popup.application ?? Application.Current;
                application.ShowPopupInternal(popup);
                // Recorded only after ShowPopupInternal returns, so a failing show leaves the
                // field unchanged.
                popup.application = application;

                // Opened handlers run before DefaultFocus receives focus.
                popup.OnOpened(UIElementEventArgs.Empty);
                popup.DoFocus();
            }
            else
            {
                // Focus is released before Closed handlers run, so they see the default element
                // unfocused.
                popup.DoReleaseFocus();
                popup.OnClosed(UIElementEventArgs.Empty);
                popup.application = null;
            }
        }

        private void DoFocus()
        {
            FrameworkElement defaultFocus = this.DefaultFocus;
            // An element that cannot take focus is skipped without error.
            if ((defaultFocus != null) && defaultFocus.CanFocus())
            {
                if (defaultFocus.IsLoaded)
                {
                    defaultFocus.Focus();
                }
                else
                {
                    // Focus is deferred until the element loads; the handler removes itself after
                    // focusing once.
                    defaultFocus.Loaded += this.DefaultFocus_Loaded;
                }
            }
        }

        private void DoReleaseFocus()
        {
            FrameworkElement defaultFocus = this.DefaultFocus;
            // Only releases focus the default element actually holds; focus sitting elsewhere is
            // left alone.
            if ((defaultFocus != null) && defaultFocus.IsKeyboardFocused)
            {
                defaultFocus.ReleaseFocus();
            }
        }

        private void DefaultFocus_Loaded(object sender, UIElementEventArgs args)
        {
            FrameworkElement frameworkElement = sender as FrameworkElement;
            if (frameworkElement != null)
            {
                // Unsubscribe first so later Loaded events on the same element do not refocus it.
                frameworkElement.Loaded -= this.DefaultFocus_Loaded;
                frameworkElement.Focus();
            }
        }
    }
}
