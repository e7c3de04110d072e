/*
 * Flickers the attached light by setting a random intensity from 0 to 3 every 0.1 seconds, then
 * removes this component after five seconds.
 */
using UnityEngine;
using Timers;

[RequireComponent(typeof(Light))]
public class BlueLightFlicker : MonoBehaviour
{

    Light m_PointLight;

    void Start()
    {
        m_PointLight = gameObject.GetComponent<Light>();
        TimersManager.SetLoopableTimer(this, 0.1f, ChangeIntensity);
        TimersManager.SetTimer(this, 5f, () => { Destroy(this); });
    }

    void ChangeIntensity()
    {
        m_PointLight.intensity = UnityEngine.Random.Range(0.0f, 3.0f);
    }
}
