/*
 * Names one AnimationCurve of an animation class; AnimationBase creates an empty curve for each
 * name, which the class's curve properties then read and replace through Curves.
 */
using System;

namespace Zenrovik.UModeler.UI.Media
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class AnimationCurveAttribute : Attribute
	{
		public AnimationCurveAttribute(string name)
		{
			this.Name = name ?? throw new ArgumentNullException(nameof(name));
		}

		public string Name { get; }
	}
}
