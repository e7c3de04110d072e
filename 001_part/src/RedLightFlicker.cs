/*
 * Sets the attached light to a random 0–3 intensity each time ChangeIntensity is called.
 */
using UnityEngine;

[RequireComponent(typeof(Light))]
public class RedLightFlicker : MonoBehaviour
{

    Light m_PointLight;

    void Start()
    {
        m_PointLight = gameObject.GetComponent<Light>();
    }

    public void ChangeIntensity()
    {
        m_PointLight.intensity = UnityEngine.Random.Range(0.0f, 3.0f);
    }
}
