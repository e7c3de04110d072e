/*
 * Lazily builds and caches one PropertyAnimation per element-and-property pair, grouping them per
 * FrameworkElement in an AnimationItemCollection and handing each new animation the AnimationBase
 * given at construction. Conatins only looks, while the indexers create missing entries, and
 * enumeration flattens every element's animations.
 */
using System.Collections.Generic;

namespace Zenrovik.UModeler.UI.Media
{
	internal sealed class AnimationItems : IEnumerable<PropertyAnimation>
	{
		public AnimationItems(AnimationBase animationBase)
		{
			this.animationBase = animationBase;
		}

		/// <summary>
		/// Checks the element first, so an unknown element returns false without creating an empty
		/// collection, unlike the indexers.
		/// </summary>
		public bool Conatins(FrameworkElement frameworkElement, UIElementProperty property)
		{
			if (!this.itemsByElement.ContainsKey(frameworkElement))
				return false;

			return this.itemsByElement[frameworkElement].Contains(property);
		}

		public bool Conatins(FrameworkElement frameworkElement, UIElementPropertyKey propertyKey)
		{
			if (!this.itemsByElement.ContainsKey(frameworkElement))
				return false;

			return this.itemsByElement[frameworkElement].Contains(propertyKey);
		}

		public PropertyAnimation this[FrameworkElement frameworkElement, UIElementProperty property]
		{
			// Reading this indexer changes state: the first read for an element adds its
			// collection, and the first read for a property adds a new animation, so later reads
			// return that same instance.
			get
			{
				if (!this.itemsByElement.ContainsKey(frameworkElement))
					this.itemsByElement.Add(frameworkElement, new AnimationItemCollection());

				if (!this.itemsByElement[frameworkElement].Contains(property))
				{
					var animation = new PropertyAnimation(frameworkElement, property, this.animationBase);
					this.itemsByElement[frameworkElement].Add(property, animation);
				}

				return this.itemsByElement[frameworkElement][property];
			}
		}

		public PropertyAnimation this[FrameworkElement frameworkElement, UIElementPropertyKey propertyKey]
		{
			get
			{
				if (!this.itemsByElement.ContainsKey(frameworkElement))
					this.itemsByElement.Add(frameworkElement, new AnimationItemCollection());

				if (!this.itemsByElement[frameworkElement].Contains(propertyKey))
				{
					var animation = new PropertyAnimation(frameworkElement, propertyKey, this.animationBase);
					this.itemsByElement[frameworkElement].Add(propertyKey, animation);
				}

				return this.itemsByElement[frameworkElement][propertyKey];
			}
		}

		/// <summary>
		/// Elements come in dictionary order, and within each element the animations come in the
		/// order they were first requested.
		/// </summary>
		IEnumerator<PropertyAnimation> IEnumerable<PropertyAnimation>.GetEnumerator()
		{
			foreach (var itemCollection in this.itemsByElement.Values)
			{
				foreach (var item in itemCollection)
				{
					yield return item;
				}
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			foreach (var itemCollection in this.itemsByElement.Values)
			{
				foreach (var item in itemCollection)
				{
					yield return item;
				}
			}
		}

		private readonly AnimationBase animationBase;
		/// <summary>
		/// Keys are the elements themselves, held by strong reference; nothing in this class
		/// removes an entry once it is added.
		/// </summary>
		private readonly Dictionary<FrameworkElement, AnimationItemCollection> itemsByElement = new Dictionary<FrameworkElement, AnimationItemCollection>();
	}
}
