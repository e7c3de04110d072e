/*
 * Menu actions: Testquit returns to the scene at build index 0, and Start caches the GameManager.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GameMenu : MonoBehaviour
{
    public GameManager GM;
    
    void Start()
    {
        GM = GameObject.Find("GameManager").GetComponent<GameManager>();
    }

    void Update()
    {

    }

    public void Testquit()
    {
        SceneManager.LoadScene(0);
    }
}
