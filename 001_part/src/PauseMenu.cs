/*
 * Pauses and resumes the game from either the P key or a button. Both flip the same pauseToggle,
 * so the menu root and the time scale stay in step.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class PauseMenu : MonoBehaviour
{
    public GameObject root;
    
    private bool pauseToggle;

    void Start()
    {
        root.SetActive(false);
        pauseToggle = false;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.P))
        {
            // Toggle pause menu when pressing down on the "P" key
            pauseToggle = !pauseToggle;
            root.SetActive(pauseToggle);
            // Update keeps running at a time scale of 0, so P can still unpause.
            StartStopTime();
        }
    }

    public void LoadFrontEnd()
    {
        Time.timeScale = 1f;
        SceneManager.LoadScene(0);
    }

    public void PauseButtonToggle()
    {
        // Toggle pause menu when clicking the pause button
        pauseToggle = !pauseToggle;
        root.SetActive(pauseToggle);
        StartStopTime();
    }

    public void StartStopTime()
    {
        // Pause game
        if (pauseToggle == true)
        {
            // Freezes everything driven by scaled time, including physics.
            Time.timeScale = 0f;
        }

        // Resume game
        else
        {
            Time.timeScale = 1f;
        }
    }
}
