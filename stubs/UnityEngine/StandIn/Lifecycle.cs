/* Part of the Unity stand-in: finds the lifecycle methods (Awake, OnEnable, Start, Update, LateUpdate, OnDisable,
 * OnDestroy) of a component or ScriptableObject type by name, and calls them as objects are activated, enabled and destroyed. */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    internal static class Lifecycle
    {
        internal sealed class Methods
        {
            /// <summary>
            /// Only these seven messages are looked up and called; unlike Unity, FixedUpdate,
            /// OnValidate, OnApplicationQuit and the other messages are never called.
            /// </summary>
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy;
        }

        private static readonly Dictionary<Type, Methods> cache = new Dictionary<Type, Methods>();

        internal static Methods Of(Type type)
        {
            if (cache.TryGetValue(type, out Methods methods))
                return methods;
            methods = new Methods
            {
                Awake = Find(type, "Awake"),
                OnEnable = Find(type, "OnEnable"),
                Start = Find(type, "Start"),
                Update = Find(type, "Update"),
                LateUpdate = Find(type, "LateUpdate"),
                OnDisable = Find(type, "OnDisable"),
                OnDestroy = Find(type, "OnDestroy")
            };
            cache[type] = methods;
            return methods;
        }

        /// <summary>The parameterless instance method of that name, public or not, on the type or a script base class.</summary>
        private static MethodInfo Find(Type type, string name)
        {
            for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (m != null)
                    return m;
            }
            return null;
        }

        internal static bool IsEngineBase(Type t) =>
            t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(ScriptableObject) || t == typeof(Object) || t == typeof(object);

        /// <summary>Calls a lifecycle method; as in Unity, an exception is logged and the frame goes on. A Start returning IEnumerator runs as a coroutine.</summary>
        internal static void Call(object target, MethodInfo method)
        {
            if (method == null)
                return;
            try
            {
                object result = method.Invoke(target, null);
                if (result is IEnumerator routine && target is MonoBehaviour behaviour)
                    behaviour.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        private static bool IsEnabled(Component c) => !(c is Behaviour b) || b.m_Enabled;

        /// <summary>A component on an active object: Awake once, then OnEnable if it is enabled.</summary>
        internal static void Awaken(Component c)
        {
            if (c.m_Destroyed)
                return;
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                Call(c, Of(c.GetType()).Awake);
            }
            if (!c.m_Destroyed && !c.m_EnableCalled && IsEnabled(c) && c.gameObject.activeInHierarchy)
            {
                c.m_EnableCalled = true;
                Call(c, Of(c.GetType()).OnEnable);
            }
        }

        internal static void Disable(Component c)
        {
            if (!c.m_EnableCalled)
                return;
            c.m_EnableCalled = false;
            Call(c, Of(c.GetType()).OnDisable);
        }

        internal static void AwakenAsset(ScriptableObject asset)
        {
            Methods methods = Of(asset.GetType());
            Call(asset, methods.Awake);
            if (!asset.m_Destroyed)
            {
                asset.m_EnableCalled = true;
                Call(asset, methods.OnEnable);
            }
        }

        internal static void DestroyAsset(ScriptableObject asset)
        {
            Methods methods = Of(asset.GetType());
            if (asset.m_EnableCalled)
            {
                asset.m_EnableCalled = false;
                Call(asset, methods.OnDisable);
            }
            Call(asset, methods.OnDestroy);
            asset.m_Destroyed = true;
        }

        internal static void OnEnabledChanged(Behaviour b)
        {
            if (b.gameObject == null || !b.gameObject.activeInHierarchy)
                return;
            if (b.m_Enabled)
                Awaken(b);
            else
                Disable(b);
        }

        /// <summary>Fires Awake/OnEnable or OnDisable through the subtree of go when its activeInHierarchy changed from wasActive.</summary>
        internal static void OnActiveChanged(GameObject go, bool wasActive)
        {
            bool active = go.activeInHierarchy;
            if (active && !wasActive)
                Activate(go);
            else if (!active && wasActive)
                Deactivate(go);
        }

        private static void Activate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!go.activeInHierarchy)
                    return;
                Awaken(c);
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
                if (child.gameObject.m_ActiveSelf && go.activeInHierarchy)
                    Activate(child.gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                Disable(c);
                if (c is MonoBehaviour behaviour)
                    Engine.StopCoroutines(behaviour);
            }
            foreach (Transform child in go.transform.m_Children.ToArray())
                if (child.gameObject.m_ActiveSelf)
                    Deactivate(child.gameObject);
        }
    }
}
