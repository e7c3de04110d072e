/*
 * Settings for properties on framework elements, driven by flags. Inherits makes an element with
 * no local value take its visual parent's value, and refreshes flow down to descendants that also
 * have no local value. Layout makes a change raise layout-changed events on the element and every
 * ancestor, then re-run layout. Render makes a change repaint the element when it has a render
 * context. Static helpers list the settings registered for an element or a type, and the per-type
 * list is cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenrovik.UModeler.UI
{
	public class FrameworkElementPropertySettings : UIElementPropertySettings
	{
		/// <summary>
		/// Filled lazily by GetSettings(Type), one entry per type on its first lookup, and never
		/// refreshed or cleared afterwards.
		/// </summary>
		private static readonly Dictionary<Type, FrameworkElementPropertySettings[]> settingsByType = new Dictionary<Type, FrameworkElementPropertySettings[]>();

		public FrameworkElementPropertySettings()
		{
		}

		public FrameworkElementPropertySettings(FrameworkElementPropertyFlags flags)
		{
			this.Flags = flags;
		}

		public bool IsInherited
		{
			get { return this.Flags.HasFlag(FrameworkElementPropertyFlags.Inherits); }
		}

		public bool IsLayout
		{
			get { return this.Flags.HasFlag(FrameworkElementPropertyFlags.Layout); }
		}

		public FrameworkElementPropertyFlags Flags { get; }

		/// <summary>
		/// For an inherited property on an element whose ReadValue returns DBNull (no local value),
		/// the parent's effective value replaces baseValue. Because GetValue on the parent goes
		/// through this same callback, the lookup walks up until some ancestor has a value. For
		/// example, if the parent has no local value and the grandparent holds X, the child gets X.
		/// With no visual parent the element keeps baseValue.
		/// </summary>
		protected override object OnValueCallback(UIElement element, object baseValue)
		{
			FrameworkElement frameworkElement = element as FrameworkElement;

			if (frameworkElement != null && this.IsInherited && frameworkElement.ReadValue(this.Property) is DBNull)
			{
				FrameworkElement visualParent = frameworkElement.VisualParent;

				if (visualParent != null)
				{
					object parentValue = visualParent.GetValue(this.Property);
					return base.OnValueCallback(element, parentValue);
				}
			}

			return base.OnValueCallback(element, baseValue);
		}

		/// <summary>
		/// Layout takes precedence over Render: a property flagged with both only takes the layout
		/// path. That path raises LayoutChanged on the element itself and then on each ancestor,
		/// and only afterwards calls UpdateLayout on the element.
		/// </summary>
		protected override void OnChangedCallback(UIElement element, object oldValue, object newValue)
		{
			base.OnChangedCallback(element, oldValue, newValue);

			if (this.Flags.HasFlag(FrameworkElementPropertyFlags.Layout))
			{
				FrameworkElement frameworkElement = element as FrameworkElement;

				if (frameworkElement != null)
				{
					FrameworkElement parent = frameworkElement;

					while (parent != null)
					{
						parent.InvokeLayoutChangedEvent(EventArgs.Empty);

						parent = parent.VisualParent;
					}

					frameworkElement.UpdateLayout();
				}
			}
			else if (this.Flags.HasFlag(FrameworkElementPropertyFlags.Render))
			{
				FrameworkElement frameworkElement = element as FrameworkElement;

				if (frameworkElement != null && frameworkElement.RenderContext != null)
				{
					frameworkElement.Repaint();
				}
			}
		}

		/// <summary>
		/// Registration with Inherits fails unless the property's ElementType is exactly
		/// FrameworkElement; a subclass is rejected as well.
		/// </summary>
		protected override void OnValidate(UIElementProperty property)
		{
			base.OnValidate(property);

			if (this.Flags.HasFlag(FrameworkElementPropertyFlags.Inherits) && property.ElementType != typeof(FrameworkElement))
				throw new Exception(string.Format("플래그 '{0}' 을(를) 사용하려면 속성 '{1}.{2}' 의 값은 '{3}' 항상 이여야만 합니다. " +
					"{4}", nameof(FrameworkElementPropertyFlags.Inherits), property, nameof(property.ElementType), typeof(FrameworkElement), property.ElementType));
		}

		/// <summary>
		/// A lazy iterator that yields only inherited settings. It draws first from the properties
		/// registered for the element's runtime type, then from the properties attached to the
		/// element, and looks settings up by that runtime type in both cases.
		/// </summary>
		internal static IEnumerable<FrameworkElementPropertySettings> GetSettings(FrameworkElement frameworkElement)
		{
			Type type = frameworkElement.GetType();
			IEnumerable<UIElementProperty> properties = UIElementProperty.GetProperties(type);

			foreach (UIElementProperty property in properties)
			{
				FrameworkElementPropertySettings settings = property.GetSettings(type) as FrameworkElementPropertySettings;

				if (settings != null)
				{
					if (settings.IsInherited)
						yield return settings;
				}
			}

			IEnumerable<UIElementProperty> attachedProperties = frameworkElement.GetAttachedProperties();

			foreach (UIElementProperty attachedProperty in attachedProperties)
			{
				FrameworkElementPropertySettings settings = attachedProperty.GetSettings(type) as FrameworkElementPropertySettings;

				if (settings != null)
				{
					if (settings.IsInherited)
						yield return settings;
				}
			}
		}

		/// <summary>
		/// Unlike the overload above, this keeps every FrameworkElementPropertySettings, not only
		/// the inherited ones. The first call for a type builds its array and later calls return
		/// the same cached array.
		/// </summary>
		internal static FrameworkElementPropertySettings[] GetSettings(Type type)
		{
			if (!FrameworkElementPropertySettings.settingsByType.ContainsKey(type))
			{
				IEnumerable<UIElementProperty> properties = UIElementProperty.GetProperties(type);

				var settingsList = new List<FrameworkElementPropertySettings>(properties.Count());

				foreach (UIElementProperty property in properties)
				{
					FrameworkElementPropertySettings settings = property.GetSettings(type) as FrameworkElementPropertySettings;

					if (settings != null)
					{
						settingsList.Add(settings);
					}
				}

				FrameworkElementPropertySettings.settingsByType.Add(type, settingsList.ToArray());
			}

			return FrameworkElementPropertySettings.settingsByType[type];
		}

		/// <summary>
		/// Only inherited properties have anything to push down, so for other properties this does
		/// nothing.
		/// </summary>
		internal void InvokeDataContextChangedEvent(FrameworkElement frameworkElement, object value)
		{
			if (this.IsInherited)
				this.UpdateChilds(frameworkElement);
		}

		/// <summary>
		/// An element holding a local value is left alone, and so are its descendants. Otherwise
		/// the element is refreshed, by Property.Key when a key is set and by the property itself
		/// when it is not, and the refresh then moves on to its children.
		/// </summary>
		internal void Refresh(FrameworkElement frameworkElement)
		{
			if (frameworkElement.ReadValue(this.Property) is DBNull)
			{
				if (this.Property.Key != null)
				{
					frameworkElement.RefreshValue(this.Property.Key);
				}
				else
				{
					frameworkElement.RefreshValue(this.Property);
				}

				this.UpdateChilds(frameworkElement);
			}
		}

		/// <summary>
		/// Depth-first. A child with its own local value stops the descent, because its descendants
		/// inherit from that child rather than from this element.
		/// </summary>
		private void UpdateChilds(FrameworkElement frameworkElement)
		{
			foreach (FrameworkElement child in frameworkElement.VisualChilds)
			{
				if (child.ReadValue(this.Property) is DBNull)
				{
					if (this.Property.Key != null)
					{
						child.RefreshValue(this.Property.Key);
					}
					else
					{
						child.RefreshValue(this.Property);
					}

					this.UpdateChilds(child);
				}
			}
		}
	}
}
