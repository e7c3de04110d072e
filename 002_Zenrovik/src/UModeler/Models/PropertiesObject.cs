/*
 * Wraps an INotifyPropertyChanged object or a static type and drives how its properties are set.
 * SetField first lets validation attributes from the type and its bases correct the value, then
 * runs validate handlers, changing handlers with the old value, the assignment, changed handlers,
 * and finally the PropertyChanged event. The constructor builds the scope-affection,
 * dependency-event and dependency-property collections, handing each one a callback on this
 * object. Initialize must follow to refresh dependencies and run initializers, and Dispose tears
 * all of them down. Once disposed, SetField calls return without doing anything.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Zenrovik.UModeler.Models
{
    public sealed class PropertiesObject : IDisposable
    {
        private readonly ScopeAffectionCollection scopeAffections;
        private readonly DependencyEventCollection dependencyEvents;
        private readonly DependencyPropertyCollection dependencyProperties;

        private readonly PropertyInstance instance;
        /// <summary>
        /// Holds the disposable returned by InitializeAttributeCollection.Invoke; Dispose releases
        /// it before the collections.
        /// </summary>
        private IDisposable initializer;
        private bool isDisposed = false;

        /// <summary>
        /// Static cache shared by all instances. CorrectValue indexes it directly, so a type and
        /// all its bases must be added before any SetField call.
        /// </summary>
        private static readonly Dictionary<Type, ValidationAttributeCollection> validationAttributesByType = new Dictionary<Type, ValidationAttributeCollection>();

        public PropertiesObject(INotifyPropertyChanged obj) : this(new PropertyInstance(obj))
        {
        }

        public PropertiesObject(Type staticType) : this(new PropertyInstance(staticType))
        {
        }

        private PropertiesObject(PropertyInstance instance)
        {
            this.instance = instance ?? throw new ArgumentNullException(nameof(instance));

            Type type = this.instance.Type;

            // Must run before any SetField call; CorrectValue would otherwise hit a missing
            // dictionary key for this type or a base.
            CollectValidationAttributesAll(type);
            scopeAffections = new ScopeAffectionCollection(type, this.instance, InvokeScopeAffectionAction);
            dependencyEvents = new DependencyEventCollection(type, this.instance, InvokeEventAction);
            dependencyProperties = new DependencyPropertyCollection(type, this.instance, InvokePropertyAction);
        }

        /// <summary>
        /// Dependency properties are refreshed before dependency events, and initializer methods
        /// run last.
        /// </summary>
        public void Initialize()
        {
            dependencyProperties.Initialize();
            dependencyEvents.Initialize();

            initializer = InitializeAttributeCollection.Invoke(instance);
        }

        public void Dispose()
        {
            // A second Dispose is a no-op.
            if (isDisposed)
            {
                return;
            }

            initializer?.Dispose();
            initializer = null;

            this.scopeAffections.Dispose();
            this.dependencyEvents.Dispose();
            this.dependencyProperties.Dispose();

            isDisposed = true;
        }

        public event Action<string> PropertyChanged;

        /// <summary>
        /// Static event, so every PropertiesObject raises its scope affections through this one
        /// event.
        /// </summary>
        internal static event Action<ScopeAffectionInfo> ScopeUpdated;

        /// <summary>
        /// When false, PropertyChanged and dependency-driven method calls are suppressed. SetField
        /// still corrects, validates and assigns, and scope affections from scopeAffections still
        /// raise ScopeUpdated.
        /// </summary>
        public bool IsEnabled { get; set; } = true;

        private void InvokeScopeAffectionAction(ScopeAffectionInfo scopeAffection)
        {
            ScopeUpdated?.Invoke(scopeAffection);
        }

        /// <summary>
        /// Property members raise PropertyChanged with their name, methods are invoked on the
        /// instance, and any other member kind throws NotImplementedException.
        /// </summary>
        private void InvokePropertyAction(MemberInfo memberInfo)
        {
            if (IsEnabled)
            {
                if (memberInfo is PropertyInfo propertyInfo)
                {
                    PropertyChanged?.Invoke(propertyInfo.Name);
                }
                else if (memberInfo is MethodInfo behaviorMethod)
                {
                    instance.Invoke(behaviorMethod);
                }
                else
                {
                    throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// Parameterless methods are called without the event's arguments. After a method runs,
        /// each ScopeAffectionAttribute on it is copied into a ScopeAffectionInfo and raised
        /// through ScopeUpdated.
        /// </summary>
        private void InvokeEventAction(MemberInfo memberInfo, object[] arguments)
        {
            if (IsEnabled)
            {
                if (memberInfo is PropertyInfo propertyInfo)
                {
                    PropertyChanged?.Invoke(propertyInfo.Name);
                }
                else if (memberInfo is MethodInfo methodInfo)
                {
                    if (methodInfo.GetParameters().Length == 0)
                    {
                        instance.Invoke(methodInfo);
                    }
                    else
                    {
                        instance.Invoke(methodInfo, arguments);
                    }

                    foreach (ScopeAffectionAttribute affection in Attribute.GetCustomAttributes(methodInfo, typeof(ScopeAffectionAttribute)) as ScopeAffectionAttribute[])
                    {
                        ScopeAffectionInfo scopeAffection = new ScopeAffectionInfo()
                        {
                            Scope = affection.Scope,
                            IsLazy = affection.IsLazy,
                            AdditionalCount = affection.AdditionalCount
                        };
                        InvokeScopeAffectionAction(scopeAffection);
                    }
                }
                else
                {
                    throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// Walks from the instance's type up through Parent, so derived-type handlers run before
        /// base-type handlers.
        /// </summary>
        private void InvokePropertyValidateMethod<T>(T value, string propertyName)
        {
            OnPropertyValidateAttributeCollection attributes = OnPropertyValidateAttributeCollection.Get(instance.Type);
            while (attributes != null)
            {
                try
                {
                    attributes.Invoke(instance, value, propertyName);
                }
                catch (TargetInvocationException e)
                {
                    // Rethrows the handler's own exception instead of the reflection wrapper, so
                    // SetField's caller sees it and the assignment never happens.
                    throw e.InnerException ?? e;
                }
                
                attributes = attributes.Parent as OnPropertyValidateAttributeCollection;
            }
        }
        /// <summary>
        /// Receives the old field value (see SetField). Exceptions from Invoke propagate as thrown,
        /// without the unwrapping done for validation.
        /// </summary>
        private void InvokePropertyChangingMethod<T>(T value, string propertyName)
        {
            OnPropertyChangingAttributeCollection attributes = OnPropertyChangingAttributeCollection.Get(instance.Type);
            while (attributes != null)
            {
                attributes.Invoke(instance, value, propertyName);
                attributes = attributes.Parent as OnPropertyChangingAttributeCollection;
            }
        }
        private void InvokePropertyChangedMethod<T>(T value, string propertyName)
        {
            OnPropertyChangedAttributeCollection attributes = OnPropertyChangedAttributeCollection.Get(instance.Type);
            while (attributes != null)
            {
                attributes.Invoke(instance, value, propertyName);
                attributes = attributes.Parent as OnPropertyChangedAttributeCollection;
            }
        }

        /// <summary>
        /// propertyName must be passed explicitly here. After Dispose the call returns before the
        /// null check, so null raises no exception then.
        /// </summary>
        public void SetStringField(ref string field, string value, string propertyName)
        {
            if (isDisposed)
            {
                return;
            }
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            SetField(ref field, value, propertyName);
        }
        /// <summary>
        /// CallerMemberName fills propertyName with the calling member's name, for example "Name"
        /// when called from the Name setter.
        /// </summary>
        public void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            SetField(ref field, value, propertyName, false);
        }
        public void SetField<T>(ref T field, T value, string propertyName, bool force)
        {
            if (isDisposed)
            {
                return;
            }

            // CorrectValue always runs first, and a correction counts as a change by itself. If a
            // field holds 5 and an attribute corrects 12 to 5, CorrectValue returns true, so every
            // handler runs and PropertyChanged fires even though the field stays 5. Otherwise
            // force or a plain inequality decides.
            if (CorrectValue(propertyName, ref value) || force || !object.Equals(field, value))
            {
                // 1. On Validate
                InvokePropertyValidateMethod(value, propertyName);

                // 2. On Changing
                InvokePropertyChangingMethod(field, propertyName);

                // 3. Set Value
                field = value;

                // 4. On Changed
                InvokePropertyChangedMethod(field, propertyName);

                // 5. Event
                InvokePropertyChangedEvent(propertyName);
            }
        }

        /// <summary>
        /// Stops at the first type whose attributes changed the value, so base-type attributes do
        /// not run once a derived type has corrected it; returns false when no type changed it.
        /// </summary>
        private bool CorrectValue<T>(string propertyName, ref T value)
        {
            for (Type type = instance.Type; type != null; type = type.BaseType)
            {
                if (validationAttributesByType[type].CorrectValue(instance, propertyName, ref value))
                {
                    return true;
                }
            }

            return false;
        }
        private void InvokePropertyChangedEvent(string propertyName)
        {
            if (IsEnabled)
            {
                PropertyChanged?.Invoke(propertyName);
            }
        }

        /// <summary>
        /// Stops at the first type already cached, because its base types were added in the same
        /// walk.
        /// </summary>
        private static void CollectValidationAttributesAll(Type type)
        {
            while (type != null && !validationAttributesByType.ContainsKey(type))
            {
                validationAttributesByType.Add(type, new ValidationAttributeCollection(type));

                type = type.BaseType;
            }
        }
    }
}
