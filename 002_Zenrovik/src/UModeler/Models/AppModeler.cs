/*
 * Model-side contracts: a key-based property store with typed get, set and delete plus a write
 * flag, a property source, condition kinds, and a resolver that maps a path and type to a Unity
 * object.
 */
using System;
using UnityEngine;

namespace Zenrovik.UModeler.Models
{
    public interface IPropertySerializer
    {
        object GetValue(string key, Type propertyType);
        void SetValue(string key, Type propertyType, object value);
        bool CanWrite { get; }

        void DeleteValue(string key);
    }

    public interface IPropertySource
    {
        object Source { get; }
    }

    public enum ConditionPropertyType
    {
        Disabled,
        Collapsed,
        Hidden,
    }

    public interface IResourceResolver
    {
        UnityEngine.Object Resolve(string resourcePath, Type resourceType);
    }
}
