/* Stand-in for Unity's Animator: parameters (bools and triggers) and a current state on layer 0 that follows the
 * transitions its controller lists; nothing is animated. */
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string name;

        public bool IsName(string name) { return this.name == name; }
    }

    public partial class Animator : Behaviour
    {
        /// <summary>
        /// Stands in for the controller asset: transitions as { from state ("" for any), parameter,
        /// to state }. A bool parameter must be true, or false when written "!name"; a trigger is
        /// used up by the transition it fires.
        /// </summary>
        public List<string[]> transitions = new List<string[]>();
        public string state = "";
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly HashSet<string> triggers = new HashSet<string>();

        public bool GetBool(string name)
        {
            bool v;
            return bools.TryGetValue(name, out v) && v;
        }

        public void SetBool(string name, bool value)
        {
            bools[name] = value;
            Advance();
        }

        public void SetTrigger(string name)
        {
            triggers.Add(name);
            Advance();
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { name = state };
        }

        void Advance()
        {
            for (int steps = 0; steps < 8; steps++)
            {
                string[] t = transitions.Find(Fires);
                if (t == null) return;
                triggers.Remove(t[1]);
                state = t[2];
            }
        }

        bool Fires(string[] t)
        {
            if (t[0] != "" && t[0] != state) return false;
            if (triggers.Contains(t[1])) return true;
            bool want = !t[1].StartsWith("!");
            return t[2] != state && GetBool(t[1].TrimStart('!')) == want;
        }
    }
}
