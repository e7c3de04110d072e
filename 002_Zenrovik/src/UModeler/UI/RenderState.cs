/*
 * A scope object for Unity IMGUI drawing. The constructor saves GUI.enabled, GUI.color and
 * GUI.matrix, then applies the element's enabled state, opacity and transform on top of them, and
 * Dispose restores the saved values. Because each state builds on the current GUI values, nested
 * states compose, provided they are disposed in reverse order of creation.
 */
using System;
using UnityEngine;
using Zenrovik.UModeler.UI.Data;
using Rect = Zenrovik.UModeler.UI.Data.Rect;
using Color = UnityEngine.Color;

namespace Zenrovik.UModeler.UI
{
	internal class RenderState : IDisposable
	{
		private readonly FrameworkElement frameworkElement;
		private readonly bool isEnabled;
		private readonly bool useSemiTransparency;
		private readonly Color color;
		private readonly Matrix4x4 transform;

		public RenderState(FrameworkElement frameworkElement, Matrix4x4 offset)
		{
			bool useSemiTransparency = RenderContext.GetUseSemiTransparency(frameworkElement);
			Rect elementRect = RenderContext.GetActualRect(frameworkElement);
			float opacity = (useSemiTransparency != false || frameworkElement.IsEnabled != false) ? 1.0f : 2.0f;

			this.frameworkElement = frameworkElement;
			this.isEnabled = GUI.enabled;
			this.color = GUI.color;
			this.transform = GUI.matrix;
			this.useSemiTransparency = useSemiTransparency;

			GUI.enabled = frameworkElement.IsEnabled;
			// RGB is kept and only alpha is scaled. With a factor of 1, an incoming alpha of 1 and
			// an Opacity of 0.5 give 0.5.
			GUI.color = new Color(this.color.r, this.color.g, this.color.b, this.color.a * frameworkElement.Opacity * opacity);

			Matrix4x4 hierarchyTransformOffset = RenderState.GetOffset(elementRect, frameworkElement.TransformAnchor, frameworkElement.TransformOffset);
			Matrix4x4 hierarchyTransform = frameworkElement.RenderData.GetTransform();
			// Translating to the pivot, applying the element transform, then translating back
			// makes rotation and scale act around the anchor point instead of the origin. The
			// result is then multiplied onto the saved matrix so that ancestor transforms still
			// apply.
			Matrix4x4 finalTransform = (hierarchyTransformOffset * hierarchyTransform * hierarchyTransformOffset.inverse);

			GUI.matrix = this.transform * finalTransform;
		}

		public void Dispose()
		{
			GUI.matrix = this.transform;
			GUI.enabled = this.isEnabled;
			GUI.color = this.color;
		}

		/// <summary>
		/// Example: a rect with Left 10, Top 20, Width 100 and Height 40, anchored Middle with a
		/// zero offset, gives a translation to (60, 40).
		/// </summary>
		private static Matrix4x4 GetOffset(Rect rect, Anchor anchor, Point offset)
		{
			var offsetWeight = GetOffsetWeight(rect, anchor);

			return Matrix4x4.Translate(new Vector3(rect.Left + rect.Width * offsetWeight.x + offset.X,
				rect.Top + rect.Height * offsetWeight.y + offset.Y));
		}

		/// <summary>
		/// Each anchor maps to fractions of width and height. Any value outside the nine listed
		/// cases throws ArgumentOutOfRangeException.
		/// </summary>
		private static Vector2 GetOffsetWeight(Rect rect, Anchor anchor)
		{
			switch (anchor)
			{
				case Anchor.LeftTop: return new Vector2(0f, 0f);
				case Anchor.Top: return new Vector2(0.5f, 0f);
				case Anchor.RightTop: return new Vector2(1f, 0f);
				case Anchor.LeftMiddle: return new Vector2(0f, 0.5f);
				case Anchor.Middle: return new Vector2(0.5f, 0.5f);
				case Anchor.RightMiddle: return new Vector2(1f, 0.5f);
				case Anchor.LeftBottom: return new Vector2(0f, 1f);
				case Anchor.Bottom: return new Vector2(0.5f, 1f);
				case Anchor.RightBottom: return new Vector2(1f, 1f);
			}

			throw new ArgumentOutOfRangeException(nameof(anchor));
		}
	}
}
