using System;

namespace Zenrovik.UModeler.UI.Controls
{
	/// <summary>
	/// Provides requesting that a specific element is included in the <see cref="ControlTemplate"/>.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class TemplateItemAttribute : Attribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TemplateItemAttribute"/> class.
		/// </summary>
		/// <param name="itemName">The name of the requested element.</param>
		/// <param name="itemType">The type of the requested element.</param>
		public TemplateItemAttribute(string itemName, Type itemType)
		{
			if (itemName == null)
			{
				throw new ArgumentNullException(nameof(itemName));
			}

			if (itemType == null)
			{
				throw new ArgumentNullException(nameof(itemType));
			}

			if (!typeof(FrameworkElement).IsAssignableFrom(itemType))
			{
				throw new ArgumentException($"'{itemType}' must be a derived class of '{nameof(FrameworkElement)}'.", nameof(itemType));
			}

			ItemName = itemName;
			ItemType = itemType;
		}

		/// <summary>
		/// Gets the name of the requested element.
		/// </summary>
		public string ItemName { get; }

		/// <summary>
		/// Gets the type of the requested element.
		/// </summary>
		public Type ItemType { get; }
	}
}
