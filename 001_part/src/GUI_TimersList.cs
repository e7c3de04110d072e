/*
 * Registers the Inspector-set timer descriptors with TimersManager under this component at Start.
 */
using Timers;
using System.Collections.Generic;
using UnityEngine;

public class GUI_TimersList : MonoBehaviour
{
    [SerializeField]
    public List<Timer.Descriptor> Timers = new List<Timer.Descriptor>();

    protected virtual void Start()
    {
        TimersManager.AddTimers(this, Timers);
    }
}
