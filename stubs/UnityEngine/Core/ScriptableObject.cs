/* Stand-in for Unity's ScriptableObject: a data object outside the scenes; CreateInstance calls its Awake and OnEnable,
 * destroying it calls OnDisable and OnDestroy. */
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public partial class ScriptableObject : Object
    {
        [NonSerialized] internal bool m_EnableCalled;

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
            Lifecycle.AwakenAsset(instance);
            return instance;
        }
    }
}
