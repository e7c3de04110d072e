using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Zenrovik.UModeler.UI.Controls.Extensions;
using Zenrovik.UModeler.UI.Data;
using Zenrovik.UModeler.UI.Views;

namespace Zenrovik.UModeler.UI.Controls
{
	/// <summary>
	/// Represents an abstract class as a base class that defines an area including child elements.
	/// </summary>
	[ViewBaseScope("Items")]
	public abstract class Panel : FrameworkElement
	{
		/// <summary>
		/// Identifies the <see cref="Background"/> UI element property.
		/// </summary>
		public static readonly UIElementProperty BackgroundProperty;

		/// <summary>
		/// Identifies the <see cref="GetZIndex"/> extended UI element property.
		/// </summary>
		public static readonly UIElementProperty ZIndexProperty;

		private static readonly UIElementPropertyKey IsFirstPropertyKey;
		/// <summary>
		/// Identifies the <see cref="GetIsFirst"/> extended UI element property.
		/// </summary>
		public static readonly UIElementProperty IsFirstProperty;

		private static readonly UIElementPropertyKey IsLastPropertyKey;
		/// <summary>
		/// Identifies the <see cref="GetIsLast"/> extended UI element property.
		/// </summary>
		public static readonly UIElementProperty IsLastProperty;

		static Panel()
		{
			BackgroundProperty = UIElementProperty.Register<Panel, Brush>(
				nameof(Background),
				FrameworkElementPropertyFlags.Render);

			ZIndexProperty = UIElementProperty.RegisterAttached<Panel, int, FrameworkElement>(
				"GetZIndex",
				new FrameworkElementPropertySettings<FrameworkElement, int>(FrameworkElementPropertyFlags.Layout)
				{
					ChangedCallback = ZIndexPropertyChangedCallback,
				});

			IsFirstPropertyKey = UIElementProperty.RegisterAttachedReadOnly<Panel, bool, FrameworkElement>("GetIsFirst");
			IsFirstProperty = IsFirstPropertyKey.Property;

			IsLastPropertyKey = UIElementProperty.RegisterAttachedReadOnly<Panel, bool, FrameworkElement>("GetIsLast");
			IsLastProperty = IsLastPropertyKey.Property;

			IsHitTestVisibleProperty.AddOverride(typeof(Panel),
				new UIElementPropertySettings
				{
					ValueCallback = IsHitTestVisiblePropertyValueCallback,
				});
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Panel"/> class.
		/// </summary>
		protected Panel()
		{
			Items = new FrameworkElementCollection();
		}

		/// <summary>
		/// Gets the z-index of the specified element.
		/// </summary>
		/// <param name="frameworkElement">The element from which to read the z-index.</param>
		/// <returns>The z-index of the specified element.</returns>
		public static int GetZIndex(FrameworkElement frameworkElement)
		{
			if (frameworkElement == null)
			{
				throw new ArgumentNullException(nameof(frameworkElement));
			}
			return (int)frameworkElement.GetValue(ZIndexProperty);
		}

		/// <summary>
		/// Sets the z-index of the specified element.
		/// </summary>
		/// <param name="frameworkElement">The element to which to write the z-index.</param>
		/// <param name="value">The z-index.</param>
		public static void SetZIndex(FrameworkElement frameworkElement, int value)
		{
			if (frameworkElement == null)
			{
				throw new ArgumentNullException(nameof(frameworkElement));
			}
			frameworkElement.SetValue(ZIndexProperty, value);
		}

		/// <summary>
		/// Gets a value that indicates whether the child element is the first.
		/// </summary>
		/// <param name="frameworkElement">The element from which to get the value.</param>
		public static bool GetIsFirst(FrameworkElement frameworkElement)
		{
			if (frameworkElement == null)
			{
				throw new ArgumentNullException(nameof(frameworkElement));
			}
			return (bool)frameworkElement.GetValue(IsFirstProperty);
		}

		/// <summary>
		/// Gets a value that indicates whether the child element is the Last.
		/// </summary>
		/// <param name="frameworkElement">The element from which to get the value.</param>
		public static bool GetIsLast(FrameworkElement frameworkElement)
		{
			if (frameworkElement == null)
			{
				throw new ArgumentNullException(nameof(frameworkElement));
			}
			return (bool)frameworkElement.GetValue(IsLastProperty);
		}

		/// <summary>
		/// Gets or sets the <see cref="Brush"/> object that is used to render the child elements.
		/// </summary>
		public Brush Background
		{
			get { return (Brush)GetValue(BackgroundProperty); }
			set { SetValue(BackgroundProperty, value); }
		}

		/// <summary>
		/// Gets a collection of child elements.
		/// </summary>
		public FrameworkElementCollection Items
		{
			get { return itemList; }
			internal set
			{
				if (itemList is INotifyCollectionChanged oldValue)
				{
					oldValue.CollectionChanged -= ItemList_CollectionChanged;
				}
				if (itemList != null)
				{
					foreach (var frameworkElement in itemList)
					{
						frameworkElement.PropertyChanged -= Item_PropertyChanged;
						frameworkElement.VisualParent = null;
					}
				}
				itemList = value;
				if (itemList != null)
				{
					foreach (var frameworkElement in itemList)
					{
						frameworkElement.VisualParent = this;
						frameworkElement.PropertyChanged += Item_PropertyChanged;
					}
				}
				if (itemList is INotifyCollectionChanged newValue)
				{
					newValue.CollectionChanged += ItemList_CollectionChanged;
				}
				ResetLayoutItems();
				ResetRenderItems();
				RenderContext?.UpdateLayout(this);
			}
		}

		/// <summary>
		/// Gets an array of measurable child elements.
		/// </summary>
		public FrameworkElement[] LayoutItems
		{
			get
			{
				if (layoutItems == null)
				{
					var result = CreateLayoutItems(itemList);
					var visibleList = itemList.Where(item => item.IsVisible);
					var first = visibleList.FirstOrDefault();
					var last = visibleList.LastOrDefault();
					foreach (var item in itemList)
					{
						if (item == first)
						{
							item.SetValue(IsFirstPropertyKey, true);
						}
						else
						{
							item.ResetValue(IsFirstPropertyKey);
						}
						if (item == last)
						{
							item.SetValue(IsLastPropertyKey, true);
						}
						else
						{
							item.ResetValue(IsLastPropertyKey);
						}
					}
					layoutItems = result;
				}
				return layoutItems;
			}
		}

		/// <summary>
		/// Gets an array of sorted and visible child elements.
		/// </summary>
		public FrameworkElement[] RenderItems
		{
			get
			{
				if (renderItems == null)
				{
					renderItems = CreateRenderItems(itemList);
				}
				return renderItems;
			}
		}

		/// <summary>
		/// Draws elements.
		/// </summary>
		/// <param name="drawingContext">The context that is used to draw the element.</param>
		/// <param name="rect">The area occupied by element.</param>
		protected override void OnRender(DrawingContext drawingContext, Rect rect)
		{
			base.OnRender(drawingContext, rect);
			if (isDirty)
			{
				ResetLayoutItems();
				ResetRenderItems();
				isDirty = false;
			}
		}

		/// <summary>
		/// Invoked when the <see cref="LayoutItems"/> cache is reset.
		/// </summary>
		protected virtual void OnLayoutItemsChanged()
		{
		}

		/// <summary>
		/// Invoked when the <see cref="RenderItems"/> cache is reset.
		/// </summary>
		protected virtual void OnRenderItemsChanged()
		{
		}

		/// <summary>
		/// Invoked when the <see cref="Items"/> is changed.
		/// </summary>
		/// <param name="e">Provides data for the <see cref="NotifyCollectionChangedEventArgs"/> event.</param>
		protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e)
		{
		}

		/// <summary>
		/// Compares the z-index between two elements.
		/// </summary>
		/// <param name="x">The first element to compare.</param>
		/// <param name="y">The second element to compare.</param>
		protected override int OnVisualChildCompare(FrameworkElement x, FrameworkElement y)
		{
			var xz = GetZIndex(x);
			var yz = GetZIndex(y);
			return xz.CompareTo(yz);
		}

		private static object IsHitTestVisiblePropertyValueCallback(UIElement element, object baseValue)
		{
			if (element is Panel panel && panel.ReadValue(IsHitTestVisibleProperty) is DBNull)
			{
				return panel.Background != null;
			}
			return baseValue;
		}

		private class RenderScope : IDisposable
		{
			private readonly Panel panel;

			public RenderScope(Panel panel)
			{
				this.panel = panel;
				this.panel.isRendering = true;
			}

			public void Dispose()
			{
				panel.isRendering = false;
			}
		}

		private static FrameworkElement[] CreateLayoutItems(IEnumerable<FrameworkElement> items)
		{
			return items
				.Where(item => item.CanMeasure())
				.ToArray();
		}

		private static FrameworkElement[] CreateRenderItems(IEnumerable<FrameworkElement> items)
		{
			return items
				.Where(item => item.IsVisible)
				.OrderBy(item => GetZIndex(item))
				.ToArray();
		}

		private void Item_PropertyChanged(object sender, UIElementPropertyChangedEventArgs e)
		{
			if (e.Property == IsVisibleProperty)
			{
				if (sender is FrameworkElement uiElement &&
					uiElement.InvisibleType == InvisibleType.Collapsed)
				{
					ResetLayoutItems();
				}
				ResetRenderItems();
			}
			else if (e.Property == InvisibleTypeProperty)
			{
				if (sender is FrameworkElement uiElement &&
					uiElement.IsVisible == false)
				{
					ResetLayoutItems();
				}
			}
		}

		private void ItemList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (isRendering)
			{
				isDirty = true;
			}
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					foreach (var item in e.NewItems.OfType<FrameworkElement>())
					{
						item.VisualParent = this;
						item.PropertyChanged += Item_PropertyChanged;
					}
					break;
				case NotifyCollectionChangedAction.Remove:
					foreach (var item in e.OldItems.OfType<FrameworkElement>())
					{
						item.PropertyChanged -= Item_PropertyChanged;
						item.VisualParent = null;
					}
					break;
				case NotifyCollectionChangedAction.Replace:
					foreach (var item in e.OldItems.OfType<FrameworkElement>())
					{
						item.PropertyChanged -= Item_PropertyChanged;
						item.VisualParent = null;
					}
					foreach (var item in e.NewItems.OfType<FrameworkElement>())
					{
						item.VisualParent = this;
						item.PropertyChanged += Item_PropertyChanged;
					}
					break;
				case NotifyCollectionChangedAction.Reset:
					foreach (var item in VisualChilds.ToArray())
					{
						item.PropertyChanged -= Item_PropertyChanged;
						item.VisualParent = null;
					}
					break;
			}
			if (isRendering == false)
			{
				ResetLayoutItems();
				ResetRenderItems();
			}
			RenderContext?.UpdateLayout(this);
			OnItemsChanged(e);
		}

		private static void ZIndexPropertyChangedCallback(FrameworkElement frameworkElement, int oldValue, int newValue)
		{
			if (frameworkElement.VisualParent is Panel panel)
			{
				panel.RefreshZIndex(frameworkElement);
				panel.renderItems = null;
			}
		}

		private void RefreshZIndex(FrameworkElement frameworkElement)
		{
			VisualChilds.Move(frameworkElement);
		}

		private void ResetLayoutItems()
		{
			if (layoutItems != null)
			{
				OnLayoutItemsChanged();
				layoutItems = null;
			}
		}

		private void ResetRenderItems()
		{
			if (renderItems != null)
			{
				OnRenderItemsChanged();
				renderItems = null;
			}
		}

		private FrameworkElementCollection itemList;
		private FrameworkElement[] layoutItems;
		private FrameworkElement[] renderItems;
		private bool isRendering;
		private bool isDirty;
	}
}
