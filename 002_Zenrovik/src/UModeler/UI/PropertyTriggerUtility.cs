/*
 * Helpers shared by property triggers and conditions. GetTargetElement resolves which element a
 * condition observes. ValidateType and ValidateValue check a property against an element type and
 * a value. Validate checks that a target object fits its PropertyTarget mode.
 */
using System;

namespace Zenrovik.UModeler.UI
{
    internal static class PropertyTriggerUtility
    {
        /// <summary>
        /// TemplatedParent returns the element's templated parent and throws when there is none.
        /// Ancestor returns the nearest visual ancestor whose type is assignable to target, and
        /// throws when none is found. Any other mode returns the element itself.
        /// </summary>
        public static FrameworkElement GetTargetElement(FrameworkElement frameworkElement, object target, PropertyTarget targetType)
        {
            switch (targetType)
            {
                case PropertyTarget.TemplatedParent:
                    if (frameworkElement.TemplatedParent == null)
                    {
                        throw new InvalidOperationException(string.Format("'{0}' does not have a templated parent.", frameworkElement));
                    }
                    return frameworkElement.TemplatedParent;
                case PropertyTarget.Ancestor:
                    // Relies on Validate having already ensured that target is a Type derived from
                    // FrameworkElement; otherwise ancestorType is null here.
                    var ancestorType = target as Type;
                    // The walk starts at the visual parent, so the element itself never counts as
                    // its own ancestor.
                    for (FrameworkElement tempElement = frameworkElement.VisualParent; tempElement != null; tempElement = tempElement.VisualParent)
                    {
                        if (ancestorType.IsAssignableFrom(tempElement.GetType()))
                        {
                            return tempElement;
                        }
                    }
                    throw new InvalidOperationException(string.Format("'{0}' has no ancestors of type '{1}'.", frameworkElement, ancestorType));
                default:
                    return frameworkElement;
            }
        }

        public static void ValidateType(UIElementProperty property, Type elementType, object owner)
        {
            if (property.ElementType.IsAssignableFrom(elementType) == false)
            {
                throw new ArgumentException(string.Format("In Property '{0}', Argument '{1}' must be a type derived from '{2}'.", property, elementType, property.ElementType), "elementType");
            }
        }

        /// <summary>
        /// Throws for a null property and for FrameworkElement.StyleProperty, which owner may not
        /// set. It also throws when property.Verify rejects the value.
        /// </summary>
        public static void ValidateValue(UIElementProperty property, object value, object owner)
        {
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }

            if (property == FrameworkElement.StyleProperty)
            {
                throw new ArgumentException(string.Format("'{0}' 은(는) '{1}' 에 사용할 수 없습니다.", FrameworkElement.StyleProperty.FullName, owner.GetType()), "property");
            }

            if (property.Verify(value) == false)
            {
                throw new ArgumentException(string.Format("Value '{0}' is not available for Property '{1}'.", value, property.FullName), "value");
            }
        }

        /// <summary>
        /// For None and TemplatedParent, target may be null or a FrameworkElement. For Ancestor,
        /// target must be a non-null Type assignable to FrameworkElement. Any other mode passes
        /// without a check.
        /// </summary>
        public static void Validate(object target, PropertyTarget targetType)
        {
            switch (targetType)
            {
                case PropertyTarget.None:
                    {
                        if (target != null && !(target is FrameworkElement))
                        {
                            throw new InvalidOperationException(string.Format("'{0}' 의 '{1}' 의 값이 '{2}' 일때 '{3}' 의 값이 null 이거나 '{4}' 형식 이여야만 합니다.", "PropertyCondition", "targetType", PropertyTarget.None, "target", "FrameworkElement"));
                        }
                    }
                    break;
                case PropertyTarget.TemplatedParent:
                    {
                        if (target != null && !(target is FrameworkElement))
                        {
                            throw new InvalidOperationException(string.Format("'{0}' 의 '{1}' 의 값이 '{2}' 일때 '{3}' 의 값은 'null' 이여야만 합니다.", "PropertyCondition", "targetType", PropertyTarget.None, "target"));
                        }
                    }
                    break;
                case PropertyTarget.Ancestor:
                    {
                        if (target == null || !(target is System.Type) || typeof(FrameworkElement).IsAssignableFrom(target as Type) == false)
                        {
                            throw new InvalidOperationException(string.Format("'{0}' 의 '{1}' 의 값이 '{2}' 일때 '{3}' 의 값은 '{4}' 에서 상속된 타입 이여야만 합니다.", "PropertyCondition", "targetType", PropertyTarget.Ancestor, "target", typeof(FrameworkElement)));
                        }
                    }
                    break;
            }
        }
    }
}
