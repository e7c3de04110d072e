/*
 * Shows a ContentControl's content inside that control's template. When TemplatedParent changes,
 * the presenter moves its PropertyChanged subscription to the new parent if that parent is a
 * ContentControl. UpdateChild reads the parent property named by Source through reflection. A
 * FrameworkElement value becomes the child directly; any other value falls back to a cached Label
 * bound to the parent. Measure and arrange are handed to the child through LayoutUtility. Changing
 * the parent or Source drops the cached fallback, so its bindings are rebuilt against the current
 * parent.
 */
using System;
using System.Reflection;
using Zenrovik.UModeler.UI.Data;
using Zenrovik.UModeler.UI.Views;
using Zenrovik.UModeler.UI.Converters;
using Zenrovik.UModeler.UI.Controls.Extensions;

namespace Zenrovik.UModeler.UI.Controls
{
    [ViewBaseScope("Child")]
    public class ContentPresenter : FrameworkElement
    {
        /// <summary>
        /// Holds the name of a public property on the templated parent, which UpdateChild reads by
        /// reflection. The registration passes "Content", the name of ContentControl.Content.
        /// </summary>
        public static readonly UIElementProperty SourceProperty = UIElementProperty.RegisterString<ContentPresenter>(nameof(Source), nameof(ContentControl.Content));

        private ContentControl templatedParent;
        private FrameworkElement child;
        /// <summary>
        /// Caches the fallback element from CreateFallback between updates. It is reset whenever
        /// the parent or Source changes, because its bindings name both.
        /// </summary>
        private FrameworkElement dataTemplate;

        public string Source
        {
            get { return (string)this.GetValue(SourceProperty); }
            set { this.SetValue(SourceProperty, value); }
        }

        public FrameworkElement Child
        {
            get { return this.child; }
        }

        protected override void OnPropertyChanged(UIElementPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == TemplatedParentProperty)
            {
                // Unsubscribe from the previous parent first; otherwise that parent would keep
                // calling UpdateChild on this presenter.
                if (this.templatedParent != null)
                {
                    this.templatedParent.PropertyChanged -= this.VisualParent_PropertyChanged;
                }

                // A parent that is not a ContentControl becomes null, and UpdateChild then leaves
                // the presenter without a child.
                this.templatedParent = this.TemplatedParent as ContentControl;

                if (this.templatedParent != null)
                {
                    this.templatedParent.PropertyChanged += this.VisualParent_PropertyChanged;
                }

                this.dataTemplate = null;
                this.UpdateChild();
            }
            else if (e.Property == SourceProperty)
            {
                this.dataTemplate = null;
                this.UpdateChild();
            }
        }

        protected override Size OnMeasure(Size availableSize)
        {
            Size measuredSize = base.OnMeasure(availableSize);

            FrameworkElement child = this.child;
            // Without a measurable child, the base measurement is used unchanged.
            if ((child != null) && (child.CanMeasure()))
            {
                return LayoutUtility.MeasureSize(child, availableSize);
            }

            return measuredSize;
        }

        protected override Size OnArrange(Size availableSize)
        {
            Size arrangedSize = base.OnArrange(availableSize);

            FrameworkElement child = this.child;
            // Mirrors OnMeasure: the child's arranged size replaces the base result only when a
            // measurable child exists.
            if ((child != null) && (child.CanMeasure()))
            {
                return LayoutUtility.ArrangeSize(child, availableSize);
            }

            return arrangedSize;
        }

        /// <summary>
        /// Builds the default element: a Label whose alignment, tooltip and foreground are bound to
        /// the same-named properties of the parent. Its text is bound to the property named by
        /// Source and passed through ObjectToStringConverter. Subclasses can return a different
        /// element.
        /// </summary>
        protected virtual FrameworkElement CreateFallback(FrameworkElement templatedParent)
        {
            Label label = new Label
            {
                Margin = Thickness.Empty,
                [Label.HorizontalAlignmentProperty] = new Binding("HorizontalContentAlignment") { Source = templatedParent },
                [Label.VerticalAlignmentProperty] = new Binding("VerticalContentAlignment") { Source = templatedParent },
                [Label.TextProperty] = new Binding(this.Source) { Source = templatedParent, ValueConverter = ObjectToStringConverter.Default },
                [TooltipUtility.TooltipProperty] = new Binding("Tooltip") { Source = templatedParent },
                [FontUtility.ForegroundProperty] = new Binding("Foreground") { Source = templatedParent },
            };

            return label;
        }

        private void VisualParent_PropertyChanged(object sender, UIElementPropertyChangedEventArgs e)
        {
            // Reacts only when the changed property's name equals Source. The cached fallback is
            // kept, since its text binding already follows that property.
            if (this.Source == e.PropertyName)
            {
                this.UpdateChild();
            }
        }

        private void UpdateChild()
        {
            if (child != null)
            {
                // Detach the old child before replacing it, so no element is left with this
                // presenter as its visual parent.
                this.child.VisualParent = null;
            }

            this.child = null;

            if (this.templatedParent != null)
            {
                // Type.GetProperty(string) searches public properties and throws
                // ArgumentNullException if Source is null.
                PropertyInfo property = this.templatedParent.GetType().GetProperty(this.Source);
                if (property == null)
                {
                    throw new InvalidOperationException(string.Format("'{0}' does not have Property '{1}'.", this.templatedParent, this.Source));
                }

                // Example: a Content holding a Button makes that Button the child, while a Content
                // holding the string "OK" yields the fallback Label showing "OK".
                var child = property.GetValue(this.templatedParent) as FrameworkElement;
                if (child != null)
                {
                    this.child = child;
                }
                else
                {
                    this.child = this.EnsureDataTemplate();
                }
            }

           // The new child is attached only when there is one; with no parent the presenter stays
           // empty.
           if(this.child != null)
           {
                this.child.VisualParent = this;
           }
        }

        private FrameworkElement EnsureDataTemplate()
        {
            // UpdateChild calls this only after checking the parent, so reaching this throw means
            // it was called out of that order.
            if (this.templatedParent == null)
            {
                throw new InvalidOperationException();
            }

            if (this.dataTemplate == null)
            {
                ContentControl contentControl = this.templatedParent;
                dataTemplate = this.CreateFallback(contentControl);
            }

            return this.dataTemplate;
        }
    }
}
