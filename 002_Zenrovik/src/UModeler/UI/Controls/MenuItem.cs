/*
 * A clickable menu entry with a header, an image, an action and an action parameter, raising Click
 * when the left button is pressed and released over it. Its IsEnabled value is derived. Under a
 * disabled visual parent it is false. Otherwise, when an action is set, it is the action's last
 * CanInvoke result, and with no action it is the base value. That cached result is refreshed when
 * the action, its parameter, or the action's CanInvokeChanged event changes, and each refresh
 * re-evaluates IsEnabled. A click runs the action if it can run, then raises Click.
 */
namespace Zenrovik.UModeler.UI.Controls
{
    using Zenrovik.UModeler.UI.Data;
    using Zenrovik.UModeler.UI.Input;
    using Zenrovik.UModeler.UI.Controls.Extensions;

    public class MenuItem : ContentControl
    {
        public static readonly UIElementProperty ActionProperty = UIElementProperty.Register<MenuItem, IAction>(nameof(Action), ActionPropertyChangedCallback);

        public static readonly UIElementProperty ActionParameterProperty = UIElementProperty.Register<MenuItem, object>(nameof(ActionParameter), ActionParameterPropertyChangedCallback);

        public static readonly UIElementProperty HorizontalHeaderAlignmentProperty = UIElementProperty.Register<MenuItem, HorizontalAlignment>(nameof(HorizontalHeaderAlignment), new UIElementPropertySettings<MenuItem, HorizontalAlignment>
        {
            DefaultValue = HorizontalAlignment.Left,
        });

        public static readonly UIElementProperty VerticalHeaderAlignmentProperty = UIElementProperty.Register<MenuItem, VerticalAlignment>(nameof(VerticalHeaderAlignment), new UIElementPropertySettings<MenuItem, VerticalAlignment>
        {
            DefaultValue = VerticalAlignment.Stretch,
        });

        public static readonly UIElementProperty HeaderProperty = UIElementProperty.Register<MenuItem, object>(nameof(Header));

        public static readonly UIElementProperty ImageProperty = UIElementProperty.Register<MenuItem, object>(nameof(Image));

        public static readonly UIElementEvent ClickEvent = UIElementEvent.Register(typeof(MenuItem), nameof(Click));

        /// <summary>
        /// The last CanInvoke result for the current action and parameter, read by
        /// IsEnabledPropertyValueCallback; it is true when no action is set.
        /// </summary>
        private bool canInvoke;

        static MenuItem()
        {
            // The override gives MenuItem a default of true and routes every IsEnabled read
            // through the value callback below.
            FrameworkElement.IsEnabledProperty.AddOverride(typeof(MenuItem), new FrameworkElementPropertySettings<MenuItem, bool>
            {
                DefaultValue = true,
                ValueCallback = IsEnabledPropertyValueCallback,
            });
        }

        public MenuItem()
        {
            this.canInvoke = this.IsEnabled;
        }

        public string ActionBinding
        {
            get
            {
                // Reads the stored value without resolving it. An ActionBinding gives its method
                // path; anything else, including a plain IAction, gives an empty string.
                if (this.GetCoreValue(ActionProperty) is ActionBinding value)
                {
                    return value.MethodPath;
                }
                return string.Empty;
            }
            set
            {
                // Stores an ActionBinding as the property's value through the indexer, instead of
                // setting an IAction.
                this[ActionProperty] = new ActionBinding(value);
            }
        }

        public IAction Action
        {
            get { return (IAction)this.GetValue(ActionProperty); }
            set { this.SetValue(ActionProperty, value); }
        }

        public object ActionParameter
        {
            get { return this.GetValue(ActionParameterProperty); }
            set { this.SetValue(ActionParameterProperty, value); }
        }

        public object Header
        {
            get { return this.GetValue(HeaderProperty); }
            set { this.SetValue(HeaderProperty, value); }
        }

        public object Image
        {
            get { return this.GetValue(ImageProperty); }
            set { this.SetValue(ImageProperty, value); }
        }

        public HorizontalAlignment HorizontalHeaderAlignment
        {
            get { return (HorizontalAlignment)this.GetValue(HorizontalHeaderAlignmentProperty); }
            set { this.SetValue(HorizontalHeaderAlignmentProperty, value); }
        }

        public VerticalAlignment VerticalHeaderAlignment
        {
            get { return (VerticalAlignment)this.GetValue(VerticalHeaderAlignmentProperty); }
            set { this.SetValue(VerticalHeaderAlignmentProperty, value); }
        }

        public event UIElementEventHandler Click
        {
            add { this.AddHandler(ClickEvent, value); }
            remove { this.RemoveHandler(ClickEvent, value); }
        }

        protected virtual void OnClick(UIElementEventArgs e)
        {
            this.InvokeEvent(ClickEvent, e);
        }

        protected override void OnPreviewMouseDown(MouseEventArgs e)
        {
            base.OnPreviewMouseDown(e);

            // The press is taken only when no earlier handler has handled it and capture is
            // possible; it is then marked handled.
            if (!e.Handled && e.IsPressed(MouseButtons.Left) && this.CanCapture())
            {
                this.CaptureMouse();
                e.Handled = true;
            }
        }

        protected override void OnPreviewMouseUp(MouseEventArgs e)
        {
            base.OnPreviewMouseUp(e);

            if (!e.Handled && e.IsReleased(MouseButtons.Left) && this.IsMouseCaptured)
            {
                // The hit test runs before capture is released, with the release point taken by
                // GetPoint(null).
                Point point = e.GetPoint(null);
                bool result = RenderContext.HitTest(this, point);
                this.ReleaseMouseCapture();

                if (result)
                {
                    this.InvokeClick();
                }
                // The release is marked handled even when the pointer ended outside the item, so
                // leaving the item before release gives no click.
                e.Handled = true;
            }
        }

        protected virtual void InvokeClick()
        {
            IAction action = this.Action;
            object actionParameter = this.ActionParameter;
            UIElementEventArgs e = new UIElementEventArgs();
            // Click is raised even when there is no action or it cannot run; e.Handled tells Click
            // handlers whether the action already ran.
            if (action != null && action.CanInvoke(actionParameter))
            {
                action.Invoke(actionParameter);
                e.Handled = true;
            }

            this.OnClick(e);
        }

        private void Action_CanExecuteChanged(object sender, System.EventArgs e)
        {
            this.UpdateCanExecute();
        }

        private void UpdateCanExecute()
        {
            // With no action, canInvoke becomes true and the value callback falls back to the base
            // value.
            this.canInvoke = this.Action?.CanInvoke(this.ActionParameter) ?? true;
            this.RefreshValue(FrameworkElement.IsEnabledProperty);
        }

        private static bool IsEnabledPropertyValueCallback(MenuItem menuItem, bool baseValue)
        {
            // A disabled visual parent forces false before the action is even considered.
            FrameworkElement owner = menuItem.VisualParent;
            if (owner != null && !owner.IsEnabled)
            {
                return false;
            }

            if (menuItem.Action != null)
            {
                return menuItem.canInvoke;
            }

            return baseValue;
        }

        private static void ActionPropertyChangedCallback(MenuItem menuItem, IAction oldValue, IAction newValue)
        {
            // The old action is unhooked so it no longer refreshes this item, the new one is
            // hooked, and canInvoke is recomputed straight away.
            if (oldValue != null)
            {
                oldValue.CanInvokeChanged -= menuItem.Action_CanExecuteChanged;
            }

            if (newValue != null)
            {
                newValue.CanInvokeChanged += menuItem.Action_CanExecuteChanged;
            }

            menuItem.UpdateCanExecute();
        }

        private static void ActionParameterPropertyChangedCallback(MenuItem menuItem, object oldValue, object newValue)
        {
            menuItem.UpdateCanExecute();
        }
    }
}
