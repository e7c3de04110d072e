/*
 * Attribute naming a property, with an optional source, that a property or method depends on;
 * several may sit on one member. The property name must be non-empty and the source non-null. The
 * one-argument form leaves the source empty. The Type form takes the type's assembly-qualified
 * name as the source and keeps the type in StaticType, which the string forms leave null.
 */
using System;
using Zenrovik.UModeler.Collections;

namespace Zenrovik.UModeler.Models
{
    /// <summary>
    /// 프로퍼티 의존성을 설정한다.
    /// <see cref="InitializeAttribute"/> 속성을 이용해서 등록한다.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = true)]
    public sealed class DependencyPropertyAttribute : DependencyAttributeBase
    {
        public DependencyPropertyAttribute(string propertyName) : this(string.Empty, propertyName) { }
        public DependencyPropertyAttribute(string sourceName, string propertyName)
        {
            if (sourceName == null) throw new ArgumentNullException(nameof(sourceName));
            if (propertyName == null) throw new ArgumentNullException(nameof(propertyName));
            if (propertyName == string.Empty) throw new ArgumentException("An empty string is not allowed.", nameof(propertyName));
            SourceName = sourceName;
            PropertyName = propertyName;
        }
        public DependencyPropertyAttribute(Type staticType, string propertyName)
        {
            if (staticType == null) throw new ArgumentNullException(nameof(staticType));
            if (propertyName == null) throw new ArgumentNullException(nameof(propertyName));
            if (propertyName == string.Empty) throw new ArgumentException("An empty string is not allowed.", nameof(propertyName));
            SourceName = staticType.AssemblyQualifiedName;
            PropertyName = propertyName;
            StaticType = staticType;
        }
        public string SourceName { get; }
        public string PropertyName { get; }
        /// <summary>
        /// TypeId joins source and property name, so property 'Mesh' with source 'Owner' gives
        /// 'Owner.Mesh', and repeats of the same pair share one identity.
        /// </summary>
        public override object TypeId => SourceName + "." + PropertyName;
        internal Type StaticType { get; }
    }

}
