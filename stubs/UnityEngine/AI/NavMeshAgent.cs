/* Stand-in for UnityEngine.AI: a NavMeshAgent that walks in a straight line over flat ground to its destination at
 * its speed, stepped by the frame driver, and a NavMeshObstacle that only keeps its state. */
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        internal static readonly List<NavMeshAgent> all = new List<NavMeshAgent>();

        public float speed = 3.5f;
        public float stoppingDistance;
        public Vector3 velocity;
        Vector3 _destination;
        bool _hasPath;

        public NavMeshAgent() { all.Add(this); }

        public Vector3 destination
        {
            get { return _destination; }
            set { SetDestination(value); }
        }

        /// <summary>Paths are found at once, so none is ever pending.</summary>
        public bool pathPending { get { return false; } }

        public float remainingDistance
        {
            get { return _hasPath ? Vector3.Distance(transform.position, _destination) : 0f; }
        }

        /// <summary>The navmesh is flat: the destination is taken at the agent's own height.</summary>
        public bool SetDestination(Vector3 target)
        {
            _destination = new Vector3(target.x, transform.position.y, target.z);
            _hasPath = true;
            return true;
        }

        public void ResetPath()
        {
            _hasPath = false;
            velocity = Vector3.zero;
        }

        /// <summary>Moves each active agent by speed * Time.deltaTime towards its destination, facing its way.</summary>
        internal static void Step()
        {
            all.RemoveAll(a => a == null);
            foreach (NavMeshAgent a in all.ToArray())
            {
                if (a != null && a.isActiveAndEnabled) a.Move(Time.deltaTime);
            }
        }

        void Move(float dt)
        {
            velocity = Vector3.zero;
            if (!_hasPath || dt <= 0f) return;
            Vector3 to = _destination - transform.position;
            float left = to.magnitude - stoppingDistance;
            if (left <= 0f) return;
            Vector3 dir = to / to.magnitude;
            float step = Mathf.Min(speed * dt, left);
            transform.position += dir * step;
            velocity = dir * (step / dt);
            Vector3 flat = new Vector3(dir.x, 0f, dir.z);
            if (flat.sqrMagnitude > 0f) transform.rotation = Quaternion.LookRotation(flat);
        }
    }

    public class NavMeshObstacle : Behaviour
    {
    }
}
