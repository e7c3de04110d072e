/*
 * A headered content control that can be collapsed and expanded. When its content template is
 * applied, it looks up the part named Template_Button and subscribes to its Click; when the
 * template is released, it unsubscribes. A click toggles IsExpanded only while IsExpandable is
 * true. The property's changed callback raises Expanded or Collapsed, so setting IsExpanded from
 * code raises the same events as a click.
 */
using System;

namespace Zenrovik.UModeler.UI.Controls
{
    [TemplateItem("Template_Button", typeof(Button))]
    public class GroupBox : HeaderedContentControl
    {
        public const string Template_Button = "Template_Button";

        /// <summary>
        /// Defaults to true, so a group box starts expanded.
        /// </summary>
        public static readonly UIElementProperty IsExpandedProperty = UIElementProperty.Register<GroupBox, bool>("IsExpanded", new FrameworkElementPropertySettings<GroupBox, bool>(FrameworkElementPropertyFlags.Layout)
        {
            ChangedCallback = new UIElementPropertyChangedCallback<GroupBox, bool>(IsExpandedPropertyChangedCallback),
            DefaultValue = true
        });
        public static readonly UIElementProperty IsExpandableProperty = UIElementProperty.Register<GroupBox, bool>("IsExpandable", true);
        
        public static readonly UIElementEvent ExpandedEvent = UIElementEvent.Register(typeof(GroupBox), "Expanded");
        public static readonly UIElementEvent CollapsedEvent = UIElementEvent.Register(typeof(GroupBox), "Collapsed");

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        public bool IsExpandable
        {
            get { return (bool)GetValue(IsExpandableProperty); }
            set { SetValue(IsExpandableProperty, value); }
        }

        private Button button;

        public event UIElementEventHandler Expanded
        {
            add { AddHandler(ExpandedEvent, value); }
            remove { RemoveHandler(ExpandedEvent, value); }
        }

        public event UIElementEventHandler Collapsed
        {
            add { AddHandler(CollapsedEvent, value); }
            remove { RemoveHandler(CollapsedEvent, value); }
        }

        protected virtual void OnExpanded(UIElementEventArgs e)
        {
            InvokeEvent(ExpandedEvent, e);
        }

        protected virtual void OnCollapsed(UIElementEventArgs e)
        {
            InvokeEvent(CollapsedEvent, e);
        }

        protected override void OnInitializeContentTemplate()
        {
            base.OnInitializeContentTemplate();

            // Find returns null when no template is set or no part has that name; the pattern also
            // fails if the part is not a Button. In those cases clicks have no handler.
            if(ContentTemplate?.Find(this, Template_Button) is Button button)
            {
                this.button = button;
                this.button.Click += Button_Click;
            }
        }

        protected override void OnReleaseContentTemplate()
        {
            base.OnReleaseContentTemplate();

            // Unhook before dropping the reference, so a released template's button can no longer
            // toggle this control.
            if(this.button != null)
            {
                this.button.Click -= Button_Click;
                this.button = null;
            }
        }

        private static void IsExpandedPropertyChangedCallback(GroupBox groupBox, bool oldValue, bool newValue)
        {
            // Example: a change from true to false calls OnCollapsed, and a change from false to
            // true calls OnExpanded.
            if(newValue)
            {
                groupBox.OnExpanded(UIElementEventArgs.Empty);
            }
            else
            {
                groupBox.OnCollapsed(UIElementEventArgs.Empty);
            }
        }

        private void Button_Click(object sender, EventArgs e)
        {
            // IsExpandable gates only the button; code can still set IsExpanded directly.
            if (this.IsExpandable)
            {
                // Toggles the current value; for example, true becomes false, and the changed
                // callback then raises Collapsed.
                SetFinalValue(IsExpandedProperty, !IsExpanded);
            }
        }
    }
}
