using Zenrovik.UModeler.UI.Data;
using Zenrovik.UModeler.UI.Input;
using UnityEngine;

namespace Zenrovik.UModeler.UI.Controls
{
	/// <summary>
	/// Represents a <see cref="ListBoxItem">item container</see> in a <see cref="ListBox"/> control.
	/// </summary>
	[TemplateItem(Template_ScrollViewer, typeof(ScrollViewer))]
	public class ListBox : Selector
	{
		/// <summary>
		/// Gets the name of the element indicating that the <see cref="ScrollViewer"/> is included in the <see cref="ControlTemplate"/>.
		/// </summary>
		public const string Template_ScrollViewer = nameof(Template_ScrollViewer);

		private ScrollViewer scrollViewer;

		static ListBox()
		{
			IsFocusableProperty.AddOverride(typeof(ListBox),
				new UIElementPropertySettings
				{
					DefaultValue = true,
				});
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ListBox"/> class.
		/// </summary>
		public ListBox()
		{
			InputActions.Add(new KeyDownAction
			{
				HandleCondition = false,
				KeyCode = KeyCode.UpArrow,
				Modifier = EventModifiers.Alt,
				Action = new RelayAction(() => SelectPrev(), () => CanSelectPrev),
			});
			InputActions.Add(new KeyDownAction
			{
				HandleCondition = false,
				KeyCode = KeyCode.DownArrow,
				Modifier = EventModifiers.Alt,
				Action = new RelayAction(() => SelectNext(), () => CanSelectNext),
			});
			InputActions.Add(new KeyDownAction
			{
				KeyCode = KeyCode.UpArrow,
				Modifier = EventModifiers.Alt,
				Action = new RelayAction(AfterSelectPrev_Invoke),
				HandleCondition = true,
			});
			InputActions.Add(new KeyDownAction
			{
				KeyCode = KeyCode.DownArrow,
				Modifier = EventModifiers.Alt,
				Action = new RelayAction(AfterSelectNext_Invoke),
				HandleCondition = true,
			});
		}

		/// <summary>
		/// Scrolls <see cref="VisualElement">the element</see> that has the specified item using the <see cref="ScrollViewer"/> in a content view.
		/// </summary>
		/// <param name="item">The item to be moved to a visible position.</param>
		/// <returns><c>true</c> if scrolls successfully; otherwise, <c>false</c>.</returns>
		public bool ScrollIntoView(object item)
		{
			if (scrollViewer != null && IsLoaded)
			{
				if (GetContainerByItem(item) is SelectorItem selectorItem)
				{
					var itemRect = RenderContext.GetActualRect(selectorItem);
					var viewportRect = RenderContext.GetActualRect(scrollViewer);
					var contentRect = RenderContext.GetActualRect(ItemsPanel);
					var top = itemRect.Top - contentRect.Top;

					if (!viewportRect.Contains(itemRect))
					{
						if (top < scrollViewer.VerticalPosition)
						{
							scrollViewer.VerticalPosition = top;
						}
						else
						{
							scrollViewer.VerticalPosition = top - scrollViewer.ViewportHeight + itemRect.Height;
						}
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Invoked when the <see cref="Selector.ItemsTemplate"/> needs to be retrieved.
		/// </summary>
		protected override void OnInitializeItemsTemplate()
		{
			base.OnInitializeItemsTemplate();
			scrollViewer = ItemsTemplate?.Find(this, Template_ScrollViewer) as ScrollViewer;
		}

		/// <summary>
		/// Invoked before the <see cref="Selector.ItemsTemplate"/> is released.
		/// </summary>
		protected override void OnReleaseItemsTemplate()
		{
			scrollViewer = null;
			base.OnReleaseItemsTemplate();
		}

		/// <summary>
		/// Creates <see cref="FrameworkElement">the container element</see> that is used to display the specific item.
		/// </summary>
		/// <param name="item">The item to display.</param>
		/// <returns><see cref="FrameworkElement">The container element</see> that is used to display the specific item.</returns>
		protected override FrameworkElement OnCreateContainer(object item)
		{
			return ContainerTemplate?.CreateContainer(this, item) ?? new ListBoxItem();
		}

		private void AfterSelectNext_Invoke(object obj)
		{
			ScrollIntoView(SelectedItem);
		}

		private void AfterSelectPrev_Invoke(object obj)
		{
			ScrollIntoView(SelectedItem);
		}
	}
}
