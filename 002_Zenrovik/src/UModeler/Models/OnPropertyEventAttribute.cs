/*
 * Abstract base for method attributes that name a property, which must be a non-empty string;
 * several may sit on one method. Subclasses decide the preferred method name for a property, and
 * GetPreferredMethodNameInternal exposes that protected choice inside the assembly.
 */
using System;
using System.Reflection;

namespace Zenrovik.UModeler.Models
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public abstract class OnPropertyEventAttribute : DependencyAttributeBase
    {
        public OnPropertyEventAttribute(string propertyName)
        {
            if (propertyName == null) throw new ArgumentNullException(nameof(propertyName));
            if (propertyName == string.Empty) throw new ArgumentException("An empty string is not allowed.", nameof(propertyName));
            PropertyName = propertyName;
        }
        public string PropertyName { get; }
        internal string GetPreferredMethodNameInternal(PropertyInfo propertyInfo) => GetPreferredMethodName(propertyInfo);
        protected abstract string GetPreferredMethodName(PropertyInfo propertyInfo);
    }
}
