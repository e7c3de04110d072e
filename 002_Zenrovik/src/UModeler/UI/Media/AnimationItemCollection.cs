/*
 * Stores the animations for one element, keyed by a UIElementProperty or a UIElementPropertyKey in
 * a single OrderedDictionary, so entries keep insertion order and can be read by key or by
 * position. Adds and removes reject null arguments up front, lookups go straight to the
 * dictionary, and enumeration yields the stored values in the order they were added.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Zenrovik.UModeler.UI.Media
{
	internal sealed class AnimationItemCollection : IEnumerable<PropertyAnimation>
	{
		#region Add(UIElementProperty, PropertyAnimation)

		public void Add(UIElementProperty property, PropertyAnimation value)
		{
			if (property == null)
				throw new ArgumentNullException(nameof(property));
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			// OrderedDictionary.Add throws ArgumentException when the key is already present, so
			// each property holds at most one animation; AnimationItems checks Contains before
			// adding.
			this.animationItems.Add(property, value);
		}

		#endregion
		#region Add(UIElementPropertyKey, PropertyAnimation)

		public void Add(UIElementPropertyKey propertyKey, PropertyAnimation value)
		{
			if (propertyKey == null)
				throw new ArgumentNullException(nameof(propertyKey));
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			this.animationItems.Add(propertyKey, value);
		}

		#endregion
		#region Clear()

		public void Clear()
		{
			this.animationItems.Clear();
		}

		#endregion
		#region Contains(PropertyAnimation)

		/// <summary>
		/// Compares values, not keys, with a linear scan over every entry, so the cost grows with
		/// Count.
		/// </summary>
		public bool Contains(PropertyAnimation setter)
		{
			foreach (object item in this.animationItems.Values)
			{
				if (Object.Equals(item, setter))
					return true;
			}

			return false;
		}

		#endregion
		#region Contains(UIElementProperty)

		public bool Contains(UIElementProperty property)
		{
			return this.animationItems.Contains(property);
		}

		#endregion
		#region Contains(UIElementPropertyKey)

		public bool Contains(UIElementPropertyKey propertyKey)
		{
			return this.animationItems.Contains(propertyKey);
		}

		#endregion
		#region Remove(UIElementProperty)

		public void Remove(UIElementProperty property)
		{
			if (property == null)
				throw new ArgumentNullException(nameof(property));

			// Removing a key that is not present does nothing and raises no error.
			this.animationItems.Remove(property);
		}

		#endregion
		#region Remove(UIElementPropertyKey)

		public void Remove(UIElementPropertyKey propertyKey)
		{
			if (propertyKey == null)
				throw new ArgumentNullException(nameof(propertyKey));

			this.animationItems.Remove(propertyKey);
		}

		#endregion
		#region this[int] { get; }

		/// <summary>
		/// The index is the insertion position: with entries added A then B, index 1 returns B, and
		/// an index outside 0..Count-1 throws.
		/// </summary>
		public PropertyAnimation this[int index]
		{
			get { return this.animationItems[index] as PropertyAnimation; }
		}

		#endregion
		#region this[UIElementProperty] { get; }

		/// <summary>
		/// A missing key yields null rather than an exception, because the OrderedDictionary key
		/// indexer returns null for absent keys.
		/// </summary>
		public PropertyAnimation this[UIElementProperty property]
		{
			get { return this.animationItems[property] as PropertyAnimation; }
		}

		#endregion
		#region this[UIElementPropertyKey] { get; }

		public PropertyAnimation this[UIElementPropertyKey propertyKey]
		{
			get { return this.animationItems[propertyKey] as PropertyAnimation; }
		}

		#endregion

		#region Count

		public int Count
		{
			get { return this.animationItems.Count; }
		}

		#endregion

		IEnumerator<PropertyAnimation> IEnumerable<PropertyAnimation>.GetEnumerator()
		{
			foreach (var value in this.animationItems.Values)
			{
				var animation = value as PropertyAnimation;
				if (animation != null)
					yield return animation;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			foreach (var value in this.animationItems.Values)
			{
				var animation = value as PropertyAnimation;
				if (animation != null)
					yield return animation;
			}
		}

		private readonly OrderedDictionary animationItems = new OrderedDictionary();
	}
}
