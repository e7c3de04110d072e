/*
 * Drives a damage gauge: the slider shows damageTotal, a gradient sets the fill colour, and a
 * smoke particle object switches on at high damage.
 */
using UnityEngine;
using UnityEngine.UI;

public class DamageMeter : MonoBehaviour
{
    public GameObject playerVehicle;
    public GameObject damageParticle;

    public Slider healthSlider;
    public Gradient gradient;
    public Image fill;

    public float testHealthMultiplyer = 2f;

    public float healthTotal;
    public float damageTotal;

    void Start()
    {
        Debug.Log("SEE ME - needs BaseCarController GameObject with script");
        // The maximum is healthTotal times the multiplier, e.g. 100 × 2 = 200.
        healthSlider.maxValue = healthTotal * testHealthMultiplyer;
        fill.color = gradient.Evaluate(1f);
        Debug.Log("health total = " + healthTotal);

    }

    void Update()
    {
        Debug.Log("SEE ME - needs BaseCarController GameObject with script");

        // Convert damage float to whole number
        damageTotal = Mathf.FloorToInt(damageTotal);

        // Display current damage value on damage meter
        healthSlider.value = damageTotal;

        // Change colour of gauge fill
        fill.color = gradient.Evaluate(healthSlider.normalizedValue);

        //smoke billowing
        if (healthSlider.normalizedValue > 0.65f)
        {
            damageParticle.SetActive(true);
        }
        else
        {
            damageParticle.SetActive(false);
        }

    }
}
