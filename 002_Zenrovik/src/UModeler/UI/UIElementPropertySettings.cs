/*
 * Holds the default value and the changed, value and validate callbacks for one UIElementProperty,
 * and chains each callback to an optional Parent settings object. Settings are filled in while
 * unattached. Attach then resolves the default against the property type and locks the callbacks
 * and default, after which their setters throw InvalidOperationException. Each callback kind has
 * its own direction: Tunneling runs the parent before this object's callback, and Bubbling runs it
 * after. The generic subclass adapts the object-typed callbacks to strongly typed ones by
 * installing casting wrappers in its constructor.
 */
using Zenrovik.UModeler.UI.Controls;
using System;

namespace Zenrovik.UModeler.UI
{
    /// <summary>
    /// Represents the callback invoked from when a specified dependency property has been changed.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="oldValue">Old value of a dependency property to be changed.</param>
    /// <param name="newValue">New value of a dependency property to be changed.</param>
    public delegate void UIElementPropertyChangedCallback(UIElement element, object oldValue, object newValue);

    /// <summary>
    /// Represents the callback that is invoked whenever a override value of a dependency property was referenced.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="baseValue">Base value of a dependency property that was referenced.</param>
    /// <returns>An override value for a dependency property that was referenced.</returns>
    public delegate object UIElementPropertyValueCallback(UIElement element, object baseValue);

    /// <summary>
    /// Represents the callback that is invoked whenever a value is validated.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="value">Value of a dependency property that was referenced.</param>
    public delegate void UIElementPropertyValidateCallback(UIElement element, object value);


    /// <summary>
    /// Store settings about a specified dependency property
    /// </summary>
    public class UIElementPropertySettings
    {
        /// <summary>
        /// Null until Attach, and a non-null value here is what makes the setters below throw.
        /// </summary>
        private UIElementProperty property;

        private object defaultValue;
        private UIElementPropertyChangedCallback changedCallback;
        private UIElementPropertyValueCallback valueCallback;
        private UIElementPropertyValidateCallback validateCallback;

        /// <summary>
        /// Gets a <see cref="UIElementProperty" /> referencing this settings.
        /// </summary>
        public UIElementProperty Property
        {
            get { return property; }
        }
        /// <summary>
        /// The settings that the Invoke methods continue to when chaining, with null ending the
        /// chain.
        /// </summary>
        internal UIElementPropertySettings Parent { get; set; }

        /// <summary>
        /// Gets or sets the callback invoked from when a specified dependency property value has been changed.
        /// If this settings was referenced by a <see cref="UIElementProperty" />, it cannot be changed.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// If this settings was referenced by a <see cref="UIElementProperty" />.
        /// </exception>
        public UIElementPropertyChangedCallback ChangedCallback
        {
            get { return changedCallback; }
            set
            {
                if (property != null)
                {
                    throw new InvalidOperationException();
                }
                changedCallback = value;
            }
        }

        /// <summary>
        /// Gets or sets value indicating the direction in which <see cref="ChangedCallback" /> is invoked.
        /// </summary>
        public CallbackDirection ChangedCallbackDirection { get; set; } = CallbackDirection.Bubbling;

        /// <summary>
        /// Gets or sets the callback that is invoked whenever a override value of a specified dependency property was referenced.
        /// If this settings was referenced by a <see cref="UIElementProperty" />, it cannot be changed.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// If this settings was referenced by a <see cref="UIElementProperty" />.
        /// </exception>
        public UIElementPropertyValueCallback ValueCallback
        {
            get { return valueCallback; }
            set
            {
                if (property != null)
                {
                    throw new InvalidOperationException();
                }
                valueCallback = value;
            }
        }

        /// <summary>
        /// Gets or sets value indicating the direction in which <see cref="ValueCallback" /> is invoked.
        /// </summary>
        public CallbackDirection ValueCallbackDirection { get; set; } = CallbackDirection.Tunneling;

        /// <summary>
        /// Gets or sets the callback that is invoked whenever a value of a specified dependency property is validated.
        /// If this settings was referenced by a <see cref="UIElementProperty" />, it cannot be changed.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// If this settings was referenced by a <see cref="UIElementProperty" />.
        /// </exception>
        public UIElementPropertyValidateCallback ValidateCallback
        {
            get { return validateCallback; }
            set
            {
                if (property != null)
                {
                    throw new InvalidOperationException();
                }
                validateCallback = value;
            }
        }

        /// <summary>
        /// Gets or sets value indicating the direction in which <see cref="ValidateCallback" /> is invoked.
        /// </summary>
        public CallbackDirection ValidateCallbackDirection { get; set; } = CallbackDirection.Bubbling;

        /// <summary>
        /// DBNull.Value marks the default as not resolved yet, so until Attach runs, DefaultValue
        /// returns the raw assigned value.
        /// </summary>
        internal object ActualDefaultValue { get; set; } = DBNull.Value;

        /// <summary>
        /// Gets or sets value indicating the default value of a specified dependency property.
        /// </summary>
        public object DefaultValue
        {
            get
            {
                // After Attach this holds the resolved value, so an unset default on an int
                // property reads 0 instead of null.
                if (ActualDefaultValue is DBNull)
                {
                    return defaultValue;
                }
                return ActualDefaultValue;
            }
            set
            {
                if (property != null)
                {
                    throw new InvalidOperationException();
                }
                defaultValue = value;
            }
        }


        public UIElementPropertySettings()
        {
        }


        protected virtual void OnChangedCallback(UIElement element, object oldValue, object newValue)
        {
            // Tunneling calls the parent first and then this object's callback, and Bubbling does
            // the reverse. Any other direction skips the parent entirely.
            if (ChangedCallbackDirection == CallbackDirection.Tunneling)
            {
                Parent?.InvokeChangedCallback(element, oldValue, newValue);
            }
            ChangedCallback?.Invoke(element, oldValue, newValue);
            if (ChangedCallbackDirection == CallbackDirection.Bubbling)
            {
                Parent?.InvokeChangedCallback(element, oldValue, newValue);
            }
        }

        protected virtual object OnValueCallback(UIElement element, object baseValue)
        {
            // The value is threaded through the chain. With a parent callback mapping 5 to 10 and
            // an own callback adding 1, Tunneling turns 5 into 11, while Bubbling first makes 6
            // and passes that to the parent.
            if (ValueCallbackDirection == CallbackDirection.Tunneling)
            {
                if (Parent != null)
                    baseValue = Parent.InvokeValueCallback(element, baseValue);
            }
            // Without an own callback the incoming value passes through unchanged.
            if (ValueCallback != null)
            {
                baseValue = ValueCallback(element, baseValue);
            }
            if (ValueCallbackDirection == CallbackDirection.Bubbling)
            {
                if (Parent != null)
                    baseValue = Parent.InvokeValueCallback(element, baseValue);
            }
            return baseValue;
        }

        protected virtual void OnValidateCallback(UIElement element, object value)
        {
            // Follows the same ordering rule as the changed callback, and an exception at any
            // level stops the remaining ones.
            if (ValidateCallbackDirection == CallbackDirection.Tunneling)
            {
                Parent?.InvokeValidateCallback(element, value);
            }
            ValidateCallback?.Invoke(element, value);
            if (ValidateCallbackDirection == CallbackDirection.Bubbling)
            {
                Parent?.InvokeValidateCallback(element, value);
            }
        }



        /// <summary>
        /// Resolves ActualDefaultValue. A value type with a null default gets its zero value
        /// through Activator.CreateInstance (int gives 0, bool gives false). A default whose
        /// runtime type is not assignable, such as the string "5" for an int property, throws. A
        /// reference type keeps null.
        /// </summary>
        protected virtual void OnValidate(UIElementProperty property)
        {
            var propertyType = property.PropertyType;
            if (propertyType.IsValueType)
            {
                if (defaultValue == null)
                {
                    ActualDefaultValue = Activator.CreateInstance(propertyType);
                }
                else
                {
                    if (!propertyType.IsAssignableFrom(defaultValue.GetType()))
                    {
                        throw new InvalidOperationException(string.Format("'{0}' cannot be used for type '{1}'.", defaultValue, propertyType));
                    }
                    ActualDefaultValue = defaultValue;
                }
            }
            else
            {
                if (defaultValue != null)
                {
                    if (!propertyType.IsAssignableFrom(defaultValue.GetType()))
                    {
                        throw new InvalidOperationException(string.Format("'{0}' cannot be used for type '{1}'.", defaultValue, propertyType));
                    }
                }
                ActualDefaultValue = defaultValue;
            }
        }

        /// <summary>
        /// Validation comes before storing the property, so a throwing OnValidate leaves these
        /// settings unattached and still editable.
        /// </summary>
        internal void Attach(UIElementProperty property)
        {
            OnValidate(property);
            this.property = property;
        }


        internal void InvokeChangedCallback(UIElement element, object oldValue, object newValue)
        {
            OnChangedCallback(element, oldValue, newValue);
        }

        internal object InvokeValueCallback(UIElement element, object baseValue)
        {
            return OnValueCallback(element, baseValue);
        }

        /// <summary>
        /// Runs the property's own Validate before the callbacks, and any exception is rethrown as
        /// InvalidOperationException naming the value (null printed as "null") and the property.
        /// Parents are reached through this same method, so a failing parent is checked against its
        /// own property and wrapped once more at each level.
        /// </summary>
        internal void InvokeValidateCallback(UIElement element, object value)
        {
            try
            {
                property.Validate(value, element);
                OnValidateCallback(element, value);
            }
            catch (Exception e)
            {
                throw new InvalidOperationException(string.Format("Value '{0}' is not available for Property '{1}'.",
                    value ?? "null",
                    property), e);
            }
        }


        /// <summary>
        /// Rejects only null, so an empty string passes.
        /// </summary>
        public static readonly UIElementPropertyValidateCallback StringValidation = (element, value) =>
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
        };
    }


    /// <summary>
    /// The constructor stores adapters into the base callbacks while still unattached, and those
    /// adapters read the typed properties below on every call.
    /// </summary>
    public class UIElementPropertySettings<ElementType, PropertyType> : UIElementPropertySettings
        where ElementType : UIElement
    {
        public UIElementPropertySettings()
            : base()
        {
            base.ChangedCallback = Base_ChangedCallback;
            base.ValidateCallback = Base_ValidateCallback;
            base.ValueCallback = Base_ValueCallback;
        }

        /// <summary>
        /// These hide the base properties and have no attached check, so assigning them after
        /// Attach still changes behaviour through the adapters.
        /// </summary>
        public new UIElementPropertyChangedCallback<ElementType, PropertyType> ChangedCallback { get; set; }

        public new UIElementPropertyValidateCallback<ElementType, PropertyType> ValidateCallback { get; set; }

        public new UIElementPropertyValueCallback<ElementType, PropertyType> ValueCallback { get; set; }

        public new PropertyType DefaultValue
        {
            // Unboxes through the base getter, so it reflects the resolved default after Attach.
            // The setter goes through the base and throws once attached.
            get { return (PropertyType)base.DefaultValue; }
            set { base.DefaultValue = value; }
        }


        private void Base_ChangedCallback(UIElement element, object oldValue, object newValue)
        {
            // The casts throw if the element or values are not of the declared types.
            ChangedCallback?.Invoke((ElementType)element, (PropertyType)oldValue, (PropertyType)newValue);
        }

        private void Base_ValidateCallback(UIElement element, object value)
        {
            ValidateCallback?.Invoke((ElementType)element, (PropertyType)value);
        }

        private object Base_ValueCallback(UIElement element, object baseValue)
        {
            if (ValueCallback != null)
            {
                // Without a typed callback the base value is returned unchanged, matching the base
                // behaviour.
                return ValueCallback((ElementType)element, (PropertyType)baseValue);
            }
            return baseValue;
        }


        /// <summary>
        /// Typed counterpart of the base StringValidation, which likewise rejects only null.
        /// </summary>
        public static readonly new UIElementPropertyValidateCallback<ElementType, PropertyType> StringValidation
            = (element, value) =>
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
            };
    }
}
