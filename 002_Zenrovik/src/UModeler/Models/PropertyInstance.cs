/*
 * Wraps either an INotifyPropertyChanged object or a static class so that change handlers can be
 * attached and nested notifying sources can be resolved by name. GetPropertyInstance steps down
 * one named member from the current source. The handler add and remove methods take the object
 * path or the static-type path depending on whether Instance is set.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace Zenrovik.UModeler.Models
{
    /// <summary>
    /// Property 값을 <see cref="INotifyPropertyChanged"/> 구현 클래스를 통해 변경할 수 있습니다.
    /// </summary>
    internal class PropertyInstance : SourceInstance
    {
        public PropertyInstance(INotifyPropertyChanged instance)
            : base(instance)
        {
        }

        /// <summary>
        /// The static-type path also runs UMUtility.ValidatePropertyClass after the base
        /// constructor has validated the type.
        /// </summary>
        public PropertyInstance(Type staticType)
            : base(staticType)
        {
            UMUtility.ValidatePropertyClass(staticType);
        }

        public (PropertyInstance, MemberInfo) GetPropertyInstance(string sourceName)
        {
            // An empty sourceName means the source is this object itself, which is returned with
            // no member.
            if (sourceName != string.Empty)
            {
                var bindingFlags = this.BindingFlags;
                var instance = this.Instance;
                var instanceType = this.Type;
                // A field is looked up before a property, so a field wins when both share the
                // name. The binding flags follow the instance-or-static choice made in
                // SourceInstance.
                var field = instanceType.GetField(sourceName, bindingFlags);
                if (field != null)
                {
                    // The declared member type must implement INotifyPropertyChanged; otherwise
                    // InvalidOperationException is thrown before the value is read.
                    if (typeof(INotifyPropertyChanged).IsAssignableFrom(field.FieldType) == false)
                    {
                        throw new InvalidOperationException("Property '" + instanceType.FullName + "." + field.Name + "' does not have interface 'INotifyPropertyChanged' implemented.");
                    }

                    var value = field.GetValue(instance);
                    if (value is INotifyPropertyChanged notifySource)
                    {
                        return (new PropertyInstance(notifySource), field);
                    }

                    // A null value still returns the member, so the caller knows what to watch
                    // even though there is no source object yet.
                    return (null, field);
                }

                var prop = instanceType.GetProperty(sourceName, bindingFlags);
                if (prop != null)
                {
                    if (typeof(INotifyPropertyChanged).IsAssignableFrom(prop.PropertyType) == false)
                    {
                        throw new InvalidOperationException("Property '" + instanceType.FullName + "." + prop.Name + "' does not have interface 'INotifyPropertyChanged' implemented.");
                    }

                    var value = prop.GetValue(instance);
                    if (value is INotifyPropertyChanged notifySource)
                    {
                        return (new PropertyInstance(notifySource), prop);
                    }

                    return (null, prop);
                }

                // Reached when neither a field nor a property with that name exists.
                throw new NotImplementedException();
            }
            else
            {
                return (this, null);
            }
        }

        public void AddPropertyChangedEventHandler(PropertyChangedEventHandler handler)
        {
            // Instance is null only after the static-type constructor, so this chooses between
            // attaching to the object and attaching to the static type.
            if (this.Instance != null)
            {
                UMUtility.AttachPropertyChangedEvent(this.Instance, handler);
            }
            else
            {
                UMUtility.AttachPropertyChangedEvent(this.Type, handler);
            }
        }

        public void RemovePropertyChangedEventHandler(PropertyChangedEventHandler handler)
        {
            if (this.Instance != null)
            {
                UMUtility.DetachPropertyChangedEvent(this.Instance, handler);
            }
            else
            {
                UMUtility.DetachPropertyChangedEvent(this.Type, handler);
            }
        }
    }
}
