/* Stand-in for Unity's Component: something attached to a GameObject, forwarding name, tag and GetComponent to it. */
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject m_GameObject;
        // Lifecycle state kept by UnityEngine.StandIn.Lifecycle.
        [NonSerialized] internal bool m_Awoken;
        [NonSerialized] internal bool m_EnableCalled;
        [NonSerialized] internal bool m_Started;

        /// <summary>
        /// Unlike Unity, which throws MissingReferenceException when a destroyed component's
        /// members are used, these members never check m_Destroyed and keep forwarding to
        /// m_GameObject.
        /// </summary>
        public GameObject gameObject => m_GameObject;

        public Transform transform => m_GameObject?.transform;

        public override string name
        {
            get => m_GameObject != null ? m_GameObject.name : base.name;
            set
            {
                if (m_GameObject != null)
                    m_GameObject.name = value;
                else
                    base.name = value;
            }
        }

        public string tag
        {
            get => m_GameObject.tag;
            set => m_GameObject.tag = value;
        }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();

        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);

        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
    }
}
