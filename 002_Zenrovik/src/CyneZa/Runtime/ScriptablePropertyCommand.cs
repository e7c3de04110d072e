/*
 * A property command whose target is a ScriptableObject: the PropertyName from the base is read
 * and written by reflection. The public instance property is looked up on the target's runtime
 * type on every access, so subclasses of T expose their own properties.
 */
using System;
using System.Reflection;
using Zenrovik.UModeler;
using Zenrovik.UModeler.Models;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [System.Serializable]
    public abstract class ScriptablePropertyCommand<T> : PropertyCommand where T : ScriptableObject
    {
        [ValidationNotNull]
        [field: SerializeReference]
        public T Target { get; set; }

        protected override object GetValue()
        {
            return PropertyInfo.GetValue(Target);
        }

        protected override void SetValue(object value)
        {
            PropertyInfo.SetValue(Target, value);
        }
        
        private PropertyInfo PropertyInfo => Target.GetType().GetProperty(PropertyName, BindingFlags.Instance | BindingFlags.Public);
    }
}
