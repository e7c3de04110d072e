using System;
using System.Collections;
using Zenrovik.UModeler.UI.Controls;
using Zenrovik.UModeler.UI.Input;

namespace Zenrovik.UModeler.UI.Controls
{
	/// <summary>
	/// Represents a selectable item.
	/// </summary>
	public class TreeViewItem : SelectorItem
	{
		/// <summary>
		/// Identifies the <see cref="Action"/> UI element property.
		/// </summary>
		public static readonly UIElementProperty ActionProperty;

		/// <summary>
		/// Identifies the <see cref="ImageSource"/> UI element property.
		/// </summary>
		public static readonly UIElementProperty ImageSourceProperty;

		/// <summary>
		/// Identifies the <see cref="IsExpanded"/> UI element property.
		/// </summary>
		public static readonly UIElementProperty IsExpandedProperty;

		/// <summary>
		/// Identifies the <see cref="Parent"/> UI element property.
		/// </summary>
		public static readonly UIElementProperty ParentProperty;

		/// <summary>
		/// Identifies the <see cref="Childs"/> UI element property.
		/// </summary>
		public static readonly UIElementProperty ChildsProperty;

		/// <summary>
		/// Identifies the <see cref="Indent"/> UI element property.
		/// </summary>
		public static readonly UIElementProperty IndentProperty;

		/// <summary>
		/// Identifies the <see cref="Expanded"/> routed UI element event.
		/// </summary>
		public static readonly UIElementEvent ExpandedEvent;

		/// <summary>
		/// Identifies the <see cref="Collapsed"/> routed UI element event.
		/// </summary>
		public static readonly UIElementEvent CollapsedEvent;
        
		private TreeViewItem parentElement;

		/// <summary>
		/// Initializes static members of the <see cref="TreeViewItem"/> class.
		/// </summary>
		static TreeViewItem()
		{
			ActionProperty = UIElementProperty.Register<TreeViewItem, IAction>(nameof(Action));
			IsExpandedProperty = UIElementProperty.Register<TreeViewItem, bool>(nameof(IsExpanded),
				new FrameworkElementPropertySettings<TreeViewItem, bool>(FrameworkElementPropertyFlags.Layout)
				{
					ChangedCallback = IsExpandedPropertyChangedCallback,
				});

			ImageSourceProperty = UIElementProperty.Register<TreeViewItem, object>(nameof(ImageSource),
				new FrameworkElementPropertySettings<TreeViewItem, object>(FrameworkElementPropertyFlags.Layout));
			ParentProperty = UIElementProperty.Register<TreeViewItem, object>(nameof(Parent));  
			ChildsProperty = UIElementProperty.Register<TreeViewItem, IEnumerable>(nameof(Childs));
			IndentProperty = UIElementProperty.Register<TreeViewItem, int>(nameof(Indent));

			ExpandedEvent = UIElementEvent.Register(typeof(TreeViewItem), nameof(Expanded));
			CollapsedEvent = UIElementEvent.Register(typeof(TreeViewItem), nameof(Collapsed));

			IsContainerProperty.AddOverride(typeof(TreeViewItem),
				new UIElementPropertySettings
				{
					DefaultValue = true,
				});
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TreeViewItem"/> class.
		/// </summary>
		public TreeViewItem()
		{
			InputActions.Add(new MouseDoubleClickAction
			{
				Button = MouseButtons.Left,
				Action = new RelayAction(Action_Invoke, Action_CanInvoke),
			});
		}

		/// <summary>
		/// Gets or sets whether to expand child elements.
		/// </summary>
		public bool IsExpanded
		{
			get { return (bool)GetValue(IsExpandedProperty); }
			set	{ SetValue(IsExpandedProperty, value); }
		}

		/// <summary>
		/// Gets or sets the image source of the item.
		/// </summary>
		public object ImageSource
		{
			get { return GetValue(ImageSourceProperty); }
			set { SetValue(ImageSourceProperty, value); }
		}

		/// <summary>
		/// Gets or sets the parent of the item.
		/// </summary>
		public object Parent
		{
			get { return GetValue(ParentProperty); }
			set { SetValue(ParentProperty, value); }
		}

		/// <summary>
		/// Gets or sets a collection of child items.
		/// </summary>
		public IEnumerable Childs
		{
			get { return (IEnumerable)GetValue(ChildsProperty); }
			set { SetValue(ChildsProperty, value); }
		}

		/// <summary>
		/// Gets or sets the level of level representing the depth of coding structure.
		/// </summary>
		public int Indent
		{
			get { return (int)GetValue(IndentProperty); }
			set { SetValue(IndentProperty, value); }
		}

		/// <summary>
		/// Gets or sets <see cref="Action">the action</see> that invokes when the user double clicks the left button of mouse within the content area of the item.
		/// </summary>
		public IAction Action
		{
			get { return (IAction)GetValue(ActionProperty); }
			set { SetValue(ActionProperty, value); }
		}

		/// <summary>
		/// Occurs when the <see cref="IsExpanded"/> value is <c>true</c>.
		/// </summary>
		public event UIElementEventHandler Expanded
		{
			add { AddHandler(TreeViewItem.ExpandedEvent, value); }
			remove { RemoveHandler(TreeViewItem.ExpandedEvent, value); }
		}

		/// <summary>
		/// Occurs when the <see cref="IsExpanded"/> value is <c>false</c>.
		/// </summary>
		public event UIElementEventHandler Collapsed
		{
			add { AddHandler(TreeViewItem.CollapsedEvent, value); }
			remove { RemoveHandler(TreeViewItem.CollapsedEvent, value); }
		}

		/// <summary>
		/// Raises the <see cref="Expanded"/> routed UI element event.
		/// </summary>
		/// <param name="e">Provides data for the event routed.</param>
		protected virtual void OnExpanded(UIElementEventArgs e)
		{
			InvokeEvent(ExpandedEvent, e);
		}

		/// <summary>
		/// Raises the <see cref="Collapsed"/> routed UI element event.
		/// </summary>
		/// <param name="e">Provides data for the event.</param>
		protected virtual void OnCollapsed(UIElementEventArgs e)
		{
			InvokeEvent(CollapsedEvent, e);
		}

		private static void IsExpandedPropertyChangedCallback(TreeViewItem treeViewItem, bool oldValue, bool newValue)
		{
			if (newValue)
			{
				treeViewItem.OnExpanded(UIElementEventArgs.Empty);
			}
			else
			{
				treeViewItem.OnCollapsed(UIElementEventArgs.Empty);
			}
		}

		private bool Action_CanInvoke(object arg)
		{
			return Action != null;
		}

		private void Action_Invoke(object obj)
		{
			Action.Invoke(DataContext);
		}
	}
}
