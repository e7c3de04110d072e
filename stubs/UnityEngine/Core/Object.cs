/* Stand-in for Unity's Object: the base of everything the engine owns, with Unity's destroyed-is-null equality,
 * Destroy at the end of the frame, DestroyImmediate and Instantiate copying a GameObject tree with its components' fields. */
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Object
    {
        private static int nextInstanceID;

        [NonSerialized] private int m_InstanceID = --nextInstanceID;
        [NonSerialized] internal bool m_Destroyed;
        [NonSerialized] private string m_Name = "";

        public virtual string name
        {
            get => m_Name;
            set => m_Name = value ?? "";
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_InstanceID;

        internal void RenewInstanceID()
        {
            m_InstanceID = --nextInstanceID;
        }

        private static bool CompareBaseObjects(Object lhs, Object rhs)
        {
            bool lhsNull = (object)lhs == null || lhs.m_Destroyed;
            bool rhsNull = (object)rhs == null || rhs.m_Destroyed;
            if (lhsNull || rhsNull)
                return lhsNull && rhsNull;
            return ReferenceEquals(lhs, rhs);
        }

        public static bool operator ==(Object x, Object y) => CompareBaseObjects(x, y);

        public static bool operator !=(Object x, Object y) => !CompareBaseObjects(x, y);

        public static implicit operator bool(Object exists) => !CompareBaseObjects(exists, null);

        public override bool Equals(object other)
        {
            if (other != null && !(other is Object))
                return false;
            return CompareBaseObjects(this, other as Object);
        }

        public override int GetHashCode() => m_InstanceID;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        /// <summary>Destroys the object at the end of the current frame (after LateUpdate).</summary>
        public static void Destroy(Object obj) => Engine.ScheduleDestroy(obj);

        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);

        /// <summary>
        /// The allowDestroyingAssets flag is dropped, so this overload acts like the one above.
        /// Unity refuses to destroy an asset unless the flag is true and logs an error instead.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => Engine.DestroyNow(obj);

        /// <summary>Moves the object's root GameObject out of the scenes that SceneManager unloads.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Here an object that has a parent moves its whole root out of unloading. Unity acts
            // only on root GameObjects or on components of root GameObjects, and logs a warning
            // for any other object.
            if (go != null)
                go.transform.root.gameObject.m_Scene = Engine.DontDestroyOnLoadScene;
        }

        public static Object Instantiate(Object original) => Instantiation.Instantiate(original, null, false, null, null);

        public static Object Instantiate(Object original, Transform parent) => Instantiation.Instantiate(original, parent, false, null, null);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            Instantiation.Instantiate(original, null, true, position, rotation);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) =>
            Instantiation.Instantiate(original, parent, true, position, rotation);

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Instantiate((Object)original, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Instantiate((Object)original, position, rotation, parent);

        /// <summary>The components of type T (or the GameObjects, for T = GameObject) in the loaded scenes.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject go in Engine.SceneGameObjects())
            {
                if (!includeInactive && !go.activeInHierarchy)
                    continue;
                if (go is T asT)
                    found.Add(asT);
                foreach (Component c in go.m_Components)
                    if (c is T t)
                        found.Add(t);
            }
            return found.ToArray();
        }
    }
}
