/*
 * A framework element that hosts a single content element and lays it out in its own place,
 * measuring and arranging through that content when it has measurable content and otherwise using
 * the base result. Drawing happens only once a placement target has been assigned. Two change
 * callbacks keep back-references in step: a new Content gets this adorner as its visual parent,
 * and an AdornerCollection attached to an element through the Layer property points back at that
 * element. The collection stored in Layer is reached through GetLayer and SetLayer on the element
 * that owns it.
 */
using Zenrovik.UModeler.UI.Data;
using Zenrovik.UModeler.UI.Controls.Extensions;

namespace Zenrovik.UModeler.UI
{
	public class Adorner : FrameworkElement
	{
		/// <summary>
		/// Registered with the Layout flag, so a change runs the layout branch of
		/// FrameworkElementPropertySettings.OnChangedCallback. That branch raises layout-changed
		/// events up the visual-parent chain and re-runs layout.
		/// </summary>
		public readonly static UIElementProperty ContentProperty = UIElementProperty.Register<Adorner, FrameworkElement>("Content",
			new FrameworkElementPropertySettings<Adorner, FrameworkElement>(FrameworkElementPropertyFlags.Layout)
			{
				ChangedCallback = new UIElementPropertyChangedCallback<Adorner, FrameworkElement>(ContentPropertyChangedCallback)
			});

		public readonly static UIElementProperty PlacementTargetProperty = UIElementProperty.Register<Adorner, FrameworkElement>("PlacementTarget",
			new FrameworkElementPropertySettings<Adorner, FrameworkElement>(FrameworkElementPropertyFlags.Layout));

		/// <summary>
		/// An attached property that any FrameworkElement can carry, not just an Adorner. Its
		/// callback moves the collection's FrameworkElement back-reference from the old owner to
		/// the new one.
		/// </summary>
		public readonly static UIElementProperty LayerProperty = UIElementProperty.RegisterAttached<Adorner, AdornerCollection, FrameworkElement>("GetLayer",
			new FrameworkElementPropertySettings<FrameworkElement, AdornerCollection>(FrameworkElementPropertyFlags.Layout)
			{
				ChangedCallback = new UIElementPropertyChangedCallback<FrameworkElement, AdornerCollection>(LayerPropertyChangedCallback)
			});

		public readonly static UIElementProperty PaddingProperty = UIElementProperty.Register<Adorner, Thickness>("Padding", FrameworkElementPropertyFlags.Layout);

		public FrameworkElement Content
		{
			get { return (FrameworkElement)GetValue(ContentProperty); }
			set { SetValue(ContentProperty, value); }
		}

		public FrameworkElement PlacementTarget
		{
			get { return (FrameworkElement)GetValue(PlacementTargetProperty); }
			set { SetValue(PlacementTargetProperty, value); }
		}

		/// <summary>
		/// Hides any inherited Padding member. Reads and writes go to the PaddingProperty declared
		/// here, so they are kept apart from whatever the hidden member stores.
		/// </summary>
		public new Thickness Padding
		{
			get { return (Thickness)GetValue(PaddingProperty); }
			set { SetValue(PaddingProperty, value); }
		}

		public static AdornerCollection GetLayer(FrameworkElement frameworkElement)
		{
			return (AdornerCollection)frameworkElement.GetValue(LayerProperty);
		}

		public static void SetLayer(FrameworkElement frameworkElement, AdornerCollection value)
		{
			frameworkElement.SetValue(LayerProperty, value);
		}

		public void SetPlacementTarget(FrameworkElement placementTarget)
		{
			this.PlacementTarget = placementTarget;
		}

		/// <summary>
		/// The base measure always runs, but its size is used only when there is no content or the
		/// content cannot be measured; otherwise the content's measured size wins.
		/// </summary>
		protected override Size OnMeasure(Size availableSize)
		{
			Size size = base.OnMeasure(availableSize);

			FrameworkElement content = this.Content;

			if (content != null && content.CanMeasure())
				return LayoutUtility.MeasureSize(content, availableSize);

			return size;
		}

		/// <summary>
		/// Follows the same rule as OnMeasure, so measure and arrange agree on whether the content
		/// or the base decides the size.
		/// </summary>
		protected override Size OnArrange(Size availableSize)
		{
			Size size = base.OnArrange(availableSize);

			FrameworkElement content = this.Content;

			if (content != null && content.CanMeasure())
				return LayoutUtility.ArrangeSize(content, availableSize);

			return size;
		}

		/// <summary>
		/// With no placement target the adorner draws nothing at all, including anything the base
		/// would draw.
		/// </summary>
		protected override void OnRender(DrawingContext drawingContext, Rect rect)
		{
			if (this.PlacementTarget != null)
			{
				base.OnRender(drawingContext, rect);
			}
		}

		/// <summary>
		/// The old collection is detached before the new one is attached, so a collection taken off
		/// an element no longer names it as its owner.
		/// </summary>
		private static void LayerPropertyChangedCallback(FrameworkElement frameworkElement, AdornerCollection oldValue, AdornerCollection newValue)
		{
			if (oldValue != null)
				oldValue.FrameworkElement = null;

			if (newValue != null)
				newValue.FrameworkElement = frameworkElement;
		}

		/// <summary>
		/// Setting VisualParent is what lets inherited property values and layout-change
		/// notifications travel from the content up through this adorner. Clearing it on the old
		/// content cuts that link.
		/// </summary>
		private static void ContentPropertyChangedCallback(Adorner Adorner, FrameworkElement oldValue, FrameworkElement newValue)
		{
			if (oldValue != null)
				oldValue.VisualParent = null;

			if (newValue != null)
				newValue.VisualParent = Adorner;
		}
	}
}
