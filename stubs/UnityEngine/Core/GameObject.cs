/* Stand-in for Unity's GameObject: a named, tagged node of the scene hierarchy holding a Transform and components,
 * with SetActive driving the components' OnEnable/OnDisable and Find looking among the active objects. */
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed partial class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_Components = new List<Component>();
        [NonSerialized] internal bool m_ActiveSelf = true;
        /// <summary>The scene handle of a root object (UnityEngine.StandIn.Engine); a child belongs to its root's scene.</summary>
        [NonSerialized] internal int m_Scene;
        private string m_Tag = "Untagged";
        private Transform m_Transform;

        public GameObject(string name) : this(name, Engine.ActiveScene)
        {
        }

        internal GameObject(string name, int scene)
        {
            this.name = name;
            m_Scene = scene;
            m_Transform = new Transform();
            AttachComponent(m_Transform);
            Engine.Register(this);
        }

        public Transform transform => m_Transform;

        public GameObject gameObject => this;

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (!m_ActiveSelf || m_Destroyed)
                    return false;
                Transform parent = m_Transform.parent;
                return parent != null ? parent.gameObject.activeInHierarchy : m_Scene != Engine.PrefabScene;
            }
        }

        public string tag
        {
            get => m_Tag;
            set => m_Tag = string.IsNullOrEmpty(value) ? "Untagged" : value;
        }

        public int layer { get; set; }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value)
                return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            Lifecycle.OnActiveChanged(this, was);
        }

        internal void AttachComponent(Component component)
        {
            component.m_GameObject = this;
            m_Components.Add(component);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// A new component. One whose constructors all take parameters is made without running them, as Unity does;
        /// the constructors of its base classes without parameters still run.
        /// </summary>
        internal static Component NewComponent(Type type)
        {
            const System.Reflection.BindingFlags all = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
            if (type.GetConstructor(all, null, Type.EmptyTypes, null) != null)
                return (Component)Activator.CreateInstance(type, true);
            object component = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            Type baseType = type.BaseType;
            while (baseType.GetConstructor(all, null, Type.EmptyTypes, null) == null)
                baseType = baseType.BaseType;
            baseType.GetConstructor(all, null, Type.EmptyTypes, null).Invoke(component, null);
            return (Component)component;
        }

        /// <summary>Adds the component (and those its [RequireComponent] names); on an active object its Awake and OnEnable run at once.</summary>
        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent required in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (required.m_Type0 != null && GetComponent(required.m_Type0) == null)
                    AddComponent(required.m_Type0);
            Component component = NewComponent(componentType);
            if (component is Transform transform)
            {
                // A RectTransform replaces the plain Transform, keeping its place in the hierarchy.
                m_Transform.CopyTo(transform);
                m_Components[m_Components.IndexOf(m_Transform)] = transform;
                transform.m_GameObject = this;
                m_Transform.m_Destroyed = true;
                m_Transform = transform;
                return transform;
            }
            AttachComponent(component);
            if (activeInHierarchy)
                Lifecycle.Awaken(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
                if (c is T t && !c.m_Destroyed)
                    return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c) && !c.m_Destroyed)
                    return c;
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        /// <summary>The first T on this object or a parent, looking only at active objects.</summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = m_Transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy)
                    continue;
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return default;
        }

        /// <summary>
        /// The first active GameObject named name; a name with '/' is a path whose last part is the object and
        /// the parts before it are its parents (a leading '/' anchors the path at a root).
        /// </summary>
        public static GameObject Find(string name)
        {
            bool anchored = name.StartsWith("/");
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in Engine.SceneGameObjects())
            {
                if (!go.activeInHierarchy || go.name != parts[parts.Length - 1])
                    continue;
                Transform t = go.transform;
                int i = parts.Length - 2;
                for (; i >= 0; i--)
                {
                    t = t.parent;
                    if (t == null || t.name != parts[i])
                        break;
                }
                if (i < 0 && (!anchored || t.parent == null))
                    return go;
            }
            return null;
        }
    }
}
