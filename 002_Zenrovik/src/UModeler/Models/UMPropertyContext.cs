/*
 * Binds an object, or a Type that holds static settings, to a property store. On construction it
 * gathers the marked properties (cached per type, plus static ones pulled in through
 * UMStaticPropertyAttribute) and orders them by Order and by their dependencies. It loads each
 * value from the serializer, moving it from an old key or falling back to a default, and only then
 * subscribes to change notices. After that, every notice from the instance or from an external
 * static type commits the changed value back to the serializer and is raised again as this
 * context's own PropertyChanged. Reset, Update and Commit move values between the object and the
 * store on demand, and Dispose unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;

namespace Zenrovik.UModeler.Models
{
    public sealed class UMPropertyContext : INotifyPropertyChanged, IDisposable, ICustomTypeDescriptor
    {
        /// <summary>
        /// Shared by every context. Each type's descriptors are built once and reused, so contexts
        /// over the same type hold the same descriptor objects.
        /// </summary>
        private static readonly Dictionary<Type, UMPropertyDescriptor[]> descriptorsByType = new Dictionary<Type, UMPropertyDescriptor[]>();
        /// <summary>
        /// Built with ToDictionary, so two descriptors with the same PropertyName make the
        /// constructor throw ArgumentException.
        /// </summary>
        private readonly Dictionary<string, UMPropertyDescriptor> descriptorByName;
        /// <summary>
        /// Component types of descriptors that the instance type cannot be assigned to, meaning the
        /// static types pulled in by UMStaticPropertyAttribute. Their change events are subscribed
        /// to separately.
        /// </summary>
        private readonly Type[] externalTypes;

        public UMPropertyContext(object instance) 
            : this(instance, GetDescriptors(instance).ToArray(), null)
        {
        }

        public UMPropertyContext(object instance, IPropertySerializer propertySerializer) 
            : this(instance, GetDescriptors(instance).ToArray(), propertySerializer)
        {
        }

        private UMPropertyContext(object instance, UMPropertyDescriptor[] descriptors, IPropertySerializer propertySerializer)
        {
            Instance = instance ?? throw new ArgumentNullException(nameof(instance));
            // A Type argument means the context works on that type's static properties rather than
            // on an object.
            InstanceType = instance is Type type ? type : instance.GetType();
            Descriptors = new UMPropertyDescriptorCollection(descriptors) ?? throw new ArgumentNullException(nameof(descriptors));
            PropertySerializer = propertySerializer ?? EmptyPropertySerializer.Default;

            descriptorByName = this.Descriptors.ToDictionary(item => item.PropertyName);

            externalTypes = Descriptors.Select(item => item.ComponentType)
                                       .Where(item => !item.IsAssignableFrom(InstanceType))
                                       .Distinct()
                                       .ToArray();
            Name = UMUtility.GetContextName(InstanceType);

            // Values are loaded before AttachEvent, so setters run during loading do not trigger
            // commits. The exception is lazy descriptors, which finish after the constructor has
            // returned and the events are attached.
            InitProperties();
            AttachEvent();
        }

        /// <summary>
        /// 프로퍼티를 재설정합니다.
        /// </summary>
        public void Reset()
        {
            // Events are detached so the per-property resets raise neither per-property commits
            // nor notices. One notice with an empty name then stands for all properties.
            DetachEvent();
            try
            {
                foreach (UMPropertyDescriptor descriptor in Descriptors)
                {
                    ResetProperty(descriptor);
                }

                OnPropertyChanged(new PropertyChangedEventArgs(string.Empty));
            }
            finally
            {
                AttachEvent();
            }
        }

        /// <summary>
        /// 프로퍼티들을 재설정합니다.
        /// </summary>
        /// <exception cref="ArgumentException"></exception>
        public void Reset(IReadOnlyDictionary<string, object> valueByName)
        {
            DetachEvent();
            try
            {
                // An unknown name throws partway through the loop, and values already set for
                // earlier keys stay set. Values are written only to the object, never to the
                // serializer.
                foreach (string propertyName in valueByName.Keys)
                {
                    if (!Descriptors.ContainsKey(propertyName))
                    {
                        throw new ArgumentException($"property '{propertyName}' can not found.");
                    }

                    UMPropertyDescriptor descriptor = Descriptors[propertyName];
                    object _instance = Instance is Type t ? InstanceType : Instance;
                    object _owner = descriptor.IsStatic == true ? null : _instance;

                    object _value = valueByName[propertyName];
                    descriptor.SetValue(_owner, _value);
                }

                OnPropertyChanged(new PropertyChangedEventArgs(string.Empty));
            }
            finally
            {
                AttachEvent();
            }
        }

        /// <summary>
        /// 프로퍼티를 재설정합니다.
        /// </summary>
        public void ResetProperty(UMPropertyDescriptor descriptor)
        {
            object _instance = Instance is Type t ? InstanceType : Instance;
            Type originValueType = descriptor.PropertyType;
            Type serializationValueType = descriptor.SerializationType;
            object _owner = descriptor.IsStatic == true ? null : _instance;

            // Descriptors that cannot reset are skipped, so nothing is stored for them. After a
            // reset, the new value is written to the serializer, converted through the
            // descriptor's Converter when the stored type differs from the property type.
            if (descriptor.CanResetValue(_owner))
            {
                descriptor.ResetValue(_owner);

                if (originValueType != serializationValueType)
                {
                    TypeConverter converter = descriptor.Converter;
                    object originValue = descriptor.GetValue(_owner);
                    object serializationValue = converter.ConvertTo(null, null, originValue, serializationValueType);
                    PropertySerializer.SetValue(descriptor.Key, serializationValueType, serializationValue);
                }
                else
                {
                    object serializationValue = descriptor.GetValue(_owner);
                    PropertySerializer.SetValue(descriptor.Key, serializationValueType, serializationValue);
                }
            }
        }

        /// <summary>
        /// 프로퍼티들의 현재 값을 반영합니다.
        /// </summary>
        public void Commit()
        {
            foreach (UMPropertyDescriptor descriptor in Descriptors)
            {
                CommitProperty(descriptor);
            }
        }

        /// <summary>
        /// 프로퍼티의 현재 값을 반영합니다.
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public void Commit(string propertyName)
        {
            // Only a null name is checked. A name with no descriptor makes First throw
            // InvalidOperationException.
            if (propertyName is null)
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            UMPropertyDescriptor descriptor = Descriptors.First(item => item.PropertyName == propertyName);
            CommitProperty(descriptor);
        }

        /// <summary>
        /// 프로퍼티들의 값을 업데이트합니다.
        /// </summary>
        public void Update()
        {
            foreach (UMPropertyDescriptor descriptor in Descriptors)
            {
                UpdateProperty(descriptor);
            }
        }

        /// <summary>
        /// 프로퍼티의 값을 업데이트합니다.
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public void Update(string propertyName)
        {
            if (propertyName is null)
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            UMPropertyDescriptor descriptor = Descriptors.First(item => item.PropertyName == propertyName);
            UpdateProperty(descriptor);
        }

        public void Dispose()
        {
            DetachEvent();
        }

        /// <summary>
        /// Always returns the context itself, and that is the owner passed to InvokeValueChanged in
        /// the change handlers.
        /// </summary>
        public object GetPropertyOwner(UMPropertyDescriptor propertyDescriptor)
        {
            return this;
        }

        public object Instance { get; }
        public Type InstanceType { get; }
        public string Name { get; }
        public UMPropertyDescriptorCollection Descriptors { get; }
        public IPropertySerializer PropertySerializer { get; }
        public bool SupportsNotifyPropertyChanged => Instance is INotifyPropertyChanged;

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Subscribes to the instance's own event, or through UMUtility to a static type's event.
        /// It also subscribes to every external type.
        /// </summary>
        private void AttachEvent()
        {
            if (Instance is INotifyPropertyChanged npc)
            {
                npc.PropertyChanged += Instance_PropertyChanged;
            }
            else if (Instance is Type type)
            {
                UMUtility.AttachPropertyChangedEvent(type, Instance_PropertyChanged);
            }

            foreach (Type type in externalTypes)
            {
                UMUtility.AttachPropertyChangedEvent(type, External_PropertyChanged);
            }
        }

        /// <summary>
        /// Undoes AttachEvent in reverse order. Every Attach must be paired with a Detach, or the
        /// handlers run twice.
        /// </summary>
        private void DetachEvent()
        {
            foreach (Type type in externalTypes)
            {
                UMUtility.DetachPropertyChangedEvent(type, External_PropertyChanged);
            }

            if (Instance is INotifyPropertyChanged npc)
            {
                npc.PropertyChanged -= Instance_PropertyChanged;
            }
            else if (Instance is Type type)
            {
                UMUtility.DetachPropertyChangedEvent(type, Instance_PropertyChanged);
            }
        }

        /// <summary>
        /// 프로퍼티 값들을 초기화합니다.
        /// </summary>
        private void InitProperties()
        {
            foreach (UMPropertyDescriptor descriptor in Descriptors)
            {
                InitProperty(descriptor);
            }
        }

        /// <summary>
        /// Lazy descriptors wait one delay, so their value is loaded after the constructor and
        /// AttachEvent have finished. Because the method is async void, callers cannot await it.
        /// </summary>
        private async void InitProperty(UMPropertyDescriptor descriptor)
        {
            if (descriptor.IsLazy)
            {
                await Task.Delay(1);
            }

            try
            {
                string key = descriptor.Key;
                Type serializationValueType = descriptor.SerializationType;
                object serializationValue = PropertySerializer.GetValue(descriptor.Key, serializationValueType);
                object _owner = descriptor.IsStatic == true ? null : Instance;

                // DBNull marks a key that is absent from the store. A stored value is written to
                // the object only when it differs from the current one.
                if (serializationValue is not DBNull)
                {
                    object originValue = descriptor.GetValue(_owner);
                    object _value = descriptor.ConvertFromSerialization(serializationValue);
                    if (!object.Equals(_value, originValue))
                    {
                        descriptor.SetValue(_owner, _value);
                    }

                    return;
                }

                // Moves a value from an old key. For example, if Key is missing and OtherKey holds
                // 3, the property becomes 3, 3 is saved under Key, and OtherKey is deleted.
                // If neither key exists, the method falls through to apply the default.
                if (!string.IsNullOrEmpty(descriptor.OtherKey))
                {
                    serializationValue = PropertySerializer.GetValue(descriptor.OtherKey, serializationValueType);
                    if (serializationValue is not DBNull)
                    {
                        object _value = descriptor.ConvertFromSerialization(serializationValue);
                        descriptor.SetValue(_owner, _value);

                        _value = descriptor.ConvertToSerialization(_value);
                        PropertySerializer.SetValue(key, serializationValueType, _value);
                        PropertySerializer.DeleteValue(descriptor.OtherKey);
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                // An error while loading is logged, and the method falls through to initialize
                // from the default.
                Debug.LogWarning(e);
            }

            // A read-only store, such as the empty serializer, leaves the object's own current
            // value untouched.
            if (PropertySerializer.CanWrite)
            {
                InitPropertyByDefault(descriptor);
            }
        }

        /// <summary>
        /// 프로퍼티 하나를 초기화합니다.
        /// </summary>
        private void InitPropertyByDefault(UMPropertyDescriptor descriptor)
        {
            // Sets the property to DefaultValue when one exists and differs, then stores whatever
            // value results. DBNull as DefaultValue means there is no default. Any failure is
            // ignored silently.
            try
            {
                string key = descriptor.Key;
                Type serializationValueType = descriptor.SerializationType;
                object _owner = descriptor.IsStatic == true ? null : Instance;
                object _value = descriptor.GetValue(_owner);

                object defaultValue = descriptor.DefaultValue;
                if (defaultValue is not DBNull && !object.Equals(_value, defaultValue))
                {
                    descriptor.SetValue(_owner, defaultValue);    // instance 초기화
                    _value = defaultValue;
                }

                object serializationValue = descriptor.ConvertToSerialization(_value);
                PropertySerializer.SetValue(key, serializationValueType, serializationValue); // serializer 초기화
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 프로퍼티의 값을 갱신합니다.
        /// </summary>
        private void UpdateProperty(UMPropertyDescriptor descriptor)
        {
            string key = descriptor.Key;
            Type originValueType = descriptor.PropertyType;
            Type serializationValueType = descriptor.SerializationType;

            // Copies stored values into the object. Absent keys are skipped, and a conversion or
            // setter failure logs the key and then the exception, without stopping the loop in
            // Update.
            object serializationValue = PropertySerializer.GetValue(key, serializationValueType);
            if (serializationValue is not DBNull)
            {
                object instance = Instance;
                object _owner = descriptor.IsStatic == true ? null : instance;

                try
                {
                    serializationValue = descriptor.ConvertFromSerialization(serializationValue);
                    descriptor.SetValue(_owner, serializationValue);
                }
                catch (Exception e)
                {
                    Debug.Log(key);
                    Debug.LogWarning(e);
                }
            }
        }

        /// <summary>
        /// 프로퍼티의 현재 값을 반영합니다.
        /// </summary>
        private void CommitProperty(UMPropertyDescriptor descriptor)
        {
            object _owner = descriptor.IsStatic == true ? null : Instance;
            object _value = descriptor.GetValue(_owner);
            CommitProperty(descriptor, _value);
        }

        /// <summary>
        /// 프로퍼티의 값을 반영합니다.
        /// </summary>
        private void CommitProperty(UMPropertyDescriptor descriptor, object value)
        {
            string key = descriptor.Key;
            Type serializationValueType = descriptor.SerializationType;
            // Values are always stored in the serialization type, converted by the descriptor.
            value = descriptor.ConvertToSerialization(value);
            PropertySerializer.SetValue(key, serializationValueType, value);
        }

        /// <summary>
        /// Used when no serializer is given. Every read reports an absent key, every write is
        /// dropped, and CanWrite is false, so no value is ever loaded or replaced by a default.
        /// </summary>
        private class EmptyPropertySerializer : IPropertySerializer
        {
            public static EmptyPropertySerializer Default { get; } = new EmptyPropertySerializer();

            public object GetValue(string key, Type propertyType)
            {
                return DBNull.Value;
            }

            public void SetValue(string key, Type propertyType, object value)
            {
            }

            public void DeleteValue(string key)
            {
            }

            public bool CanWrite => false;
        }

        private static IEnumerable<UMPropertyDescriptor> GetDescriptors(object obj)
        {
            // The result is ordered by Order and then passed to UMUtility.TopologicalSort with
            // each descriptor's dependencies among the same set.
            Type type = obj is Type t ? t : obj.GetType();

            IEnumerable<UMPropertyDescriptor> normals = GetPureDescriptors(obj);
            IEnumerable<UMPropertyDescriptor> statics = GetDescriptorsByStaticProperty(type);
            UMPropertyDescriptor[] descriptors = normals.Concat(statics)
                                                        .OrderBy(item => item.Order)
                                                        .ToArray();

            return UMUtility.TopologicalSort(descriptors, item => UMUtility.GetDependencies(descriptors, item));
        }

        private static IEnumerable<UMPropertyDescriptor> GetPureDescriptors(object obj)
        {
            Type type = obj is Type t ? t : obj.GetType();
            // A Type argument selects static properties and an object selects instance properties.
            // Both public and non-public properties are searched, but only those marked with
            // UMPropertyAttribute.
            BindingFlags bindingFlagsStatic = obj is Type ? BindingFlags.Static : BindingFlags.Instance;

            if (!descriptorsByType.ContainsKey(type))
            {
                PropertyInfo[] propertyInfos = type.GetProperties(bindingFlagsStatic | BindingFlags.Public | BindingFlags.NonPublic)
                                                   .Where(item => Attribute.GetCustomAttribute(item, typeof(UMPropertyAttribute)) != null)
                                                   .ToArray();

                List<UMPropertyDescriptor> _descriptors = new List<UMPropertyDescriptor>(propertyInfos.Length);
                foreach (PropertyInfo propertyInfo in propertyInfos)
                {
                    // A property whose descriptor cannot be created or fails Validate is logged
                    // and left out, and the cached array for the type then permanently lacks it.
                    try
                    {
                        UMPropertyDescriptor _descriptor = UMPropertyDescriptor.CreateDescriptor(propertyInfo);
                        _descriptor.Validate();
                        _descriptors.Add(_descriptor);
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e);
                    }
                }

                descriptorsByType.Add(type, _descriptors.ToArray());
            }

            return descriptorsByType[type];
        }

        private static IEnumerable<UMPropertyDescriptor> GetDescriptorsByStaticProperty(Type type)
        {
            UMStaticPropertyAttribute[] attributes = Attribute.GetCustomAttributes(type, typeof(UMStaticPropertyAttribute)) as UMStaticPropertyAttribute[];
            foreach (UMStaticPropertyAttribute staticPropertyAttribute in attributes)
            {
                // When names are listed, descriptors are matched on descriptor.Name and come out
                // in the order of the listed names. Names with no match are dropped, and a
                // repeated name yields the descriptor twice, which makes the constructor's
                // ToDictionary throw. When no names are listed, all static descriptors of
                // StaticType are taken.
                if (staticPropertyAttribute.PropertyNames.Length > 0)
                {
                    UMPropertyDescriptor[] descriptors = staticPropertyAttribute.PropertyNames.Join(GetPureDescriptors(staticPropertyAttribute.StaticType),
                                                                                                    propertyName => propertyName,
                                                                                                    descriptor => descriptor.Name,
                                                                                                    (propertyName, descriptor) => descriptor).ToArray();
                    foreach (var item in descriptors)
                    {
                        yield return item;
                    }
                }
                else
                {
                    foreach (UMPropertyDescriptor item in GetPureDescriptors(staticPropertyAttribute.StaticType))
                    {
                        yield return item;
                    }
                }
            }
        }

        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // An empty name means the whole object changed, so every property is committed and the
            // notice is forwarded.
            if (string.IsNullOrEmpty(e.PropertyName))
            {
                Commit();
                OnPropertyChanged(e);
                return;
            }

            // Names that do not belong to this context are ignored. A known one runs the
            // descriptor's change callback, then stores its value, then forwards the notice.
            if (descriptorByName.TryGetValue(e.PropertyName, out UMPropertyDescriptor descriptor))
            {
                object _owner = GetPropertyOwner(descriptor);
                descriptor.InvokeValueChanged(_owner);

                CommitProperty(descriptor);
                OnPropertyChanged(e);
            }
        }

        /// <summary>
        /// Same as the named branch of Instance_PropertyChanged, for the external static types.
        /// </summary>
        private void External_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (descriptorByName.TryGetValue(e.PropertyName, out UMPropertyDescriptor descriptor))
            {
                object _owner = GetPropertyOwner(descriptor);
                descriptor.InvokeValueChanged(_owner);

                CommitProperty(descriptor);
                OnPropertyChanged(e);
            }
        }

        private PropertyDescriptorCollection propertyDescriptorCollection;

        AttributeCollection ICustomTypeDescriptor.GetAttributes()
        {
            throw new NotImplementedException();
        }

        string ICustomTypeDescriptor.GetClassName()
        {
            return GetType().Name;
        }

        string ICustomTypeDescriptor.GetComponentName()
        {
            throw new NotImplementedException();
        }

        TypeConverter ICustomTypeDescriptor.GetConverter()
        {
            throw new NotImplementedException();
        }

        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
        {
            throw new NotImplementedException();
        }

        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
        {
            throw new NotImplementedException();
        }

        object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
        {
            throw new NotImplementedException();
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            throw new NotImplementedException();
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Built on first request and then reused. This is valid because Descriptors never changes
        /// after construction.
        /// </summary>
        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            if (this.propertyDescriptorCollection == null)
            {
                this.propertyDescriptorCollection = new PropertyDescriptorCollection(this.Descriptors.ToArray());
            }
            return this.propertyDescriptorCollection;
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            throw new NotImplementedException();
        }

        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }
    }
}
