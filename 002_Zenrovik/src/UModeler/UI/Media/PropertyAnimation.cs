/*
 * The state of one animation on one element's property: the elapsed time and whether it plays
 * or has ended. Update advances the time up to the animation's end and writes the value there as
 * the property's final value, through the property's key when the property is read-only.
 */
using System;

namespace Zenrovik.UModeler.UI.Media
{
	internal sealed class PropertyAnimation
	{
		public PropertyAnimation(FrameworkElement frameworkElement, UIElementProperty property, AnimationBase animation)
		{
			this.FrameworkElement = frameworkElement ?? throw new ArgumentNullException(nameof(frameworkElement));
			this.Property = property ?? throw new ArgumentNullException(nameof(property));
			this.Animation = animation ?? throw new ArgumentNullException(nameof(animation));
		}

		public PropertyAnimation(FrameworkElement frameworkElement, UIElementPropertyKey propertyKey, AnimationBase animation)
			: this(frameworkElement, propertyKey?.Property, animation)
		{
			this.PropertyKey = propertyKey;
		}

		public FrameworkElement FrameworkElement { get; }

		public UIElementProperty Property { get; }

		public UIElementPropertyKey PropertyKey { get; }

		public AnimationBase Animation { get; }

		public float Time { get; private set; }

		public bool IsPlaying { get; private set; }

		public bool IsEnded { get; private set; }

		public void Start()
		{
			this.IsPlaying = true;
		}

		public void Stop()
		{
			this.IsPlaying = false;
		}

		public void Reset()
		{
			this.Time = 0f;
			this.IsEnded = false;
		}

		public bool Update(float deltaTime)
		{
			if (!this.IsPlaying)
			{
				return false;
			}

			var duration = this.Animation.Duration;
			this.Time = Math.Min(this.Time + deltaTime, duration);

			var value = this.Animation.EvaluateValue(this.FrameworkElement, this.Time);
			if (this.PropertyKey != null)
			{
				this.FrameworkElement.SetFinalValue(this.PropertyKey, value);
			}
			else
			{
				this.FrameworkElement.SetFinalValue(this.Property, value);
			}

			if (this.Time >= duration)
			{
				this.IsPlaying = false;
				this.IsEnded = true;
				this.Animation.InvokeCompleted(this.FrameworkElement, this.Property);
			}

			return true;
		}
	}
}
