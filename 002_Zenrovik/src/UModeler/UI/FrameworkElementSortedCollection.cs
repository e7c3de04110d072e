/*
 * A sorted collection of framework elements that hands its RenderContext on to every element it
 * currently contains.
 */
using System;

namespace Zenrovik.UModeler.UI
{
	internal sealed class FrameworkElementSortedCollection : SortedCollection<FrameworkElement>
	{
		private RenderContext renderContext;

		public FrameworkElementSortedCollection(Comparison<FrameworkElement> comparison) : base(comparison)
		{
		}

		public RenderContext RenderContext
		{
			get { return this.renderContext; }
			// Only elements present at the moment of assignment are updated; elements added later
			// are not touched by this setter.
			set
			{
				this.renderContext = value;

				foreach (FrameworkElement frameworkElement in this)
				{
					frameworkElement.RenderContext = value;
				}
			}
		}
	}
}
