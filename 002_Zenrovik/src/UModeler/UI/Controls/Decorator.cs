/*
 * Hosts one child element in Content and takes that child's measured and arranged size as its own.
 * It falls back to the base layout when there is no child or the child cannot be measured.
 * Changing the child moves the visual-parent link from the old element to the new one.
 */
using Zenrovik.UModeler.UI.Controls.Extensions;
using Zenrovik.UModeler.UI.Data;
using Zenrovik.UModeler.UI.Views;

namespace Zenrovik.UModeler.UI.Controls
{
    [ViewBaseScope("Content")]
    public class Decorator : FrameworkElement
    {
        /// <summary>
        /// Registered with the Layout flag; the changed callback re-parents the old and new child.
        /// </summary>
        public static readonly UIElementProperty ContentProperty = UIElementProperty.Register<Decorator, FrameworkElement>(nameof(Content), new FrameworkElementPropertySettings<Decorator, FrameworkElement>(FrameworkElementPropertyFlags.Layout)
        {
            ChangedCallback = ContentPropertyChangedCallback,
        });

        public FrameworkElement Content
        {
            get { return (FrameworkElement)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        /// <summary>
        /// The base measure always runs first, but its result is kept only when there is no child
        /// or CanMeasure rejects it.
        /// </summary>
        protected override Size OnMeasure(Size availableSize)
        {
            Size desiredSize = base.OnMeasure(availableSize);

            FrameworkElement content = Content;
            if(content != null && content.CanMeasure())
            {
                return LayoutUtility.MeasureSize(content, availableSize);
            }

            return desiredSize;
        }

        /// <summary>
        /// Mirrors OnMeasure: a measurable child is arranged in the whole available size, and its
        /// result replaces the base result.
        /// </summary>
        protected override Size OnArrange(Size availableSize)
        {
            Size arrangeSize = base.OnArrange(availableSize);

            FrameworkElement content = Content;
            if (content != null && content.CanMeasure())
            {
                return LayoutUtility.ArrangeSize(content, availableSize);
            }

            return arrangeSize;
        }

        /// <summary>
        /// Detaching the old child means an element removed from Content no longer reports this
        /// decorator as its visual parent.
        /// </summary>
        private static void ContentPropertyChangedCallback(Decorator decorator, FrameworkElement oldValue, FrameworkElement newValue)
        {
            if(oldValue != null)
            {
                oldValue.VisualParent = null;
            }

            if(newValue != null)
            {
                newValue.VisualParent = decorator;
            }
        }
    }

    /// <summary>
    /// Empty has no initializer or setter, so it returns the default value, with a null Item.
    /// </summary>
    public struct MoveInfo
    {
        public static MoveInfo Empty { get; }

        public object Item { get; set; }

        public MoveState MoveState { get; set; }
    }
}
