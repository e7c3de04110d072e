/*
 * Slow-motion zone: entering the trigger while sp is at least timeSpeedTrigger slows time and
 * lights the fireworks, otherwise time resets. Leaving the zone or pressing T restores normal
 * speed.
 */
using UnityEngine;

public class TimeScaleTrigger : MonoBehaviour
{
    public GameObject playerVehicle;

    public GameObject[] firework;
    public float timeScaleAmount = 0.5f;

    public float timeSpeedTrigger;
    float sp;

    private void Start()
    {
        for (int i = 0; i < firework.Length; i++)
        {
            firework[i].SetActive(false);
        }
    }

    private void Update()
    {
        print("check here");

        // Press "T" to return to normal time
        if (Input.GetKeyDown(KeyCode.T))
        {
            TimeScaleReset();
        }

    }

    // Slow-mo zone
    private void OnTriggerEnter(Collider otherObject)
    {
        sp = playerVehicle.GetComponent<Rigidbody>().velocity.magnitude;
        if (sp >= timeSpeedTrigger)
        {
            Time.timeScale = timeScaleAmount;

            // Scales the physics step along with time so physics runs the same number of steps per
            // real second, e.g. 0.02 × 0.5 = 0.01.
            Time.fixedDeltaTime = 0.02f * Time.timeScale;

            for (int i = 0; i < firework.Length; i++)
            {
                firework[i].SetActive(true);
            }
        }
        else
        {
            TimeScaleReset();
        }

    }

    // normal time
    private void OnTriggerExit(Collider otherObject)
    {
        TimeScaleReset();
    }


    /// <summary>
    /// Restores both the time scale and the physics step, while the fireworks stay on.
    /// </summary>
    private static void TimeScaleReset()
    {
        Time.timeScale = 1f;
        Time.fixedDeltaTime = 0.02f;
    }
}
