/*
 * The game's hub on the object named "GameManager", kept across scene loads with the interface
 * manager beside it. It holds the references the other scripts reach through GM (the input
 * handler, interface, simulation, inventories and the loaded shop Scene), the money, reputation
 * and day count, and the game clock: while a scene is being played the clock runs clockSpeed game
 * minutes per second of game time, kept as "HH:mm" in timeString, and a new day starts at midnight.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : MonoBehaviour
{
    public InteractionHandler IH;
    public InterfaceManager IM;
    public Simulation SIM;
    public TrackInventory TINV;
    public Inventory INV;
    [HideInInspector] public Scene SN;

    public bool inScene;
    public bool initInventory;
    public int funds = 1000;
    public int reputation;
    public int days = 1;
    public string timeString = "08:00";
    public float clockSpeed = 1f;
    private float minutes;

    void Start()
    {
        // Simulation saves the funds under "funds" after each order.
        if (PlayerPrefs.HasKey("funds"))
        {
            funds = PlayerPrefs.GetInt("funds");
        }
        string[] hm = timeString.Split(':');
        minutes = int.Parse(hm[0]) * 60 + int.Parse(hm[1]);
    }

    void Update()
    {
        if (!inScene)
        {
            return;
        }
        minutes += Time.deltaTime * clockSpeed;
        if (minutes >= 24 * 60)
        {
            minutes -= 24 * 60;
            days++;
        }
        int m = (int)minutes;
        timeString = (m / 60).ToString("00") + ":" + (m % 60).ToString("00");
    }

    /// <summary>
    /// Leaves the played scene for the front end at build index 0 and shows its front panel again.
    /// </summary>
    public void LoadMain()
    {
        inScene = false;
        IM.FrontPanel.SetActive(true);
        SceneManager.LoadScene(0);
    }
}
