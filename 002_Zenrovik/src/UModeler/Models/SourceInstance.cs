/*
 * Holds the target of reflection access, either a live object or a static class, and looks up
 * fields, properties, events and member values on it by name. The object constructor records the
 * runtime type, while the Type constructor leaves Instance null. Every lookup then goes through
 * BindingFlags, which switches between instance and static members based on that same choice.
 * GetSourceInstance lets callers step down one named member at a time to reach a nested source.
 */
using System;
using System.Reflection;

namespace Zenrovik.UModeler.Models
{
    internal class SourceInstance
    {
        public SourceInstance(object instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            // A Type passed as an object is rejected, so static classes must come through the Type
            // constructor, which keeps Instance null for them.
            if (instance is Type)
            {
                throw new ArgumentException(string.Format("The value of type '{0}' is not allowed.", instance.GetType()));
            }

            this.Instance = instance;
            // The runtime type is stored, so members declared on a derived class are found even
            // when the caller's variable type is a base class.
            this.Type = instance.GetType();
        }

        public SourceInstance(Type staticType)
        {
            UMUtility.ValidateStaticType(staticType);
            this.Type = staticType;
        }

        /// <summary>
        /// 대상 정보(객체 또는 정적 클래스)를 가져옵니다.
        /// <para>'Static'클래스인 경우에는 'null'이 반환됩니다.</para>
        /// </summary>
        public object Instance { get; }

        public Type Type { get; }

        /// <summary>
        /// For a static source the null Instance is passed as the target, which reflection accepts
        /// for static methods; the return value is discarded.
        /// </summary>
        public void Invoke(MethodInfo methodInfo, params object[] parameters)
        {
            methodInfo.Invoke(this.Instance, parameters);
        }

        public object GetValue(FieldInfo fieldInfo)
        {
            return fieldInfo.GetValue(this.Instance);
        }

        public object GetFieldValue(string fieldName)
        {
            var bindingFlags = this.BindingFlags;
            return this.Type.GetField(fieldName, bindingFlags).GetValue(this.Instance);
        }

        public object GetPropertyValue(string propertyName)
        {
            var bindingFlags = this.BindingFlags;
            return this.Type.GetProperty(propertyName, bindingFlags).GetValue(this.Instance);
        }

        public FieldInfo GetFieldInfo(string fieldName)
        {
            // The Get...Info methods throw ArgumentNullException for a null name and
            // ArgumentException when the type has no such member, rather than returning null.
            if (fieldName == null)
            {
                throw new ArgumentNullException(nameof(fieldName));
            }

            var bindingFlags = this.BindingFlags;
            var field = this.Type.GetField(fieldName, bindingFlags);
            if (field == null)
            {
                throw new ArgumentException(string.Format("Type '{0}' does not have Field '{1}'.", this.Type, fieldName));
            }

            return field;
        }

        public EventInfo GetEventInfo(string eventName)
        {
            if (eventName == null)
            {
                throw new ArgumentNullException(nameof(eventName));
            }

            var bindingFlags = this.BindingFlags;
            var eventInfo = this.Type.GetEvent(eventName, bindingFlags);
            if (eventInfo == null)
            {
                throw new ArgumentException(string.Format("Type '{0}' does not have Event '{1}'.", this.Type, eventName));
            }

            return eventInfo;
        }

        public PropertyInfo GetPropertyInfo(string propertyName)
        {
            if (propertyName == null)
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            var bindingFlags = this.BindingFlags;
            var prop = this.Type.GetProperty(propertyName, bindingFlags);
            if (prop == null)
            {
                throw new ArgumentException(string.Format("Type '{0}' does not have Property '{1}'.", this.Type, propertyName));
            }

            return prop;
        }

        public (SourceInstance, MemberInfo) GetSourceInstance(string sourceName)
        {
            if (sourceName != string.Empty)
            {
                var bindingFlags = this.BindingFlags;
                var instance = this.Instance;
                var instanceType = this.Type;
                // Same lookup as PropertyInstance.GetPropertyInstance but without the
                // INotifyPropertyChanged requirement: field first, then property, then
                // NotImplementedException when neither exists.
                var field = instanceType.GetField(sourceName, bindingFlags);
                if (field != null)
                {
                    var value = field.GetValue(instance);
                    // A non-null value is wrapped in a new SourceInstance; if that value is itself
                    // a Type, the constructor throws ArgumentException.
                    if (value != null)
                    {
                        return (new SourceInstance(value), field);
                    }

                    return (null, field);
                }

                var prop = instanceType.GetProperty(sourceName, bindingFlags);
                if (prop != null)
                {
                    var value = prop.GetValue(instance);
                    if (value != null)
                    {
                        return (new SourceInstance(value), prop);
                    }

                    return (null, prop);
                }

                throw new NotImplementedException();
            }
            else
            {
                // An empty sourceName returns this source with a null member.
                return (this, null);
            }
        }

        /// <summary>
        /// Both public and non-public members are searched, but only instance members for an object
        /// source and only static members for a static source.
        /// </summary>
        protected BindingFlags BindingFlags => (this.Instance != null ? BindingFlags.Instance : BindingFlags.Static) | BindingFlags.Public | BindingFlags.NonPublic;
    }
}
