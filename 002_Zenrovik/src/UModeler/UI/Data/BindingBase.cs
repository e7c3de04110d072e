/*
 * The base of the bindings that a UIElementProperty can take as its value: it names where the
 * data comes from (an instance, the element itself, an ancestor type, the templated parent or a
 * static class) and how it flows. The element attaches a binding when it is set and detaches it
 * when it is replaced, and reads the bound value through it.
 */
namespace Zenrovik.UModeler.UI.Data
{
    public abstract class BindingBase
    {
        public object Source { get; set; }

        public SourceType SourceType { get; set; }

        public abstract BindingMode Mode { get; }

        internal void Attach(UIElement element, UIElementProperty property)
        {
            this.OnAttach(element, property);
        }

        internal void Detach(UIElement element)
        {
            this.OnDetach(element);
        }

        internal object GetValueInternal(UIElement element)
        {
            return this.OnGetValue(element);
        }

        protected abstract void OnAttach(UIElement element, UIElementProperty property);

        protected abstract void OnDetach(UIElement element);

        protected abstract object OnGetValue(UIElement element);
    }
}
