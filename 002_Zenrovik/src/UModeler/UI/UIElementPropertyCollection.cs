/*
 * A registry of properties for one owner type, keyed by property name. Adding a name that is
 * already present throws ArgumentException. Contains(property) and Remove match by name only, so a
 * different property object with the same name counts as present. The indexer throws
 * KeyNotFoundException for an unknown name, Remove does nothing when the name is absent, and
 * enumeration follows the dictionary's value order. OwnerType is only stored and is not checked
 * against the properties added.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zenrovik.UModeler.UI
{
	internal sealed class UIElementPropertyCollection : IEnumerable<UIElementProperty>
	{
		private readonly Dictionary<string, UIElementProperty> propertyByName = new Dictionary<string, UIElementProperty>();

		public UIElementPropertyCollection(Type ownerType)
		{
			this.OwnerType = ownerType;
		}

		public void Add(UIElementProperty property)
		{
			if (this.propertyByName.ContainsKey(property.Name))
				throw new ArgumentException("'" + property.FullName + "' already exists.", nameof(property));

			this.propertyByName.Add(property.Name, property);
		}

		public bool Contains(UIElementProperty property)
		{
			return this.propertyByName.ContainsKey(property.Name);
		}

		public bool Contains(string name)
		{
			return this.propertyByName.ContainsKey(name);
		}

		public void Remove(UIElementProperty property)
		{
			this.propertyByName.Remove(property.Name);
		}

		public UIElementProperty this[string name]
		{
			get { return this.propertyByName[name]; }
		}

		public Type OwnerType { get; }

		IEnumerator<UIElementProperty> IEnumerable<UIElementProperty>.GetEnumerator()
		{
			foreach (UIElementProperty uiElementProeprty in this.propertyByName.Values)
			{
				yield return uiElementProeprty;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			foreach (UIElementProperty uiElementProeprty in this.propertyByName.Values)
			{
				yield return uiElementProeprty;
			}
		}
	}
}
