/* Stand-in for the third-party Timers asset's TimersManager: runs every timer from one hidden object that survives
 * scene loads, and drops a timer once its owner is destroyed. */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Timers
{
    public class TimersManager : MonoBehaviour
    {
        static TimersManager runner;
        readonly List<Timer> timers = new List<Timer>();

        public static void SetTimer(Object owner, float interval, UnityAction action)
        {
            SetTimer(owner, interval, action, false, true);
        }

        /// <summary>loop: call again every interval; scaled: count Time.deltaTime rather than unscaled time.</summary>
        public static void SetTimer(Object owner, float interval, UnityAction action, bool loop, bool scaled)
        {
            if (runner == null)
            {
                GameObject go = new GameObject("TimersManager");
                DontDestroyOnLoad(go);
                runner = go.AddComponent<TimersManager>();
            }
            runner.timers.Add(new Timer { owner = owner, interval = interval, left = interval, action = action, loop = loop, scaled = scaled });
        }

        public static void SetLoopableTimer(Object owner, float interval, UnityAction action)
        {
            SetTimer(owner, interval, action, true, true);
        }

        public static void AddTimers(Object owner, List<Timer.Descriptor> descriptors)
        {
            foreach (Timer.Descriptor d in descriptors)
            {
                SetTimer(owner, d.Interval, d.Callback.Invoke, d.Loop, true);
            }
        }

        void Update()
        {
            foreach (Timer t in timers.ToArray())
            {
                if (t.owner == null)
                {
                    timers.Remove(t);
                    continue;
                }
                t.left -= t.scaled ? Time.deltaTime : Time.unscaledDeltaTime;
                if (t.left > 0f) continue;
                if (t.loop) t.left += t.interval; else timers.Remove(t);
                t.action();
            }
        }
    }
}
