/*
 * An animation that drives one UIElementProperty of an element by its curves over time. Each
 * element and property that the animation is started on keeps its own PropertyAnimation with the
 * elapsed time; UpdateAll advances the playing ones of a render context each frame and writes
 * their values as the properties' final values. An animation ends at the time of the last key of
 * its longest curve and then raises Completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrovik.UModeler.UI.Media
{
	public abstract class AnimationBase : IAnimationCurveSource
	{
		private static readonly List<PropertyAnimation> playingAnimations = new List<PropertyAnimation>();

		private readonly AnimationItems items;

		protected AnimationBase()
		{
			this.items = new AnimationItems(this);

			foreach (AnimationCurveAttribute attribute in this.GetType().GetCustomAttributes(typeof(AnimationCurveAttribute), true))
			{
				this.Curves[attribute.Name] = new AnimationCurve();
			}
		}

		/// <summary>
		/// Raised when an element's property reaches the end of this animation.
		/// </summary>
		public event EventHandler<AnimationEventArgs> Completed;

		/// <summary>
		/// The curves by the names that the class's <see cref="AnimationCurveAttribute"/>s give.
		/// </summary>
		public IDictionary<string, AnimationCurve> Curves { get; } = new Dictionary<string, AnimationCurve>();

		/// <summary>
		/// The time of the last key of the longest curve.
		/// </summary>
		public float Duration
		{
			get { return this.Curves.Values.Where(curve => curve != null && curve.length > 0).Select(curve => curve[curve.length - 1].time).DefaultIfEmpty(0f).Max(); }
		}

		AnimationCurve IAnimationCurveSource.this[string name]
		{
			get { return this.Curves[name]; }
		}

		public bool IsPlaying(FrameworkElement frameworkElement, UIElementProperty property)
		{
			return this.items.Conatins(frameworkElement, property) && this.items[frameworkElement, property].IsPlaying;
		}

		public bool IsPlaying(FrameworkElement frameworkElement, UIElementPropertyKey propertyKey)
		{
			return this.items.Conatins(frameworkElement, propertyKey) && this.items[frameworkElement, propertyKey].IsPlaying;
		}

		public bool IsEnded(FrameworkElement frameworkElement, UIElementProperty property)
		{
			return this.items.Conatins(frameworkElement, property) && this.items[frameworkElement, property].IsEnded;
		}

		public void Start(FrameworkElement frameworkElement, UIElementProperty property)
		{
			Play(this.items[frameworkElement, property]);
		}

		public void Start(FrameworkElement frameworkElement, UIElementPropertyKey propertyKey)
		{
			Play(this.items[frameworkElement, propertyKey]);
		}

		public void Stop(FrameworkElement frameworkElement, UIElementProperty property)
		{
			Halt(this.items[frameworkElement, property]);
		}

		public void Stop(FrameworkElement frameworkElement, UIElementPropertyKey propertyKey)
		{
			Halt(this.items[frameworkElement, propertyKey]);
		}

		/// <summary>
		/// Rewinds the element's property to the start of this animation.
		/// </summary>
		public void Reset(FrameworkElement frameworkElement, UIElementProperty property)
		{
			this.items[frameworkElement, property].Reset();
		}

		/// <summary>
		/// Advances the playing animations of the elements that the render context shows; true when
		/// a property got a new value.
		/// </summary>
		public static bool UpdateAll(float deltaTime, RenderContext renderContext)
		{
			var isUpdated = false;

			foreach (var animation in playingAnimations.ToArray())
			{
				if (RenderContext.GetRenderContext(animation.FrameworkElement) == renderContext)
				{
					isUpdated |= animation.Update(deltaTime);

					if (!animation.IsPlaying)
					{
						playingAnimations.Remove(animation);
					}
				}
			}

			return isUpdated;
		}

		internal abstract object EvaluateValue(FrameworkElement frameworkElement, float time);

		internal void InvokeCompleted(FrameworkElement frameworkElement, UIElementProperty property)
		{
			this.Completed?.Invoke(this, new AnimationEventArgs(frameworkElement, property));
		}

		private static void Play(PropertyAnimation animation)
		{
			animation.Start();

			if (!playingAnimations.Contains(animation))
			{
				playingAnimations.Add(animation);
			}
		}

		private static void Halt(PropertyAnimation animation)
		{
			animation.Stop();
			playingAnimations.Remove(animation);
		}
	}

	/// <summary>
	/// An animation whose value at a time is a T, computed by the subclass from its curves.
	/// </summary>
	public abstract class AnimationBase<T> : AnimationBase
	{
		protected abstract T OnEvaluateValue(FrameworkElement frameworkElement, float time);

		internal sealed override object EvaluateValue(FrameworkElement frameworkElement, float time)
		{
			return this.OnEvaluateValue(frameworkElement, time);
		}
	}
}
