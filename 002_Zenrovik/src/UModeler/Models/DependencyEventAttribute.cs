/*
 * Attribute naming an event, with an optional source, that a method or property depends on; it may
 * appear several times on one member. The event name must be non-empty and the source non-null.
 * The one-argument form leaves the source empty. The Type form stores the type's
 * assembly-qualified name as the source and keeps the type in StaticType, which stays null for the
 * string forms.
 */
using System;

namespace Zenrovik.UModeler.Models
{
    /// <summary>
    /// 이벤트 의존성을 설정
    /// how to use register
    /// [Initialize]
    /// static void Init()
    /// {
    /// 
    /// }
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = true)]
    public sealed class DependencyEventAttribute : DependencyAttributeBase
    {
        public DependencyEventAttribute(string eventName) : this(string.Empty, eventName) { }
        public DependencyEventAttribute(string sourceName, string eventName)
        {
            if (sourceName == null) throw new ArgumentNullException(nameof(sourceName));
            if (eventName == null) throw new ArgumentNullException(nameof(eventName));
            if (eventName == string.Empty) throw new ArgumentException("An empty string is not allowed.", nameof(eventName));
            SourceName = sourceName;
            EventName = eventName;
        }
        public DependencyEventAttribute(Type staticType, string eventName)
        {
            if (staticType == null) throw new ArgumentNullException(nameof(staticType));
            if (eventName == null) throw new ArgumentNullException(nameof(eventName));
            if (eventName == string.Empty) throw new ArgumentException("An empty string is not allowed.", nameof(eventName));
            SourceName = staticType.AssemblyQualifiedName;
            EventName = eventName;
            StaticType = staticType;
        }
        public string SourceName { get; }
        public string EventName { get; }
        /// <summary>
        /// Instances with the same source and event share a TypeId; with no source, event 'Changed'
        /// gives '.Changed'.
        /// </summary>
        public override object TypeId => SourceName + "." + EventName;
        internal Type StaticType { get; }
    }
}
