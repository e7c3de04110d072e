using System;
using Zenrovik.UModeler.UI.Data;
using Zenrovik.UModeler.UI.Controls;

namespace Zenrovik.UModeler.UI.Controls.Extensions
{
	/// <summary>
	/// Provides extension methods for <see cref="FrameworkElement"/> class.
	/// </summary>
	public static class FrameworkElementExtensions
	{
		/// <summary>
		/// Sets focus to the specified element.
		/// </summary>
		/// <param name="frameworkElement">The element to focus set.</param>
		/// <returns><c>true</c> if the specified element takes the focus; otherwise, <c>false</c>.</returns>
		public static bool TryFocus(this FrameworkElement frameworkElement)
		{
			if (frameworkElement == null)
			{
				throw new ArgumentNullException(nameof(frameworkElement));
			}

			if (frameworkElement.CanFocus())
			{
				frameworkElement.Focus();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Attempts to release the element's focus status.
		/// </summary>
		/// <param name="frameworkElement">The element the focus needs to be released.</param>
		/// <returns><c>true</c> if the focus status of the specified element is released; otherwise, <c>false</c>.</returns>
		public static bool TryReleaseFocus(this FrameworkElement frameworkElement)
		{
			if (frameworkElement == null)
			{
				throw new ArgumentNullException(nameof(frameworkElement));
			}

			if (frameworkElement.IsKeyboardFocused)
			{
				frameworkElement.ReleaseFocus();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Attempts to force capture of the mouse input on the specified element.
		/// </summary>
		/// <param name="frameworkElement">The element that is to be capture the mouse input.</param>
		/// <returns><c>true</c> if the mouse input is captured; otherwise, <c>false</c>.</returns>
		public static bool TryCaptureMouse(this FrameworkElement frameworkElement)
		{
			if (frameworkElement == null)
			{
				throw new ArgumentNullException(nameof(frameworkElement));
			}

			if (frameworkElement.CanCapture())
			{
				frameworkElement.CaptureMouse();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Releases the mouse capture from any element in this user interface (UI) element context.
		/// </summary>
		/// <param name="frameworkElement">The element from which the mouse input is to be released.</param>
		/// <returns><c>true</c> if the mouse input is released; otherwise, <c>false</c>.</returns>
		public static bool TryReleaseMouseCapture(this FrameworkElement frameworkElement)
		{
			if (frameworkElement == null)
			{
				throw new ArgumentNullException(nameof(frameworkElement));
			}

			if (frameworkElement.IsMouseCaptured)
			{
				frameworkElement.ReleaseMouseCapture();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Determines whether the specified element is measurable.
		/// </summary>
		/// <param name="frameworkElement">The element to query.</param>
		/// <returns><c>true</c> if the element is measurable; otherwise, <c>false</c>.</returns>
		public static bool CanMeasure(this FrameworkElement frameworkElement)
		{
			if (frameworkElement == null)
			{
				throw new ArgumentNullException(nameof(frameworkElement));
			}

			return frameworkElement.IsVisible || frameworkElement.InvisibleType == InvisibleType.Hidden;
		}

		/// <summary>
		/// Determines whether this element can receive the focus.
		/// </summary>
		/// <param name="frameworkElement">The element to query.</param>
		/// <returns><c>true</c> if this element can receive the focus; otherwise, <c>false</c>.</returns>
		public static bool CanFocus(this FrameworkElement frameworkElement)
		{
			if (frameworkElement == null)
			{
				throw new ArgumentNullException(nameof(frameworkElement));
			}

			if (frameworkElement.IsKeyboardFocused)
			{
				return false;
			}

			if (frameworkElement.IsFocusable == false)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Determines whether this element can have mouse input captured.
		/// </summary>
		/// <param name="frameworkElement">The element to query.</param>
		/// <returns><c>true</c> if this element can have capture; otherwise, <c>false</c>.</returns>
		public static bool CanCapture(this FrameworkElement frameworkElement)
		{
			if (frameworkElement == null)
			{
				throw new ArgumentNullException(nameof(frameworkElement));
			}

			if (frameworkElement.IsMouseCaptured)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Determines whether the specified element exists within the visual tree.
		/// </summary>
		/// <param name="frameworkElement">The ancestor element.</param>
		/// <param name="value">The child control to look for.</param>
		/// <returns>true if the element exists; otherwise, false.</returns>
		public static bool IsAncestorOf(this FrameworkElement frameworkElement, FrameworkElement value)
		{
			if (frameworkElement == null)
			{
				throw new ArgumentNullException(nameof(frameworkElement));
			}

			if (value == null)
			{
				throw new ArgumentNullException(nameof(value));
			}

			for (var parent = value.VisualParent; parent != null; parent = parent.VisualParent)
			{
				if (parent == frameworkElement)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Determines whether the specified element exists within the visual tree.
		/// </summary>
		/// <param name="frameworkElement">The child element.</param>
		/// <param name="value">The ancestor control to look for.</param>
		/// <returns>true if the element exists; otherwise, false.</returns>
		public static bool IsDescendantOf(this FrameworkElement frameworkElement, FrameworkElement value)
		{
			if (frameworkElement == null)
			{
				throw new ArgumentNullException(nameof(frameworkElement));
			}

			if (value == null)
			{
				throw new ArgumentNullException(nameof(value));
			}

			for (var parent = frameworkElement.VisualParent; parent != null; parent = parent.VisualParent)
			{
				if (parent == value)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Finds an ancestor element in the visual tree of the looked for specific type.
		/// </summary>
		/// <param name="frameworkElement">The child element.</param>
		/// <param name="ancestorType">Type of ancestor to look up.</param>
		/// <returns>The first matching ancestor of the looked for type.</returns>
		public static FrameworkElement FindAncestor(this FrameworkElement frameworkElement, Type ancestorType)
		{
			if (frameworkElement == null)
			{
				throw new ArgumentNullException(nameof(frameworkElement));
			}

			if (ancestorType == null)
			{
				throw new ArgumentNullException(nameof(ancestorType));
			}

			if (!typeof(FrameworkElement).IsAssignableFrom(ancestorType))
			{
				throw new ArgumentException($"'{ancestorType}' must be a derived class of '{typeof(FrameworkElement)}'", nameof(ancestorType));
			}

			var parent = frameworkElement.VisualParent;
			while (parent != null && !ancestorType.IsAssignableFrom(parent.GetType()))
			{
				parent = parent.VisualParent;
			}
			return parent;
		}

		internal static bool Contains(this FrameworkElement frameworkElement, Point point)
		{
			if (frameworkElement == null)
			{
				throw new ArgumentNullException(nameof(frameworkElement));
			}

			if (!frameworkElement.IsVisible)
			{
				return false;
			}

			var renderData = frameworkElement.RenderData;

			if (!renderData.Contains(point))
			{
				return false;
			}

			var localPoint = point - renderData.Location;

			return frameworkElement.HitTestInternal(localPoint);
		}
	}
}
