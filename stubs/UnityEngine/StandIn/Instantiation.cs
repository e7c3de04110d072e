/* Part of the Unity stand-in: Object.Instantiate. A GameObject (or a component's GameObject) is copied with its children
 * and components; each copied field that points into the copied tree is pointed at the copy. Scripts are copied by
 * Unity's field rules (public and [SerializeField] fields of serializable types); the stand-in's own engine types keep
 * all their fields but [NonSerialized] ones, and their own class instances are copied, not shared (a UnityEvent
 * keeps the listeners the start wired, as Unity keeps an inspector's). */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.StandIn
{
    internal static class Instantiation
    {
        /// <summary>Marks a value that Unity would not serialize: the copy keeps its own.</summary>
        private static readonly object Skip = new object();

        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y) => ReferenceEquals(x, y);
            public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
        }

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if ((object)original == null || original.m_Destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            Dictionary<object, object> map = new Dictionary<object, object>(new ReferenceComparer());
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
                return CloneAsset(original, map);

            GameObject clone = CloneStructure(source, map);
            foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
                if (pair.Key is Component c)
                {
                    CopyFields(c, pair.Value, map);
                    if (c is Behaviour b)
                        ((Behaviour)pair.Value).m_Enabled = b.m_Enabled;
                }
            clone.name = source.name + "(Clone)";

            Transform t = clone.transform;
            if (parent != null)
            {
                t.AttachTo(parent);
            }
            else
            {
                clone.m_Scene = Engine.ActiveScene;
                if (!position.HasValue && source.transform.parent != null)
                {
                    t.localPosition = source.transform.position;
                    t.localRotation = source.transform.rotation;
                    t.localScale = source.transform.lossyScale;
                }
            }
            if (position.HasValue)
                t.position = position.Value;
            if (rotation.HasValue)
                t.rotation = rotation.Value;
            Lifecycle.OnActiveChanged(clone, false);
            return (Object)map[original];
        }

        /// <summary>Copies the objects, transforms and component instances of a tree, in the prefab scene so no script runs yet.</summary>
        private static GameObject CloneStructure(GameObject source, Dictionary<object, object> map)
        {
            GameObject clone = new GameObject(source.name, Engine.PrefabScene);
            clone.m_ActiveSelf = source.m_ActiveSelf;
            clone.tag = source.tag;
            clone.layer = source.layer;
            clone.hideFlags = source.hideFlags;
            if (source.transform.GetType() != typeof(Transform))
                clone.AddComponent(source.transform.GetType());
            map[source] = clone;
            foreach (Component c in source.m_Components)
            {
                if (c is Transform)
                {
                    map[c] = clone.transform;
                    continue;
                }
                Component copy = GameObject.NewComponent(c.GetType());
                clone.AttachComponent(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.m_Children)
                CloneStructure(child.gameObject, map).transform.AttachTo(clone.transform);
            return clone;
        }

        private static Object CloneAsset(Object original, Dictionary<object, object> map)
        {
            Type type = original.GetType();
            Object clone;
            try
            {
                clone = (Object)Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                clone = (Object)RuntimeHelpers.GetUninitializedObject(type);
                clone.RenewInstanceID();
            }
            map[original] = clone;
            CopyFields(original, clone, map);
            clone.name = original.name + "(Clone)";
            clone.hideFlags = original.hideFlags;
            if (clone is ScriptableObject asset)
                Lifecycle.AwakenAsset(asset);
            return clone;
        }

        private static bool IsEngineType(Type t) => t.Assembly == typeof(Object).Assembly;

        /// <summary>Copies the serialized fields of source into target, from the most derived type down to the engine's base classes.</summary>
        private static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            (source as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            for (Type t = source.GetType(); t != null && !Lifecycle.IsEngineBase(t); t = t.BaseType)
            {
                bool engine = IsEngineType(t);
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsDefined(typeof(NonSerializedAttribute), false))
                        continue;
                    if (!engine && (field.IsInitOnly || !(field.IsPublic || field.IsDefined(typeof(SerializeField), false) || field.IsDefined(typeof(SerializeReference), false))))
                        continue;
                    object value = CopyValue(field.GetValue(source), engine, map);
                    if (value != Skip)
                        field.SetValue(target, value);
                }
            }
            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        private static object CopyValue(object value, bool engine, Dictionary<object, object> map)
        {
            // A null field stays null in the copy, even where its declared type is a
            // [Serializable] class; Unity's serializer fills such a field with a new instance
            // unless the field is [SerializeReference].
            if (value == null)
                return null;
            if (value is Object obj)
                return map.TryGetValue(obj, out object mapped) ? mapped : obj;
            Type type = value.GetType();
            if (type.IsValueType || value is string)
                return value;
            // An instance reached twice, from two fields or through a cycle, is copied once and
            // that copy is shared. Unity's serializer, outside [SerializeReference], writes each
            // field's value separately, so in Unity the copies no longer share an instance.
            if (map.TryGetValue(value, out object copied))
                return copied;
            if (value is Array array)
            {
                if (array.Rank != 1)
                    return engine ? value : Skip;
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++)
                {
                    object element = CopyValue(array.GetValue(i), engine, map);
                    copy.SetValue(element == Skip ? null : element, i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                map[value] = list;
                foreach (object item in (IList)value)
                {
                    object element = CopyValue(item, engine, map);
                    list.Add(element == Skip ? null : element);
                }
                return list;
            }
            if ((type.IsDefined(typeof(SerializableAttribute), false) || IsEngineType(type)) && type.Assembly != typeof(object).Assembly && !(value is Delegate))
            {
                object copy;
                try
                {
                    // The copy takes the value's runtime type. Unity, outside
                    // [SerializeReference], rebuilds it as the field's declared type and drops the
                    // fields a subclass adds.
                    copy = Activator.CreateInstance(type, true);
                }
                catch (MissingMethodException)
                {
                    copy = RuntimeHelpers.GetUninitializedObject(type);
                }
                map[value] = copy;
                CopyFields(value, copy, map);
                return copy;
            }
            return engine ? value : Skip;
        }
    }
}
