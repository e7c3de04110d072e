namespace Zenrovik.UModeler.UI
{
    public delegate void UIElementPropertyChangedCallback(UIElement element, object oldValue, object newValue);
    public delegate void UIElementPropertyChangedCallback<ElementType, PropertyType>
        (ElementType element, PropertyType oldValue, PropertyType newValue)
        where ElementType : UIElement;

    public delegate void UIElementPropertyValidateCallback(UIElement element, object value);
    public delegate void UIElementPropertyValidateCallback<ElementType, PropertyType>(ElementType element, PropertyType value)
        where ElementType : UIElement;

    public delegate object UIElementPropertyValueCallback(UIElement element, object baseValue);
    public delegate PropertyType UIElementPropertyValueCallback<ElementType, PropertyType>(ElementType element, PropertyType baseValue)
        where ElementType : UIElement;
}
