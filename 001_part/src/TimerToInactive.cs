/*
 * Keeps an object hidden except for timed showings. Start hides it and stores the duration in t,
 * and each time it is shown it counts timeLeft down and hides itself at zero.
 */
using UnityEngine;

public class TimerToInactive : MonoBehaviour
{
    public float timeLeft;
    public float t;

    public bool timeTicking;

    private void Start()
    {
        timeTicking = true;
        t = timeLeft;
        if (gameObject.activeSelf)
        {
            gameObject.SetActive(false);
        }
        
    }

    private void Update()
    {
        if (timeTicking)
        {
            if (gameObject.activeSelf)
            {
                if (timeLeft > 0)
                {
                    timeLeft -= Time.deltaTime;
                }
                else
                {
                    timeLeft = 0;
                    gameObject.SetActive(false);
                    timeTicking = false;
                }
            }
        }
        
        // Right after hiding, timeLeft is restored from t, so the next showing lasts the full
        // duration again.
        if(timeTicking == false && gameObject.activeSelf == false)
        {
            timeTicking = true;
            timeLeft = t;
        }
        else
        {
            timeTicking = true;
        }

    }
}
