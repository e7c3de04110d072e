/*
 * Describes reflected properties for binding between model classes and UI controls, building on
 * System.ComponentModel.PropertyDescriptor. The static constructor runs Initialize, which scans
 * StartupAssemblies once to map property types to descriptor classes and to register type
 * converters with TypeDescriptor. CreateDescriptor then picks a descriptor class for a
 * PropertyInfo and instantiates it, and the constructor reads the property's attribute into a key,
 * a default value and display data. Get, set and reset unwrap a UMPropertyContext or use a null
 * target for static classes, and writes raise the value-changed event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

using Zenrovik.UModeler.Loggings;

namespace Zenrovik.UModeler.Models
{
    /// <summary>
    /// Placed on a UMPropertyDescriptor subclass. InitializePropertyDescriptors uses Type as the
    /// lookup key and the decorated subclass as the descriptor created for properties of that type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class UMPropertyDescriptorAttribute : Attribute
    {
        public UMPropertyDescriptorAttribute(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            this.Type = type ?? throw new ArgumentNullException();
        }

        /// <summary>
        /// <see cref="UMPropertyDescriptor"/>를 상속하는 사용자 Descriptor 타입을 나타냅니다.
        /// </summary>
        public Type Type { get; }
    }

    /// <summary>
    /// <see cref="UMPropertyAttribute"/>와 함께 지정된 Property를 UMap과 연동하는데 필요한 다양한 정보를 보유합니다.
    /// 
    /// 또한 Property 타입과 UI 컨트롤간 바인딩에 필요한 타입 변환을 구현합니다.
    /// </summary>
    public class UMPropertyDescriptor : PropertyDescriptor
    {
        /// <summary>
        /// Maps a property type, or one of its base types or interfaces, to the descriptor class
        /// used for it; filled only by InitializePropertyDescriptors.
        /// </summary>
        private static readonly Dictionary<Type, Type> descriptoprTypeByType = new Dictionary<Type, Type>();
        private static bool isInitialized;

        private readonly UMPropertyAttribute attribute;
        private readonly PropertyInfo propertyInfo;

        static UMPropertyDescriptor()
        {
            Initialize();
        }

        /// <summary>
        /// The base PropertyDescriptor receives every custom attribute of the property, so
        /// attribute queries on the descriptor see them.
        /// </summary>
        protected UMPropertyDescriptor(PropertyInfo propertyInfo)
            : base(propertyInfo.GetName(), GetCustomAttributes(propertyInfo).ToArray())
        {
            this.attribute = propertyInfo.GetPropertyAttribute();
            this.propertyInfo = propertyInfo;

            // 일반 정보
            this.ContextName = propertyInfo.DeclaringType.GetContextName();
            this.DisplayName = propertyInfo.GetDisplayName();
            this.Comment = propertyInfo.GetComment();
            // A missing dependency list becomes an empty array, so callers can iterate without a
            // null check.
            this.Dependencies = this.attribute.DepenencyProperties ?? new string[0];
            this.Order = this.attribute.Order;
            this.Category = propertyInfo.GetCategory();
            this.ShortcutID = propertyInfo.GetShortcutID();
            // Runs only after attribute and propertyInfo are assigned, since GetDefaultValue reads
            // the attribute and uses PropertyType and Converter, both of which come from
            // propertyInfo.
            this.DefaultValue = this.GetDefaultValue();
            this.ComponentType = propertyInfo.DeclaringType;
            // An empty attribute Key falls back to ContextName.Category.Name, which relies on
            // ContextName and Category being set above. For example, context "Mesh", category
            // "Edit" and name "Size" give "Mesh.Edit.Size". ToString and GetHashCode both use this
            // Key.
            this.Key = this.attribute.Key != string.Empty ? this.attribute.Key : string.Format("{0}.{1}.{2}", this.ContextName, this.Category, this.Name);
            this.IsLazy = this.attribute.IsLazy;
            this.OtherKey = this.attribute.OtherKey;
        }

        /// <summary>
        /// 지정한 Type에 대한 Converter를 가져옵니다.
        /// </summary>
        /// <returns><see cref="TypeConverter"/> 객체를 지정한</returns>
        public static TypeConverter GetConverter(Type type)
        {
            return TypeDescriptor.GetConverter(type);
        }

        public override string ToString()
        {
            return this.Key;
        }

        public override int GetHashCode()
        {
            return this.Key.GetHashCode();
        }

        public static UMPropertyDescriptor CreateDescriptor(PropertyInfo propertyInfo)
        {
            var propertyType = propertyInfo.PropertyType;

            // A descriptor type declared on the property itself takes precedence; otherwise the
            // type map is searched through base types and interfaces.
            var descriptorType = propertyInfo.GetDescriptorType() ?? GetDescriptorType(propertyType);
            if (descriptorType == null)
            {
                throw new ArgumentException($"Type '{propertyInfo.PropertyType}' of Property '{propertyInfo.DeclaringType.FullName}.{propertyInfo.Name}' is an unsupported type.", nameof(propertyInfo));
            }
            if (descriptorType is null)
            {
                descriptorType = descriptoprTypeByType[propertyType];
            }

            // Activator calls a public constructor that takes the PropertyInfo, so every
            // descriptor class in the map needs one; the protected base constructor alone is not
            // enough.
            return Activator.CreateInstance(descriptorType, propertyInfo) as UMPropertyDescriptor;
        }

        public override object GetValue(object component)
        {
            // A static class has no target object, so reflection gets null; otherwise a
            // UMPropertyContext is unwrapped to the object it holds, and any other component is
            // used directly.
            if (UMUtility.IsStaticClass(this.ComponentType))
            {
                return this.propertyInfo.GetValue(null);
            }

            var context = component as UMPropertyContext;
            if (context != null)
            {
                return this.propertyInfo.GetValue(context.Instance);
            }

            return this.propertyInfo.GetValue(component);
        }

        public override void SetValue(object component, object value)
        {
            if (UMUtility.IsStaticClass(this.ComponentType))
            {
                this.propertyInfo.SetValue(null, value);
            }
            else
            {
                var context = component as UMPropertyContext;
                if (context != null)
                {
                    this.propertyInfo.SetValue(context.Instance, value);
                }
                else
                {
                    this.propertyInfo.SetValue(component, value);
                }
            }

            // The change event receives the component as passed in, that is, the context rather
            // than the unwrapped object.
            this.OnValueChanged(component, new PropertyChangedEventArgs(this.Name));
        }

        public override bool CanResetValue(object component)
        {
            // DBNull marks a property with no default value, and only such properties cannot be
            // reset.
            return !(this.DefaultValue is DBNull);
        }

        public override void ResetValue(object component)
        {
            var defaultValue = this.DefaultValue;
            if (UMUtility.IsStaticClass(this.ComponentType))
            {
                this.propertyInfo.SetValue(null, defaultValue);
            }
            else
            {
                var context = component as UMPropertyContext;
                if (context != null)
                {
                    this.propertyInfo.SetValue(context.Instance, defaultValue);
                }
                else
                {
                    this.propertyInfo.SetValue(component, defaultValue);
                }
            }

            this.OnValueChanged(component, new PropertyChangedEventArgs(this.Name));
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }

        public override PropertyDescriptorCollection GetChildProperties(object instance, Attribute[] filter)
        {
            // Only types marked Serializable get a child descriptor for each public instance
            // property; any other value falls back to the base behavior.
            if (instance != null && Attribute.GetCustomAttribute(instance.GetType(), typeof(SerializableAttribute)) is SerializableAttribute)
            {
                var instanceType = instance.GetType();
                var descriptors = new List<PropertyDescriptor>(instanceType.GetProperties().Length);
                foreach (var item in instanceType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                {
                    var descriptor = new InternalChildPropertyDescriptor(item);
                    descriptors.Add(descriptor);
                }

                return new PropertyDescriptorCollection(descriptors.ToArray());
            }
            else
            {
                return base.GetChildProperties(instance, filter);
            }
        }

        /// <summary>
        /// 직렬화를 위해 변환합니다.
        /// </summary>
        /// <param name="value">변환할 Property 값</param>
        /// <returns>직렬화가 가능한 값</returns>
        public virtual object ConvertToSerialization(object value)
        {
            // Conversion happens only when a subclass overrides SerializationType. The Converter
            // for PropertyType then converts to that type with no context and no culture.
            if (this.PropertyType != this.SerializationType)
            {
                return this.Converter.ConvertTo(null, null, value, this.SerializationType);
            }

            return value;
        }

        /// <summary>
        /// 역직렬화를 위해 변환합니다.
        /// </summary>
        /// <param name="value">변환할 Property 값</param>
        /// <returns>Property 클래스가 수용하는 형식의 값</returns>
        public virtual object ConvertFromSerialization(object value)
        {
            if (this.PropertyType != this.SerializationType)
            {
                return this.Converter.ConvertFrom(null, null, value);
            }

            return value;
        }

        public override string DisplayName { get; }
        public string ContextName { get; }

        public string Key { get; }

        public string OtherKey { get; }

        public string Comment { get; }

        public string ShortcutID { get; }

        public string PropertyName => this.propertyInfo.Name;

        public override Type PropertyType => this.propertyInfo.PropertyType;

        public virtual Type SerializationType => this.propertyInfo.PropertyType;

        /// <summary>
        /// Fetched from TypeDescriptor on every access, so converters registered by
        /// InitializeTypeConverters take effect here.
        /// </summary>
        public override TypeConverter Converter => UMPropertyDescriptor.GetConverter(this.PropertyType);

        public string[] Dependencies { get; }

        public int Order { get; }

        public override string Category { get; }

        public virtual object DefaultValue { get; }

        public override Type ComponentType { get; }

        public override bool IsReadOnly => false;

        public override bool SupportsChangeEvents => true;

        public virtual bool IsLazy { get; }

        /// <summary>
        /// A C# static class is both abstract and sealed in metadata, which is what this checks.
        /// </summary>
        public bool IsStatic => this.ComponentType.IsAbstract && this.ComponentType.IsSealed;

        internal static void Initialize()
        {
            // The flag turns later calls into no-ops once the static constructor has run this.
            if (!isInitialized)
            {
                InitializePropertyDescriptors();
                InitializeTypeConverters();

                isInitialized = true;
            }
        }

        /// <summary>
        /// Raises the value-changed event without writing, for changes made outside SetValue.
        /// </summary>
        internal void InvokeValueChanged(object component)
        {
            base.OnValueChanged(component, new PropertyChangedEventArgs(this.Name));
        }

        internal void Validate()
        {
            // A null default is rejected only for value types; a DBNull default skips every check
            // as "no default".
            if (this.DefaultValue == null)
            {
                if (this.PropertyType.IsValueType)
                {
                    throw new InvalidOperationException("'null' is not available for Property '" + this.propertyInfo.DeclaringType.FullName + "." + this.propertyInfo.Name + "', because Property is ValueType.");
                }
            }
            else
            {
                if (this.DefaultValue != DBNull.Value)
                {
                    // GetDefaultValue returns the raw attribute value when the converter cannot
                    // take it. A default whose type differs from PropertyType, and which Converter
                    // cannot convert from, therefore fails here.
                    if (this.DefaultValue.GetType() != this.PropertyType)
                    {
                        if (this.Converter.CanConvertFrom(this.DefaultValue.GetType()) == false)
                        {
                            throw new InvalidOperationException(string.Format("The default value '{0}' of Property '{1}.{2}' cannot be converted to Type '{3}'.", this.DefaultValue, propertyInfo.DeclaringType.FullName, this.propertyInfo.Name, this.PropertyType));
                        }
                    }
                }
            }

            // Hook for subclasses to add their own checks after the common ones pass.
            this.OnValidate();
        }

        protected virtual void OnValidate()
        {
        }

        private static void InitializePropertyDescriptors()
        {
            // The query is lazy and only runs in the foreach below, after the built-in entries are
            // added. It picks only subclasses that carry UMPropertyDescriptorAttribute directly,
            // since inherit is false.
            var propertyDescritors = from a in from assembly in StartupAssemblies.Items
                                                  from type in assembly.GetTypes()
                                                  select new
                                                  {
                                                      assembly = assembly,
                                                      type = type,
                                                  }
                                     where a.type.IsSubclassOf(typeof(UMPropertyDescriptor))
                                     let attribute = Attribute.GetCustomAttribute(a.type, typeof(UMPropertyDescriptorAttribute), false) as UMPropertyDescriptorAttribute
                                     where attribute != null
                                     select new
                                     {
                                         Type = a.type,
                                         DescriptorType = attribute.Type,
                                     };

            // built-in descriptors
            descriptoprTypeByType.Add(typeof(bool), typeof(UMPropertyDescriptorInternal));
            descriptoprTypeByType.Add(typeof(float), typeof(UMPropertyDescriptorInternal));
            descriptoprTypeByType.Add(typeof(int), typeof(UMPropertyDescriptorInternal));
            descriptoprTypeByType.Add(typeof(string), typeof(UMPropertyDescriptorInternal));

            // user defined descriptors
            foreach (var item in propertyDescritors)
            {
                // Dictionary.Add throws ArgumentException on a duplicate key. Two descriptors
                // claiming the same type, or one claiming bool, float, int or string, therefore
                // stop initialization.
                descriptoprTypeByType.Add(item.DescriptorType, item.Type);
            }
        }

        private static void InitializeTypeConverters()
        {
            var converterTypes = from a in from assembly in StartupAssemblies.Items
                                           from type in assembly.GetTypes()
                                           select new
                                           {
                                               assembly = assembly,
                                               type = type,
                                           }
                                 where a.type.IsSubclassOf(typeof(TypeConverter))
                                 let attribute = Attribute.GetCustomAttribute(a.type, typeof(UMPropertyTypeConverterAttribute)) as UMPropertyTypeConverterAttribute
                                 where attribute != null
                                 select new
                                 {
                                     Type = a.type,
                                     ConverterType = attribute.Type,
                                 };
            foreach (var item in converterTypes)
            {
                // Adding a TypeConverterAttribute at runtime makes TypeDescriptor.GetConverter for
                // ConverterType return the decorated converter class, which the Converter property
                // then uses.
                TypeDescriptor.AddAttributes(item.ConverterType, new TypeConverterAttribute(item.Type));
            }
        }

        private static Type GetDescriptorType(Type propertyType)
        {
            var type = propertyType;
            // Walks the class chain first, so a type derived from a registered base uses that
            // base's descriptor; interfaces are tried only when no class in the chain matches. A
            // null result means an unsupported type, which CreateDescriptor turns into an
            // ArgumentException.
            while (type != null)
            {
                if (descriptoprTypeByType.ContainsKey(type))
                {
                    return descriptoprTypeByType[type];
                }

                type = type.BaseType;
            }

            foreach (var interfaceType in propertyType.GetInterfaces())
            {
                if (descriptoprTypeByType.ContainsKey(interfaceType))
                {
                    return descriptoprTypeByType[interfaceType];
                }
            }

            return null;
        }

        private static IEnumerable<Attribute> GetCustomAttributes(MemberInfo propertyInfo)
        {
            // Attribute.GetCustomAttributes on a member includes inherited attributes by default.
            foreach (var item in Attribute.GetCustomAttributes(propertyInfo))
            {
                yield return item;
            }
        }

        private object GetDefaultValue()
        {
            var value = this.attribute.DefaultValue;
            var propertyType = this.PropertyType;
            // DBNull means "no default" and is returned unchanged; CanResetValue and Validate rely
            // on that marker.
            if (value != DBNull.Value)
            {
                var type = value?.GetType();
                if (value == null)
                {
                    // Null is allowed only for class and interface types; for example, an int
                    // property with a null default throws NotSupportedException.
                    if (propertyType.IsClass == false && propertyType.IsInterface == false)
                    {
                        throw new NotSupportedException(string.Format("Type '{0}' 에 'null' 값을 사용할 수 없습니다.", propertyType));
                    }

                    return null;
                }

                // An assignable value is used as is. Otherwise the Converter may convert it using
                // the current culture; for example, the string "3" for an int property becomes 3.
                if (propertyType.IsAssignableFrom(type))
                {
                    return value;
                }

                var converter = this.Converter;
                if (converter.CanConvertFrom(null, type))
                {
                    return converter.ConvertFrom(null, System.Globalization.CultureInfo.CurrentCulture, value);
                }
            }

            // Falls through with the unconverted value when no conversion applies; Validate
            // reports that case.
            return value;
        }

        /// <summary>
        /// Descriptor used for the built-in bool, float, int and string entries; its public
        /// constructor is the one Activator calls.
        /// </summary>
        private class UMPropertyDescriptorInternal : UMPropertyDescriptor
        {
            public UMPropertyDescriptorInternal(PropertyInfo propertyInfo)
                : base(propertyInfo)
            {
            }
        }
    }
}
