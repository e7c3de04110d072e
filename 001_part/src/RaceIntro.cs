/*
 * Hides the countdown camera and screen at start and shows both when G is pressed; nothing here
 * hides them again, so further presses change nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class RaceIntro : MonoBehaviour
{
    public GameObject countdownScreen;
    public GameObject countdownCamera;
    // Start is called before the first frame update
    void Start()
    {
        // Intro - Camera in the sky
        countdownCamera.SetActive(false);

        // Countdown before race starts
        countdownScreen.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.G))
        {
            countdownCamera.SetActive(true);

            countdownScreen.SetActive(true);
        }
    }
}
