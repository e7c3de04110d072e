/* Stand-in for Unity's physics: colliders as world-space boxes, Physics.Raycast against them (with layer masks) and
 * trigger enter/exit sent by the frame driver. Bodies do not move by themselves. */
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public abstract class Collider : Behaviour
    {
        internal static readonly List<Collider> all = new List<Collider>();

        public bool isTrigger;

        protected Collider() { all.Add(this); }

        /// <summary>The world-space box around the collider.</summary>
        public abstract Bounds bounds { get; }

        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                Matrix4x4 m = transform.localToWorldMatrix;
                Bounds b = new Bounds(m.MultiplyPoint3x4(center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                    b.Encapsulate(m.MultiplyPoint3x4(center + Vector3.Scale(corner, size)));
                }
                return b;
            }
        }
    }

    public class Rigidbody : Component
    {
        public bool useGravity = true;
        public bool isKinematic;
        public Vector3 velocity;
    }

    public static class Physics
    {
        static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            // The default mask -1 includes every layer, whereas Unity's overloads without a mask
            // use Physics.DefaultRaycastLayers, which leaves out the Ignore Raycast layer.
            return Raycast(ray, out hitInfo, float.PositiveInfinity, -1);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            return Raycast(ray, out hitInfo, maxDistance, -1);
        }

        /// <summary>The nearest active collider on a layer of layerMask whose box the ray enters within maxDistance.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            hitInfo.distance = float.PositiveInfinity;
            foreach (Collider c in Live())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                float d;
                // Each collider is hit as its axis-aligned world box, so rotated or mesh shapes
                // are hit where Unity would miss, and a ray starting inside a box hits it at
                // distance 0, where Unity ignores that collider.
                if (c.bounds.IntersectRay(ray, out d) && (d = Mathf.Max(d, 0f)) <= maxDistance && d < hitInfo.distance)
                {
                    hitInfo.distance = d;
                    hitInfo.collider = c;
                    hitInfo.point = ray.origin + ray.direction * d;
                }
            }
            return hitInfo.collider != null;
        }

        static List<Collider> Live()
        {
            Collider.all.RemoveAll(c => c == null);
            return Collider.all.FindAll(c => c.isActiveAndEnabled);
        }

        internal static void Reset() { touching.Clear(); }

        /// <summary>
        /// Called by the frame driver after the updates: sends OnTriggerEnter/OnTriggerExit(Collider)
        /// to both sides of each pair of overlapping boxes where one is a trigger and one has a Rigidbody.
        /// </summary>
        internal static void Step()
        {
            List<Collider> live = Live();
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider a = live[i], b = live[j];
                    if ((a.isTrigger || b.isTrigger) && (a.attachedRigidbody != null || b.attachedRigidbody != null)
                        && a.attachedRigidbody != b.attachedRigidbody && a.bounds.Intersects(b.bounds))
                    {
                        now.Add((a, b));
                    }
                }
            }
            // No OnTriggerStay is sent while a pair keeps overlapping, unlike Unity, which sends
            // it each physics step.
            foreach ((Collider, Collider) p in now)
            {
                if (!touching.Contains(p)) Send("OnTriggerEnter", p);
            }
            foreach ((Collider, Collider) p in touching)
            {
                if (!now.Contains(p) && p.Item1 != null && p.Item2 != null) Send("OnTriggerExit", p);
            }
            touching.Clear();
            touching.UnionWith(now);
        }

        static void Send(string message, (Collider a, Collider b) p)
        {
            Send(p.a.gameObject, message, p.b);
            Send(p.b.gameObject, message, p.a);
        }

        static void Send(GameObject go, string message, Collider other)
        {
            foreach (MonoBehaviour mb in go.m_Components.FindAll(c => c is MonoBehaviour))
            {
                MethodInfo m = mb.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(Collider) }, null);
                if (m != null && mb.isActiveAndEnabled) m.Invoke(mb, new object[] { other });
            }
        }
    }
}
