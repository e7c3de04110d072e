/*
 * Delegates generic over a UIElement-derived element and a value type: one receives old and new
 * values, one a single value, and one returns a value computed from a base value.
 */
namespace Zenrovik.UModeler.UI
{
    public delegate void UIElementPropertyChangedCallback<ElementType, PropertyType>
        (ElementType element, PropertyType oldValue, PropertyType newValue)
        where ElementType : UIElement;

    public delegate void UIElementPropertyValidateCallback<ElementType, PropertyType>(ElementType element, PropertyType value)
        where ElementType : UIElement;

    public delegate PropertyType UIElementPropertyValueCallback<ElementType, PropertyType>(ElementType element, PropertyType baseValue)
        where ElementType : UIElement;
}
