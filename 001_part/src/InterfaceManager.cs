/*
 * Drives menu switching, panel toggles, level choice, UI sounds and quitting from one object that
 * is kept across scene loads. Buttons call its public methods. The inventory panel and the track
 * editor panel close each other, and they write trackedit and overPanel on GM.IH. The unpacking,
 * serving and isPaused flags block these toggles.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.SceneManagement;

public class InterfaceManager : MonoBehaviour
{

    public GameManager GM;
    public UIMenu currentMenu;
    [Header("Elements")]
    public GameObject FrontPanel;   //blocks climate
    public GameObject InventoryPanel, TrackEdPanel, MainMenuScreen, OptionsScreen, PracticeScreen;  //panel toggles
    public GameObject MenuPractice; //practice level panel
    public GameObject Loading;  //for Practice climates
    public AudioSource audioSource;
    public AudioClip click_snd, position_snd, cancel_snd, sale_snd, nosale_snd, timeclk_snd, deliver_snd;

    public TextMeshProUGUI selLabel;	
	public int scene;
	public bool isPaused;
    /// <summary>
    /// The first instance claims this slot. Any later copy, such as one in a newly loaded scene,
    /// destroys its own GameObject in Awake, and the kept one shows the front end's main menu again.
    /// </summary>
    private static InterfaceManager instance;   //keep alive between climates
    void Awake()
    {
        if (instance != null && instance != this)
        {
            instance.FrontPanel.SetActive(true);
            instance.Loading.SetActive(false);
            instance.ShowMenu(instance.MainMenuScreen.GetComponent<UIMenu>());
            Destroy(this.gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(this.gameObject);
    }

    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        // currentMenu is passed as its own argument, so ShowMenu closes it and reopens it, leaving
        // it open.
        ShowMenu(currentMenu);
        selLabel.text = scene.ToString();
    }
    void Update()
    {
        // The T key toggles the inventory with the same checks as its button.
        if(Application.isPlaying && Input.GetKeyDown("t"))
        {
            ShowInventory();
        }
    }
    public void ShowMenu(UIMenu menu)
    {
        if(Application.isPlaying)
        {
            // Only one UIMenu is open at a time, because the previous one is closed before the new
            // one opens.
            if(currentMenu != null)
            {
                currentMenu.IsOpen = false;
            }
            currentMenu = menu;
            currentMenu.IsOpen = true;
        }
    }
	
    public void PracticePlay()
    {
	    // inScene is cleared before the load, so the input handling gated on it stays off until
	    // something sets it again.
	    GM.inScene = false;
        FrontPanel.SetActive(false);
        InventoryPanel.SetActive(false);
	    // scene is a build index chosen with SetScene.
	    SceneManager.LoadScene(scene);
    }
    public void SetScene(int level)
    {
	    scene=level;
	    selLabel.text=scene.ToString();
	    Debug.Log("scene value is "+scene.ToString());
    }
    public void PlaySound()
    {
    		audioSource.clip = click_snd;
    		audioSource.Play();
    }
    public void CloseAll()
    {
	    if(!GM.SN.unpacking && !GM.SN.serving)
	    {
	    	GM.IH.overPanel=false;
	    	InventoryPanel.SetActive(false);
	    	TrackEdPanel.SetActive(false);
	    	GM.SN.trackBox.SetActive(false);
	    	GM.TINV.picker.SetActive(false);
	    	GM.SN.LeftPanel.SetActive(true);
	    	GM.IH.trackedit=false;
	    }
    }
    public void ShowInventory()
    {
	    if(!GM.SN.unpacking && !GM.SN.serving && !GM.IM.isPaused)
	    {
	    	GM.INV.IUI.HideItemImg();
	    	GM.INV.IUI.HideGrps();
	    	// When the panel opens, every item button in itemListContainer is disabled and the
	    	// track editor is closed, which ends trackedit. The click sound plays on both open and
	    	// close.
	    	InventoryPanel.SetActive(!InventoryPanel.activeSelf);
	        if(InventoryPanel.activeSelf)
	        {
		    	foreach(Transform itemButton in GM.INV.IUI.itemListContainer)
                {
                    Button uiButton = itemButton.GetComponent<Button>();
                
                    if (uiButton != null)
                    {
                        uiButton.enabled = false;
                        uiButton.interactable = false;
                    }
                }
                TrackEdPanel.SetActive(false);
                GM.SN.trackBox.SetActive(false);
                GM.TINV.picker.SetActive(false);
                GM.SN.LeftPanel.SetActive(true);
                GM.IH.trackedit=false;
	    	}
	    	audioSource.clip = click_snd;
	    	audioSource.Play();
	    }
    }
    public void ToggleLeft()
    {
	    audioSource.clip = click_snd;
	    audioSource.Play();
	if(GM.inScene && GM.SN.LeftPanel!=null)
	{
	    GM.SN.LeftPanel.SetActive(!GM.SN.LeftPanel.activeSelf);
        if(!GM.SN.LeftPanel.activeSelf)
        {
            GM.IH.overPanel=false;
        }
	}
	else
	{
	    // The click sound has already played even when this error path is taken.
	    Debug.LogError("❌ Target object not assigned!");
	    return;
	}
    }
    public void ShowTrackEd()
    {
	    if(!GM.SN.unpacking && !GM.SN.serving && !GM.IM.isPaused)
	    {
	    	// Opening the editor hides the left panel and the inventory, shows trackBox and
	    	// picker, and sets trackedit. Closing it reverses each of these.
	    	TrackEdPanel.SetActive(!TrackEdPanel.activeSelf);
	    	audioSource.clip = click_snd;
	    	audioSource.Play();

	        if(TrackEdPanel.activeSelf)
	        {
	        	    GM.SN.trackBox.SetActive(true);
                GM.TINV.picker.SetActive(true);
                GM.SN.LeftPanel.SetActive(false);
                InventoryPanel.SetActive(false);
                GM.IH.trackedit = true;
                 print(" t ed on "); }
	        if (!TrackEdPanel.activeSelf)
	        {
		        GM.SN.trackBox.SetActive(false);
			GM.TINV.picker.SetActive(false);
			GM.SN.LeftPanel.SetActive(true);
			GM.IH.trackedit = false;

	    	}
	    }
    }
    public void MaxQuit()
    {
	    Application.Quit();	//will work in export only
    }
}
