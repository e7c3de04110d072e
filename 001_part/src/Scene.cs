/*
 * Drives the shop scene's on-screen controls. On start it binds itself to the GameManager, or
 * loads build index 0 if none exists, and each frame it refreshes the clock labels. When a
 * selection changes, ParseTargetButtons first hides every action button. It then shows or enables
 * hold, place, unpack or use according to the target's item type and state, and whether the
 * selected character is at the target and holding something. Button handlers play a sound and call
 * into the GameManager's input, inventory and simulation parts, and the unpacking and order flags
 * set here decide which buttons appear later.
 */
using System;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Scene : MonoBehaviour
{
	/// <summary>
	/// Found by name in Start rather than set in the Inspector; Update skips its work while this is
	/// still null.
	/// </summary>
	[HideInInspector]public GameManager GM;
	
	public GameObject intLits;
	public GameObject topLits;
    /// <summary>
    /// Replaced in Start by the object two levels above "Main Camera", and the same object is
    /// handed to the input handler.
    /// </summary>
    public GameObject camrig;
	public GameObject canvas;
	public GameObject sceneMenu;
	public GameObject pausescrn;
	public GameObject trackBox;

	public AudioSource audioSource;
	public AudioClip use_snd;
	public AudioClip hold_snd;
	public AudioClip place_snd;

	public GameObject spawnLoc;
	public GameObject dropLoc;
	public GameObject buyLoc;
	public GameObject exitLoc;

	public GameObject LeftPanel;
	[Header("Hover Elements")]
	public GameObject	hNamePanel;
	public TextMeshProUGUI		hoverName;

	[Header("Peep Elements")]
	public GameObject	sPeepPanel;
	public TextMeshProUGUI  peepName;
	public TextMeshProUGUI  peepTypeLab;


	public GameObject 		sTargetPanel;
	public TextMeshProUGUI  targetName;

	[Header("Target Elements")]
	public GameObject btn_use;
	public GameObject btn_hold;
	public GameObject btn_place;
	public GameObject btn_unpack;
	public TextMeshProUGUI lab_type;
	public TextMeshProUGUI lab_content;
	public TextMeshProUGUI lab_qty;
	public TextMeshProUGUI scn_msg;
	public GameObject scn_msg_panel;

	public TMP_Text lab_clock;
	public TextMeshProUGUI  lab_time;
	public TextMeshProUGUI  lab_funds;
	public TextMeshProUGUI  lab_rep;
	public TextMeshProUGUI  lab_day;

	public GameObject testobj;
	
	public List<GameObject> workPOIList = new List<GameObject>();   //work poi
	public List<GameObject> custPOIList = new List<GameObject>();   //cust poi
	public List<GameObject> petPOIList = new List<GameObject>();   //pet poi
	public List<GameObject> trkPOIList = new List<GameObject>();
	/// <summary>
	/// Set true by Btn_Unpack; while true, ParseTargetButtons no longer offers the use button on a
	/// workbench or desk.
	/// </summary>
	public bool unpacking = false;
	public bool serving = false;
	/// <summary>
	/// Set true when the desk's use button opens the order form.
	/// </summary>
	public bool order = false;
	/// <summary>
	/// Count for the current unpack: the held box's quantity for part boxes, or 4 for Asstorted
	/// boxes.
	/// </summary>
	public int numberof = 4;
	public int numbtoSell = 4;
	/// <summary>
	/// Scratch reference reused throughout to reach a Button component before toggling its
	/// interactable flag.
	/// </summary>
	Button btn;
	public bool haveit = false;
	/// <summary>
	/// Reset to 0 each time Btn_Unpack runs with a held object.
	/// </summary>
	public int stocknumb = 0;
	public int saleNumb = 0;
	
	void Start()
	{
		// Panels and buttons start hidden so nothing shows until a selection fills them in.
		HideButtons();
		sPeepPanel.SetActive(false);
		sTargetPanel.SetActive(false);
		trackBox.SetActive(false);
		scn_msg_panel.SetActive(false);
		
		// Without a GameManager object the shop cannot be wired up, so build index 0 is loaded
		// instead; the canvas below is activated on both branches.
		if(GameObject.Find("GameManager"))
		{
			GM = GameObject.Find("GameManager").GetComponent<GameManager>();
			// Requires the camera to have a parent and grandparent, because the rig is taken as
			// its parent's parent.
			camrig = GameObject.Find("Main Camera").transform.parent.parent.gameObject;
			GM.IH.cam = GameObject.Find("Main Camera").transform;
			GM.IH.camrig = camrig;
			
			GM.inScene = true;
			// Registers this component on the GameManager before the inventory and simulation
			// calls below run.
			GM.SN = gameObject.GetComponent<Scene>();
			
			GM.INV.IUI.UpdateInventoryUI();
			GM.SIM.LoadBoxes();
			GM.SIM.SpawnTimeCustomers();
			
			// Funds, reputation and day labels are written once here; nothing in this component
			// updates them afterwards.
			lab_funds.text = "$"+ GM.funds.ToString();
			lab_rep.text = "RP "+ GM.reputation.ToString();
			lab_day.text = "Day "+ GM.days.ToString();
			
			// The loading overlay is shown now and hidden two seconds later by Loading;
			// WaitForSeconds counts scaled time, so while paused the overlay stays up.
			StartCoroutine(Loading());
			GM.IM.Loading.SetActive(true);
			print("scene load");
			SceneManager.SetActiveScene(SceneManager.GetSceneByName("Shop"));
		}
		else
		{
			SceneManager.LoadScene(0);
		}
		canvas.SetActive(true);
	}
	
	IEnumerator Loading()
	{
		yield return new WaitForSeconds(2f); 
		GM.IM.Loading.SetActive(false);
	}
	void Update()
	{
		// Skips the clock while GM is unset, as happens after Start takes the build-index-0
		// branch.
		if(GM)
		{
			// Update the UI text with the time string from GameManager
			string formattedTime = ConvertTo12HourFormat(GM.timeString);
			lab_clock.text = formattedTime;
			lab_time.text = formattedTime;
		}
	}

	/// <summary>
	/// Requires exactly "HH:mm" in the current culture; for example "14:05" becomes "02:05 PM"
	/// under an English culture, while an input with seconds such as "14:05:00" fails and the
	/// fallback text is returned and shown in both clock labels.
	/// </summary>
	public static string ConvertTo12HourFormat(string time24)
	{
		// Try to parse the input time string as 24-hour time
		DateTime parsedTime;
		if (DateTime.TryParseExact(time24, "HH:mm", null, System.Globalization.DateTimeStyles.None, out parsedTime))
		{
			// Return the time in 12-hour format with AM/PM
			return parsedTime.ToString("hh:mm tt");
		}
		else
		{
			// Handle invalid time input
			return "Invalid time format";
		}
	}

	/// <summary>
	/// Resets all four action buttons to hidden and non-interactable; ParseTargetButtons calls this
	/// first so each case only has to turn on what applies.
	/// </summary>
	public void HideButtons()
	{
		btn_use.SetActive(false);
		btn_hold.SetActive(false);
		btn_place.SetActive(false);
		btn_unpack.SetActive(false);
		btn = btn_use.GetComponent<Button>();
		btn.interactable = false;
		btn = btn_hold.GetComponent<Button>();
		btn.interactable = false;
		btn = btn_place.GetComponent<Button>();
		btn.interactable = false;
		btn = btn_unpack.GetComponent<Button>();
		btn.interactable = false;
	}
	
//toggle target button actives
	public void ParseTargetButtons()
	{
		HideButtons();
		
		// Runs only with both a target and a selected character whose type is not Customer;
		// otherwise all buttons stay hidden and the target labels are not refreshed.
		if(GM.IH.target && GM.IH.peep && GM.IH.peep.peepType.ToString() != "Customer")
		{
				// Cases compare against enum member names as strings, so a renamed member no
				// longer matches any case.
				switch(GM.IH.target.itemType.ToString())
				{
					// Box, Delivery and Order share one pattern: at the target, an idle item gets
					// an enabled hold, and a held item gets a greyed hold plus an enabled place;
					// away from it, an idle item shows hold greyed out.
					case "Box":
						if(GM.IH.atTarget == true)
						{
							if(GM.IH.target.itemState.ToString() == "Idle") 
							{
								btn = btn_hold.GetComponent<Button>();
								btn.interactable = true;
								btn_hold.SetActive(true);
							}
							if(GM.IH.target.itemState.ToString()=="Held")
							{
								btn = btn_hold.GetComponent<Button>();
								btn.interactable = false;
								btn_hold.SetActive(true);
								btn = btn_place.GetComponent<Button>();
								btn.interactable = true;
								btn_place.SetActive(true);
							}
						}
						if(GM.IH.atTarget == false)
						{
							if(GM.IH.target.itemState.ToString()=="Idle")
							{
								btn = btn_hold.GetComponent<Button>();
								btn.interactable = false;
								btn_hold.SetActive(true);
							}
						}
						
						
					break;
					case "Delivery" :
						if(GM.IH.atTarget == true)
						{
							if(GM.IH.target.itemState.ToString()=="Idle") 
							{
								btn = btn_hold.GetComponent<Button>();
								btn.interactable = true;
								btn_hold.SetActive(true);
							}
							if(GM.IH.target.itemState.ToString()=="Held")
							{
								btn = btn_hold.GetComponent<Button>();
								btn.interactable = false;
								btn_hold.SetActive(true);
								btn = btn_place.GetComponent<Button>();
								btn.interactable = true;
								btn_place.SetActive(true);
							}
						}
						if(GM.IH.atTarget == false)
						{
							if(GM.IH.target.itemState.ToString()=="Idle") 
							{
								btn = btn_hold.GetComponent<Button>();
								btn.interactable = false;
								btn_hold.SetActive(true);
							}
						}
						
						
					break;
				case "Order" :
					if(GM.IH.atTarget == true)
					{
						if(GM.IH.target.itemState.ToString()=="Idle") 
						{
							btn = btn_hold.GetComponent<Button>();
							btn.interactable = true;
							btn_hold.SetActive(true);
						}
						if(GM.IH.target.itemState.ToString()=="Held")
						{
							btn = btn_hold.GetComponent<Button>();
							btn.interactable = false;
							btn_hold.SetActive(true);
							btn = btn_place.GetComponent<Button>();
							btn.interactable = true;
							btn_place.SetActive(true);
						}
					}
					if(GM.IH.atTarget == false)
					{
						if(GM.IH.target.itemState.ToString()=="Idle") 
						{
							btn = btn_hold.GetComponent<Button>();
							btn.interactable = false;
							btn_hold.SetActive(true);
						}
					}
					
					
				break;
					case "Workbench" :
						
//if you hold an object   show unpack if workbench
 						if(GM.IH.peep && GM.IH.peep.ho)
 						{
							if(GM.IH.atTarget == true)
							{
								btn = btn_unpack.GetComponent<Button>();
								btn.interactable = true;
								btn_unpack.SetActive(true);
							}
							if(GM.IH.atTarget == false)
							{
								btn = btn_unpack.GetComponent<Button>();
								btn.interactable = false;
								btn_unpack.SetActive(true);
							}
 						}
//if no object held  show use button if workbench
						if(GM.IH.peep && !GM.IH.peep.ho && unpacking == false)
						{
							if(GM.IH.atTarget == true)
							{
								btn = btn_use.GetComponent<Button>();
								btn.interactable = true;
								btn_use.SetActive(true);
							}
							if(GM.IH.atTarget == false)
							{
								btn = btn_use.GetComponent<Button>();
								btn.interactable = false;
								btn_use.SetActive(true);
							}
						}
        
					break;
					case "Desk" :
						// A desk only offers use when empty-handed and not unpacking, so an order
						// cannot be started during an unpack.
						if(GM.IH.peep  && !GM.IH.peep.ho && unpacking == false)
						{
							if(GM.IH.atTarget == true)
							{
								btn = btn_use.GetComponent<Button>();
								btn.interactable = true;
								btn_use.SetActive(true);
							}
							if(GM.IH.atTarget == false)
							{
								btn = btn_use.GetComponent<Button>();
								btn.interactable = false;
								btn_use.SetActive(true);
							}
						}
        
						break;
					case "Water_Cooler" :
						// The water cooler offers use whatever is held, enabled only at the
						// target.
						if(GM.IH.atTarget == true)
						{
							btn = btn_use.GetComponent<Button>();
							btn.interactable = true;
							btn_use.SetActive(true);
						}
						if(GM.IH.atTarget == false)
						{
							btn = btn_use.GetComponent<Button>();
							btn.interactable = false;
							btn_use.SetActive(true);
						}
						
						
						break;
		 }
			
			// Target labels are refreshed only after a non-customer selection has gone through the
			// switch.
			PopTargetInfo();
		}
	}
	
	public void PopPeepInfo()
	{
		// The name comes from selectedPeep but the type from peep, so both must be set before this
		// runs.
		peepName.text = GM.IH.selectedPeep.name;
		peepTypeLab.text = GM.IH.peep.peepType.ToString();
		
		sPeepPanel.SetActive(true);
	}
	
	
	public void PopTargetInfo()
	{
		if(GM.IH.target)
		{
			// Names are cut at the first '#', so "Box#3" shows "Box"; names without '#' have
			// underscores turned into spaces, so "Water_Cooler" shows "Water Cooler". Underscores
			// before a '#' are kept.
			int hashIndex = GM.IH.target.itemName.ToString().IndexOf('#');
		
			if(hashIndex != -1) 
			{
				targetName.text = GM.IH.target.itemName.ToString().Substring(0, hashIndex);
			}
			
			else
			{
				targetName.text = GM.IH.target.itemName.ToString().Replace("_", " ");
			}
			lab_type.text = GM.IH.target.itemType.ToString();
			// Joins content type and quantity, for example "Tires 4".
			lab_content.text = GM.IH.target.contentType.ToString() + " " + GM.IH.target.quantity.ToString();
			lab_qty.text = "Amount "+ GM.IH.target.quantity.ToString();
		}
	}
	
	/// <summary>
	/// Unlike PopTargetInfo, this shows the panel itself, writes the raw item name and expects a
	/// target to be set.
	/// </summary>
	public void PopHoverInfoOLD()
	{
		sTargetPanel.SetActive(true);
		targetName.text = GM.IH.target.itemName.ToString();
		lab_type.text = GM.IH.target.itemType.ToString();
		lab_content.text = GM.IH.target.contentType.ToString();
		lab_qty.text = "Amount "+ GM.IH.target.quantity.ToString();
	}
	
	public void Btn_Inventory()
	{
		GM.IM.ShowInventory();
	}
	
	public void Btn_TrackEd()
	{
		GM.IM.ShowTrackEd();
	}
	
	public void Btn_Unpack()
	{
		// Does nothing unless the selected character holds an object.
		if(GM.IH.peep.ho)
		{
			GM.INV.IUI.indi.gameObject.SetActive(false);
			stocknumb = 0;
			audioSource.clip = hold_snd;
			audioSource.Play();
			sTargetPanel.SetActive(false);
			GM.IM.ShowInventory();
			unpacking = true;
			// The held box is removed from the simulation's records and faded out; HOS is still
			// read below to decide what the box held.
			KillBox();
			GM.INV.IUI.addGrp.SetActive(true);
			// Part boxes unpack as their own content type, with the box's quantity as the count;
			// Asstorted boxes instead get a count of 4 and a random part from RollForStock.
			if(GM.IH.peep.HOS.contentType == Target.ContentType.Tires ||
			GM.IH.peep.HOS.contentType == Target.ContentType.Wheels ||
			GM.IH.peep.HOS.contentType == Target.ContentType.Battery ||
			GM.IH.peep.HOS.contentType == Target.ContentType.Motor ||
			GM.IH.peep.HOS.contentType == Target.ContentType.Electronics ||
			GM.IH.peep.HOS.contentType == Target.ContentType.Car)
			{
				print("do parts");
				numberof = GM.IH.peep.HOS.quantity;
				GM.INV.onItemName = GM.IH.peep.HOS.contentType.ToString();
				
				// The content type's name picks which item image to show; each matching case also
				// sets the stock label and enables the add button.
				switch (GM.INV.onItemName) {
					case " ":
						print("no rental item");
						break;
					case "Tires":
						GM.INV.IUI.stkText.text = GM.INV.onItemName;
						
						GM.INV.IUI.tiresImg.SetActive(true);
						btn = GM.INV.IUI.ADDItemButton.GetComponent<Button>();
						btn.interactable = true;
						break;
					case "Wheels":
						GM.INV.IUI.stkText.text = GM.INV.onItemName;
						
						GM.INV.IUI.wheelsImg.SetActive(true);
						btn = GM.INV.IUI.ADDItemButton.GetComponent<Button>();
						btn.interactable = true;
						break;
					case "Battery":
						GM.INV.IUI.stkText.text = GM.INV.onItemName;
						
						GM.INV.IUI.battImg.SetActive(true);
						btn = GM.INV.IUI.ADDItemButton.GetComponent<Button>();
						btn.interactable = true;
						break;
					case "Motor":
						GM.INV.IUI.stkText.text = GM.INV.onItemName;
						
						GM.INV.IUI.motorImg.SetActive(true);
						btn = GM.INV.IUI.ADDItemButton.GetComponent<Button>();
						btn.interactable = true;
						break;
					case "Electronics":
						GM.INV.IUI.stkText.text = GM.INV.onItemName;
						
						GM.INV.IUI.tronImg.SetActive(true);
						btn = GM.INV.IUI.ADDItemButton.GetComponent<Button>();
						btn.interactable = true;
						break;
					case "Car":
						GM.INV.IUI.stkText.text = GM.INV.onItemName;
						
						GM.INV.IUI.carImg.SetActive(true);
						btn = GM.INV.IUI.ADDItemButton.GetComponent<Button>();
						btn.interactable = true;
						break;
					
				}
			
				
			}
			if(GM.IH.peep.HOS.contentType == Target.ContentType.Asstorted)
			{
				print("do asst");
				numberof = 4;
				RollForStock();
			}
		}

		
	}
	
	
	/// <summary>
	/// Removes the held box by its GameObject name from the simulation, then passes its renderer
	/// and the object itself to the simulation's fade-out.
	/// </summary>
	public void KillBox()
	{
		if(GM.IH.peep.ho)
			{
				GM.SIM.RemoveBoxByName(GM.IH.peep.ho.name);
				GM.SIM.objRenderer = GM.IH.peep.ho.GetComponent<Renderer>();
				GM.SIM.objToDest = GM.IH.peep.ho;
				GM.SIM.StartFadeOut();
			}
	}
	
	public void AddOrder()
	{
	}
	
	public void RollForStock()
	{
		// Random.Range with int arguments excludes the upper bound, so i runs from 1 to 6, one
		// value per part type with equal odds.
		int i = UnityEngine.Random.Range(1,7);

		// The images and stock label are cleared before the roll so the previous result does not
		// remain.
		GM.INV.IUI.HideItemImg();
		GM.INV.IUI.stkText.text = "";
			switch (i) {
					case 0:
						print("no rental item");
						break;
					case 1:
						GM.INV.onItemName = "Tires";
						GM.INV.IUI.stkText.text = GM.INV.onItemName;
						
						GM.INV.IUI.tiresImg.SetActive(true);
						btn = GM.INV.IUI.ADDItemButton.GetComponent<Button>();
						btn.interactable = true;
						break;
					case 2:
						GM.INV.onItemName = "Wheels";
						GM.INV.IUI.stkText.text = GM.INV.onItemName;
						
						GM.INV.IUI.wheelsImg.SetActive(true);
						btn = GM.INV.IUI.ADDItemButton.GetComponent<Button>();
						btn.interactable = true;
						break;
					case 3:
						GM.INV.onItemName = "Battery";
						GM.INV.IUI.stkText.text = GM.INV.onItemName;
						
						GM.INV.IUI.battImg.SetActive(true);
						btn = GM.INV.IUI.ADDItemButton.GetComponent<Button>();
						btn.interactable = true;
						break;
					case 4:
						GM.INV.onItemName = "Motor";
						GM.INV.IUI.stkText.text = GM.INV.onItemName;
						
						GM.INV.IUI.motorImg.SetActive(true);
						btn = GM.INV.IUI.ADDItemButton.GetComponent<Button>();
						btn.interactable = true;
						break;
					case 5:
						GM.INV.onItemName = "Electronics";
						GM.INV.IUI.stkText.text = GM.INV.onItemName;
						
						GM.INV.IUI.tronImg.SetActive(true);
						btn = GM.INV.IUI.ADDItemButton.GetComponent<Button>();
						btn.interactable = true;
						break;
					case 6:
						GM.INV.onItemName = "Car";
						GM.INV.IUI.stkText.text = GM.INV.onItemName;
						
						GM.INV.IUI.carImg.SetActive(true);
						btn = GM.INV.IUI.ADDItemButton.GetComponent<Button>();
						btn.interactable = true;
						break;
			}
	}
	
	public void PostUnpack()
	{
	}

	/// <summary>
	/// Both delayed helpers wait 0.1 s of scaled time, so neither fires while the game is paused.
	/// </summary>
	public void DeActWithDelay()
	{
		StartCoroutine(DeActAfterDelay(0.1f));
	}

	private IEnumerator DeActAfterDelay(float delay)
	{
		yield return new WaitForSeconds(delay);
		
		DeActive();
		
	}

	public void DoWithDelay()
	{
		StartCoroutine(DoAfterDelay(0.1f));
	}

	private IEnumerator DoAfterDelay(float delay)
	{
		yield return new WaitForSeconds(delay);
		
		SetOrd();
		
	}

	public void Btn_Use()
	{
		// For a desk, resets the order form to zero costs, no chosen item and a hidden order
		// button, then opens the inventory; after the short delay SetOrd shows the order group and
		// re-enables the item buttons. A workbench only logs.
		if(GM.IH.target.itemType.ToString() == "Desk")
		{
			GM.INV.IUI.ordItemCost.text = "$"+"0";
			GM.INV.IUI.ordTotLab.text = "$"+"0";
			GM.INV.IUI.indi.gameObject.SetActive(false);
			GM.INV.onItemName = "";
			GM.INV.IUI.ordlab.text = "Select an item";
			GM.INV.IUI.ORDButton.gameObject.SetActive(false);
			order = true;

			audioSource.clip = use_snd;
			audioSource.Play();
			GM.INV.IUI.HideItemImg();
			GM.INV.IUI.HideGrps();
			GM.IM.ShowInventory();
			DoWithDelay();
		}
		
		if(GM.IH.target.itemType.ToString() == "Workbench")
		{
			print("build car");
		}
		
	}
	
	/// <summary>
	/// Visits each direct child of itemListContainer that has a Button and makes it usable: any
	/// inactive object from the item up to the scene root is activated, then the component is
	/// enabled and made interactable.
	/// </summary>
	public void DeActive()
	{
		// Iterate through each item in the item list
		foreach (Transform item in GM.INV.IUI.itemListContainer)
		{
			// Get the Button component attached to the item
			Button button = item.GetComponent<Button>();

			// Check if the item has a Button component
			if (button != null)
			{
				
				// Enable all parent GameObjects in the hierarchy
				Transform parent = button.transform;
				// Climbing to the root also activates inactive containers above the list, since a
				// button under an inactive parent stays hidden.
				while (parent != null)
				{
					if (!parent.gameObject.activeSelf)
					{
						parent.gameObject.SetActive(true);
					}
					parent = parent.parent;
				}

				// Enable the Button component of the item if it is disabled
				if (!button.enabled)
				{
					button.enabled = true;
				}

				// Re-enable the button if it was disabled
				if (!button.interactable)
				{
					button.interactable = true;
				}
			}
		}
	}
	
	/// <summary>
	/// Same pass as DeActive, preceded by activating the order group.
	/// </summary>
	public void SetOrd()
	{
		
		//focus on ordergroup active
		GM.INV.IUI.ordGrp.SetActive(true);
		
		

		// Iterate through each item in the item list
		foreach (Transform item in GM.INV.IUI.itemListContainer)
		{
			// Get the Button component attached to the item
			Button button = item.GetComponent<Button>();

			// Check if the item has a Button component
			if (button != null)
			{
				
				// Enable all parent GameObjects in the hierarchy
				Transform parent = button.transform;
				while (parent != null)
				{
					if (!parent.gameObject.activeSelf)
					{
						parent.gameObject.SetActive(true);
					}
					parent = parent.parent;
				}

				// Enable the Button component of the item if it is disabled
				if (!button.enabled)
				{
					button.enabled = true;
				}

				// Re-enable the button if it was disabled
				if (!button.interactable)
				{
					button.interactable = true;
				}
			}
		}
	}

	public void Btn_Hold()
	{
		// The sound and the hold-off, place-on swap happen even when no character is selected;
		// only the Hold call is guarded.
		audioSource.clip = hold_snd;
		audioSource.Play();
		btn = btn_hold.GetComponent<Button>();
		btn.interactable = false;
		btn = btn_place.GetComponent<Button>();
		btn.interactable = true;
		
		if(GM.IH.peep)
		{
			GM.IH.peep.Hold();
		}
	}
	
	public void Btn_Place()
	{
		audioSource.clip = place_snd;
		audioSource.Play();
		// Expects a selected character in GM.IH.peep.
		GM.IH.peep.Place();
	}
	
	public void DoExit()
	{
		GM.LoadMain();
	}

	public void DoPause()
	{
		TogglePause();
	}

	public void TogglePause()
	{
		GM.IM.isPaused = !GM.IM.isPaused;  // Toggle paused state
		// A time scale of zero freezes scaled time, which also holds back the WaitForSeconds
		// coroutines in this component until unpaused.
		Time.timeScale = GM.IM.isPaused ? 0f : 1f;  // Update time scale
		// The pause screen and the scene menu are always set to opposite states.
		pausescrn.SetActive(GM.IM.isPaused);  // Show or hide pause screen
		sceneMenu.SetActive(!GM.IM.isPaused);
	}
}
