using System;
using System.Linq;
using Zenrovik.UModeler.UI.Data;
using Zenrovik.UModeler.UI.Input;
using UnityEngine;

namespace Zenrovik.UModeler.UI.Controls
{
    /// <summary>
    /// Represents a pop-up menu that enables a user to select from a list of commands.
    /// </summary>
    public class ContextMenu : ItemsControl
    {
        /// <summary>
        /// Identifies the IsOpen dependency property.
        /// </summary>
        /// <value>
        ///  The identifier for the IsOpen dependency property.
        /// </value>
        public static readonly UIElementProperty IsOpenProperty;

        /// <summary>
        /// Identifies the Target dependency property.
        /// </summary>
        /// <value>
        /// The identifier for the Target dependency property.
        /// </value>
        public static readonly UIElementProperty TargetProperty;

        /// <summary>
        /// Identifies the HorizontalOffset dependency property.
        /// </summary>
        /// <value>
        /// The identifier for the HorizontalOffset dependency property.
        /// </value>
        public static readonly UIElementProperty HorizontalOffsetProperty;

        /// <summary>
        /// Identifies the VerticalOffset dependency property.
        /// </summary>
        /// <value>
        /// The identifier for the VerticalOffset dependency property.
        /// </value>
        public static readonly UIElementProperty VerticalOffsetProperty;

        /// <summary>
        /// Identifies the TargetAnchor dependency property.
        /// </summary>
        /// <value>
        /// The identifier for the TargetAnchor dependency property.
        /// </value>
        public static readonly UIElementProperty TargetAnchorProperty;

        /// <summary>
        /// Identifies the Anchor dependency property.
        /// </summary>
        /// <value>
        /// The identifier for the Anchor dependency property.
        /// </value>
        public static readonly UIElementProperty AnchorProperty;

        /// <summary>
        /// Identifies the Opened routed event.
        /// </summary>
        /// <value>
        /// The identifier for the Opened routed event.
        /// </value>
        public static readonly UIElementEvent OpenedEvent;

        /// <summary>
        /// Identifies the Closed routed event.
        /// </summary>
        /// <value>
        /// The identifier for the Closed routed event.
        /// </value>
        public static readonly UIElementEvent ClosedEvent;

        /// <summary>
        /// Initializes static members of the <see cref="ContextMenu"/> class.
        /// </summary>
        static ContextMenu()
        {
            ContextMenu.IsOpenProperty = UIElementProperty.Register<ContextMenu, bool>(nameof(IsOpen), IsOpenPropertyChangedCallback);
            ContextMenu.TargetProperty = UIElementProperty.Register<ContextMenu, FrameworkElement>(nameof(Target));
            ContextMenu.HorizontalOffsetProperty = UIElementProperty.Register<ContextMenu, float>(nameof(HorizontalOffset));
            ContextMenu.VerticalOffsetProperty = UIElementProperty.Register<ContextMenu, float>(nameof(VerticalOffset));
            ContextMenu.TargetAnchorProperty = UIElementProperty.Register<ContextMenu, Anchor>(nameof(TargetAnchor), Anchor.LeftBottom);
            ContextMenu.AnchorProperty = UIElementProperty.Register<ContextMenu, object>(nameof(Anchor), Anchor.LeftTop);
            ContextMenu.OpenedEvent = UIElementEvent.Register(typeof(ContextMenu), nameof(Opened));
            ContextMenu.ClosedEvent = UIElementEvent.Register(typeof(ContextMenu), nameof(Closed));

            FrameworkElement.IsFocusableProperty.AddOverride(typeof(ContextMenu), new UIElementPropertySettings { DefaultValue = true });
        }

        /// <summary>
        /// Gets or sets a value that indicates whether the menu is open.
        /// </summary>
        /// <value>
        /// true if the menu is open; otherwise, false.
        /// </value>
        public bool IsOpen
        {
            get
            {
                return (bool)GetValue(IsOpenProperty);
            }

            set
            {
                SetValue(IsOpenProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value that indicates whether the specified element is the target of the ContextMenu.
        /// </summary>
        public FrameworkElement Target
        {
            get
            {
                return (FrameworkElement)GetValue(TargetProperty);
            }

            set
            {
                SetValue(TargetProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the horizontal distance between the location defined by Anchor and the origin of the ContextMenu
        /// when it opens
        /// </summary>
        public float HorizontalOffset
        {
            get
            {
                return (float)this.GetValue(HorizontalOffsetProperty);
            }

            set
            {
                this.SetValue(HorizontalOffsetProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the vertical distance between the location defined by Anchor and the origin of the ContextMenu
        /// when it opens
        /// </summary>
        public float VerticalOffset
        {
            get
            {
                return (float)this.GetValue(VerticalOffsetProperty);
            }

            set
            {
                this.SetValue(VerticalOffsetProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the location on Target element of the ContextMenu
        /// </summary>
        public Anchor TargetAnchor
        {
            get
            {
                return (Anchor)this.GetValue(TargetAnchorProperty);
            }

            set
            {
                this.SetValue(TargetAnchorProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the which corner of the ContextMenu is aligned to the target point when it opens
        /// </summary>
        public Anchor Anchor
        {
            get
            {
                return (Anchor)this.GetValue(AnchorProperty);
            }

            set
            {
                this.SetValue(AnchorProperty, value);
            }
        }

        /// <summary>
        /// Occurs after the ContextMenu opens
        /// </summary>
        public event UIElementEventHandler Opened
        {
            add
            {
                this.AddHandler(ContextMenu.OpenedEvent, value);
            }

            remove
            {
                this.RemoveHandler(ContextMenu.OpenedEvent, value);
            }
        }

        /// <summary>
        /// Occurs when ContextMenu closes
        /// </summary>
        public event UIElementEventHandler Closed
        {
            add
            {
                this.AddHandler(ContextMenu.ClosedEvent, value);
            }

            remove
            {
                this.RemoveHandler(ContextMenu.ClosedEvent, value);
            }
        }

        internal Application Application { get; set; }

        /// <summary>
        /// Called when the <see cref="IsOpen"/> property value changes from false to true.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected virtual void OnOpened(UIElementEventArgs e)
        {
            this.InvokeEvent(ContextMenu.OpenedEvent, e);
        }

        /// <summary>
        /// Called when the <see cref="IsOpen"/> property value changes from true to false.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected virtual void OnClosed(UIElementEventArgs e)
        {
            this.InvokeEvent(ContextMenu.ClosedEvent, e);
        }

        /// <summary>
        /// Creates the UIElement for the container that is used to display the item.
        /// </summary>
        /// <param name="item">The item to be contained.</param>
        /// <returns>
        /// A <see cref="FrameworkElement"/> that is used to display the item.
        /// </returns>
        protected override FrameworkElement OnCreateContainer(object item)
        {
            if (item == null)
            {
                return new Separator();
            }

            var menuItem = new MenuItem();
            menuItem[MenuItem.ActionParameterProperty] = new Data.Binding(nameof(DataContext)) { Source = this };
            return menuItem;
        }

        /// <summary>
        /// Called when a container is initializing.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="item">The item.</param>
        protected override void OnInitializeContainer(FrameworkElement container, object item)
        {
            base.OnInitializeContainer(container, item);

            if (container is MenuItem menuItem)
            {
                menuItem.Click += this.MenuItem_Click;
            }
        }

        /// <summary>
        /// Called when a container is released.
        /// </summary>
        protected override void OnReleaseContainer(FrameworkElement container, object item)
        {
            if (container is Button button)
            {
                button.Click -= this.MenuItem_Click;
            }

            base.OnReleaseContainer(container, item);
        }

        protected override Size OnMeasure(Size availableSize)
        {
            var desiredSize = base.OnMeasure(availableSize);

            desiredSize.Width = Math.Max(desiredSize.Width, 200f);

            return desiredSize;
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (e.KeyCode == KeyCode.Escape && e.Modifier == EventModifiers.None)
            {
                if (this.IsOpen)
                {
                    this.IsOpen = false;
                }
            }
        }

        private void MenuItem_Click(object sender, EventArgs e)
        {
            if (sender is MenuItem)
            {
                this.IsOpen = false;
            }
        }

        private static void IsOpenPropertyChangedCallback(ContextMenu contextMenu, bool oldValue, bool newValue)
        {
            if (newValue)
            {
                Application application = contextMenu.Application ?? Application.Current;
                application.ShowContextMenuInternal(contextMenu);
                contextMenu.Application = application;

                contextMenu.OnOpened(UIElementEventArgs.Empty);
            }
            else
            {
                contextMenu.Application = null;
                contextMenu.OnClosed(UIElementEventArgs.Empty);
            }
        }
    }
}
