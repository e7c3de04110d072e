/*
 * Holds the values a UI property can get from different sources and picks the one an element
 * currently shows. DBNull.Value marks an unset slot, so null remains a real value. GetCurrentValue
 * checks the sources in a fixed order: a directly set Value, then CoreValue, then the most
 * recently added setter. Bindings and value providers found there are evaluated against the given
 * element. HasValue looks at the same three sources without evaluating anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenrovik.UModeler.UI.Controls;
using Zenrovik.UModeler.UI.Data;

namespace Zenrovik.UModeler.UI
{
    /// <summary>
    /// Property data
    /// </summary>
    class PropertyData
    {
        /// <summary>
        /// Gets or sets the final value.
        /// </summary>
        /// <value>
        /// The final value.
        /// </value>
        public object FinalValue { get; set; } = DBNull.Value;

        /// <summary>
        /// Gets or sets the original value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public object Value { get; set; } = DBNull.Value;

        /// <summary>
        /// Gets or sets the current value.
        /// </summary>
        /// <value>
        /// The current value.
        /// </value>
        public object CurrentValue { get; set; } = DBNull.Value;

        /// <summary>
        /// Gets or sets the core value.
        /// </summary>
        /// <value>
        /// The core value.
        /// </value>
        public object CoreValue { get; set; } = DBNull.Value;

        /// <summary>
        /// Gets the setter list.
        /// </summary>
        /// <value>
        /// The setter list.
        /// </value>
        public List<UIElementPropertySetter> SetterList { get; } = new List<UIElementPropertySetter>();

        /// <summary>
        /// Determines whether this instance has value.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance has value; otherwise, <c>false</c>.
        /// </returns>
        public bool HasValue()
        {
            // Sources are checked in the same order as GetCurrentValue. A null Value counts as
            // set, because only DBNull means unset.
            if (!(this.Value is DBNull))
            {
                return true;
            }

            if (!(this.CoreValue is DBNull))
            {
                return true;
            }

            // A setter counts even if its binding would resolve to DBNull. HasValue can therefore
            // be true while GetCurrentValue returns DBNull.
            if (this.SetterList != null && this.SetterList.Any())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the current value.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The current value</returns>
        public object GetCurrentValue(UIElement element)
        {
            // A directly set Value overrides CoreValue and every setter, without evaluation.
            if (!(this.Value is DBNull))
            {
                return this.Value;
            }

            if (!(this.CoreValue is DBNull))
            {
                // If this binding resolves to DBNull, execution falls through to the final DBNull
                // return. The setter list is not consulted, because it sits in the else branch.
                if (this.CoreValue is BindingBase binding)
                {
                    var value = binding.GetValueInternal(element);
                    if (!(value is DBNull))
                    {
                        return value;
                    }
                }
                else if (this.CoreValue is IValueProvider provider)
                {
                    // A provider's result is returned as it is, even when it is DBNull.
                    return provider.GetValue(element);
                }
                else
                {
                    // Any other CoreValue, null included, is the displayed value itself.
                    return this.CoreValue;
                }
            }
            else if (this.SetterList != null && this.SetterList.Any())
            {
                // The last added setter wins: with setters carrying 1 and then 2, the result is 2.
                // Earlier setters are never read.
                var setter = this.SetterList.Last();
                if (setter.Value is BindingBase valueBinding)
                {
                    var value = valueBinding.GetValueInternal(element);
                    if (!(value is DBNull))
                    {
                        return value;
                    }
                }
                else if (setter.Value is IValueProvider provider)
                {
                    return provider.GetValue(element);
                }
                else
                {
                    return setter.Value;
                }
            }

            // When nothing is set, or a binding produced DBNull, the caller gets DBNull.Value
            // rather than null.
            return DBNull.Value;
        }
    }
}
