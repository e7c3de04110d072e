/*
 * Parses a dotted source path into segments and walks those segments over an object by reflection.
 * A plain segment is a property name, looked up as public or non-public and as static when the
 * current object is a Type, otherwise as an instance member. A parenthesized segment
 * "(ns:Class.Name)" becomes an attached UIElementProperty, which is read from a UIElement. Verify
 * tests whether a path resolves, GetItems lists the objects along it that can raise change
 * notifications, and GetValue and SetValue read or write its end, with DBNull marking a value that
 * could not be reached, as distinct from a real null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Zenrovik.UModeler.Models;

namespace Zenrovik.UModeler.UI.Data
{
    static class BindingUtility
    {
        /// <summary>
        /// Matches either a whole parenthesized group, including any dots inside it, or a run of
        /// non-dot characters; the parenthesized alternative is tried first.
        /// </summary>
        private const string pattern = @"(\([^)]+\)|[^.]+)";
        /// <summary>
        /// Captures the namespace up to the colon, the class up to the next dot, and the name up to
        /// the closing parenthesis.
        /// </summary>
        private const string propertyPattern = @"\((?<namespace>[^:]+):(?<class>[^.]+)\.(?<name>[^)]+)\)";

        public static object[] SplitSourcePath(string sourcePath)
        {
            // Example: "Data.(ns:Cls.Prop).Name" yields the matches "Data", "(ns:Cls.Prop)" and
            // "Name", giving the segments "Data", the attached property "ns:Cls.Prop" and "Name".
            // An empty path has no matches and gives an empty array.
            var matches = Regex.Matches(sourcePath, pattern);

            var items = new List<object>(matches.Count);

            foreach (Match match in matches)
            {
                var value = match.Value;

                if (value.StartsWith("("))
                {
                    var m = Regex.Match(value, propertyPattern);

                    if (m.Success)
                    {
                        var @namespace = m.Groups["namespace"].Value;
                        var @class = m.Groups["class"].Value;
                        var name = m.Groups["name"].Value;
                        var fullName = $"{@namespace}:{@class}.{name}";

                        // An attached property that is not registered under this full name throws
                        // ArgumentException.
                        var property = UIElementProperty.GetAttachedProperty(fullName);

                        if (property == null)
                        {
                            throw new ArgumentException("cannot found property: '" + fullName + "'");
                        }

                        items.Add(property);
                    }
                    else
                    {
                        throw new ArgumentException("invalid source path: '" + sourcePath + "'");
                    }
                }
                else
                {
                    items.Add(match.Value);
                }
            }

            return items.ToArray();
        }

        /// <summary>
        /// Returns false at the first segment that cannot be resolved: a null object before the
        /// segment, a missing property, or an attached property on something that is not a
        /// UIElement. A null final value still counts as resolved. For ["A", "B"], a null A gives
        /// false, while a null A.B gives true.
        /// </summary>
        public static bool Verify(object source, object[] paths)
        {
            for (int i = 0; i < paths.Length; i++)
            {
                var path = paths[i];

                if (source == null)
                {
                    return false;
                }

                if (path is string name)
                {
                    // The choice between static and instance lookup is made at each step, so a
                    // property that returns a Type turns the next segment into a static lookup on
                    // that type.
                    var isStatic = (source is Type);
                    var type = source as Type;
                    var propertyInfo = GetPropertyInfo(type ?? source.GetType(), name, isStatic);

                    if (propertyInfo == null)
                    {
                        return false;
                    }

                    source = propertyInfo.GetValue(source);
                }
                else if (path is UIElementProperty property)
                {
                    if (source is UIElement element)
                    {
                        source = element.GetValue(property);
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns (owner, segment) pairs for each owner along the path that can report changes: a
        /// Type passing VerifyPropertyClass, an INotifyPropertyChanged, or a UIElement. The walk
        /// stops at a null object.
        /// </summary>
        public static (object, object)[] GetItems(object source, object[] paths)
        {
            var items = new List<(object, object)>();

            for (int i = 0; i < paths.Length; i++)
            {
                var path = paths[i];

                if (source == null)
                {
                    break;
                }

                var owner = source;

                if (path is string name)
                {
                    var isStatic = (source is Type);
                    var type = source as Type;
                    var propertyInfo = GetPropertyInfo(type ?? source.GetType(), name, isStatic);

                    if (propertyInfo == null)
                    {
                        // A missing first property throws BindingSourceNotFoundException. A
                        // missing later property just ends the walk, and its owner is not
                        // recorded.
                        if (i == 0)
                        {
                            throw new BindingSourceNotFoundException(source, path);
                        }
                        else
                        {
                            break;
                        }
                    }

                    source = propertyInfo.GetValue(source);
                }
                else if (path is UIElementProperty property)
                {
                    if (source is UIElement element)
                    {
                        source = element.GetValue(property);
                    }
                    else
                    {
                        throw new ArgumentException(string.Format("Source is not '{0}'", typeof(UIElement)));
                    }
                }

                // The owner is recorded after its segment has been read, pairing each object with
                // the name or attached property to watch on it.
                if ((owner is Type && ((Type)owner).VerifyPropertyClass()) || owner is INotifyPropertyChanged || owner is UIElement)
                {
                    items.Add((owner, path));
                }
            }

            return items.ToArray();
        }

        /// <summary>
        /// An empty path returns the source itself. For ["A", "B"], a null A gives DBNull on the
        /// next step, while a null A.B is returned as null.
        /// </summary>
        public static object GetValue(object source, object[] paths)
        {
            if (source != null)
            {
                object value = source;

                foreach (var path in paths)
                {
                    if (source == null)
                    {
                        return System.DBNull.Value;
                    }

                    value = BindingUtility.GetValue(source, path);

                    if (value is System.DBNull)
                    {
                        return System.DBNull.Value;
                    }
                    else
                    {
                        source = value;
                    }
                }

                return value;
            }

            return System.DBNull.Value;

        }

        /// <summary>
        /// Reads every segment but the last and silently does nothing if one of them is null or
        /// unresolved, then writes the last segment on the object reached. With an empty path,
        /// Last() throws InvalidOperationException.
        /// </summary>
        public static void SetValue(object source, object[] paths, object value)
        {
            if (source != null)
            {
                for (int i = 0; i < paths.Length - 1; i++)
                {
                    var path = paths[i];

                    source = BindingUtility.GetValue(source, path);

                    if (source == null || source is System.DBNull)
                    {
                        return;
                    }
                }

                BindingUtility.SetValue(source, paths.Last(), value);
            }
        }

        /// <summary>
        /// Callers pass a non-null source, because instance lookups call source.GetType(). A
        /// missing property gives DBNull, and a segment of any other kind throws
        /// NotImplementedException.
        /// </summary>
        private static object GetValue(object source, object item)
        {
            if (item is string name)
            {
                var isStatic = (source is Type);
                var type = source as Type;
                var propertyInfo = GetPropertyInfo(type ?? source.GetType(), name, isStatic);

                if (propertyInfo == null)
                {
                    return System.DBNull.Value;
                }

                return propertyInfo.GetValue(source);
            }
            else if (item is UIElementProperty property)
            {
                if (source is UIElement element)
                {
                    return element.GetValue(property);
                }
                else
                {
                    throw new ArgumentException(string.Format("Source is not '{0}'", typeof(UIElement)));
                }
            }

            throw new System.NotImplementedException();
        }

        private static void SetValue(object source, object item, object value)
        {
            if (item is string name)
            {
                var isStatic = (source is Type);
                var type = source as Type;
                var propertyInfo = GetPropertyInfo(type ?? source.GetType(), name, isStatic);

                if (propertyInfo == null)
                {
                    throw new System.InvalidOperationException(string.Format("Property '{0}' does not exist in source '{1}'.", name, source));
                }

                if (propertyInfo.CanWrite == false)
                {
                    throw new System.InvalidOperationException(string.Format("Property '{0}' exists in source '{1}', but value '{2}' cannot be written because it is read-only.", name, source, value));
                }

                // A named property on a UIElement is written through element.SetValue with its
                // PropertyInfo rather than by plain reflection.
                if (source is UIElement element)
                {
                    element.SetValue(propertyInfo, value);
                }
                else
                {
                    propertyInfo.SetValue(source, value);
                }
            }
            else if (item is UIElementProperty property)
            {
                if (source is UIElement element)
                {
                    element.SetFinalValue(property, value);
                }
                else
                {
                    throw new ArgumentException(string.Format("Source is not '{0}'", typeof(UIElement)));
                }
            }
            else
            {
                throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Searches public and non-public members, limited to static or to instance ones.
        /// Type.GetProperty throws AmbiguousMatchException when more than one property matches the
        /// name, for example when a derived class hides a base property with new. The fallback then
        /// checks each type from the most derived one up to object using DeclaredOnly and returns
        /// the first hit, so the most derived declaration wins. Null means no match.
        /// </summary>
        private static PropertyInfo GetPropertyInfo(Type type, string name, bool isStatic)
        {
            var flags = BindingFlags.Public | BindingFlags.NonPublic;

            if (isStatic)
            {
                flags |= BindingFlags.Static;
            }
            else
            {
                flags |= BindingFlags.Instance;
            }

            try
            {
                return type.GetProperty(name, flags);
            }
            catch (AmbiguousMatchException)
            {
                for (var itype = type; itype != null; itype = itype.BaseType)
                {
                    var propertyInfo = itype.GetProperty(name, flags | BindingFlags.DeclaredOnly);

                    if (propertyInfo != null)
                    {
                        return propertyInfo;
                    }
                }

                return null;
            }
        }
    }
}
