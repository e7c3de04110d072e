/*
 * Cycles through the spectator cameras with the C key and keeps exactly one active, with i holding
 * its index. Start needs at least one camera in the array.
 */
using UnityEngine;
using UnityEngine.UI;

public class CameraSpectate : MonoBehaviour
{
    public GameObject[] spectatorCamera;
    private int i;

    void Start()
    {
        i = 0;

        for (int j = 0; j < spectatorCamera.Length; j++)
        {
            spectatorCamera[j].SetActive(false);
        }

        spectatorCamera[0].SetActive(true);
    }

    void Update()
    {
        CameraSwap();   
    }
    
    public void CameraSwap()
    {
        if (Input.GetKeyDown(KeyCode.C))
        {
            spectatorCamera[i].SetActive(false);
            i++;

            // Wraps back to the first camera, so three cameras run 0, 1, 2, 0.
            if(i == spectatorCamera.Length)
            {
                i = 0;
            }

            spectatorCamera[i].SetActive(true);
        }
        
    }
}
