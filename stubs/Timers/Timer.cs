/* Stand-in for the third-party Timers asset: a timer calls its action after its interval of scaled game time, once or
 * again and again, for as long as its owner lives. */
using UnityEngine;
using UnityEngine.Events;

namespace Timers
{
    public class Timer
    {
        /// <summary>A timer set up in the Inspector, as GUI_TimersList holds them.</summary>
        [System.Serializable]
        public class Descriptor
        {
            public float Interval = 1f;
            public bool Loop;
            public UnityEvent Callback = new UnityEvent();
        }

        internal Object owner;
        internal float interval, left;
        internal bool loop, scaled;
        internal UnityAction action;
    }
}
