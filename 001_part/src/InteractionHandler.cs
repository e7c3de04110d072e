/*
 * Turns mouse and keyboard input into hover feedback, selection, move orders and camera motion
 * every frame. Update does nothing unless GM.inScene is set and the game is not paused. It then
 * runs, in this order: optional edge panning, the one-time start of a sale at a counter, the hover
 * raycast (GetHoverInfo into ParseHover), the click raycast (GetTapInfo into ParseWhatHitType and
 * its Listen methods), drag, rotate and key panning, and last HandleCamera, which zooms, follows
 * and clamps the rig. The selection is kept in paired fields, selectedPeep with peep and
 * selectedTarget with target, which the listeners and the Reset methods read and overwrite. Hover
 * state is kept apart from it in hovPeep, hovTarget and hovCell.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class InteractionHandler : MonoBehaviour
{
    /// <summary>
    /// When follow is true, any new peep selection turns camFollow on. While trackedit is set by
    /// the panel code, every selection listener, every move listener and every right-click reset is
    /// skipped.
    /// </summary>
    public bool follow, trackedit;
    public GameObject hoverObject;
    public int hovertype;   //0 none, 1 peep, 2 target, 3 cell
    public Peep hovPeep;
    public Target hovTarget;
    public Cell hovCell;
    public GameObject validCell;
    public bool haveStation, atTarget;
    /// <summary>
    /// These flags are written by the last GetTapInfo. lclick and rclick exclude each other, and
    /// doubleclick is recomputed on every press, so listeners that run later in the same call read
    /// the current press.
    /// </summary>
    public bool lclick, rclick, doubleclick;
    /// <summary>
    /// The selection is held as GameObject and component pairs, selectedPeep with peep and
    /// selectedTarget with target. Several calls below expect target to be non-null whenever
    /// selectedTarget is set.
    /// </summary>
    public GameObject selectedPeep, selectedTarget, selectedCell;
    public Peep peep;
    public Target target;
    public string hitName;
    public Vector3 hitPos;
    /// <summary>
    /// Both fields are set to the clicked object. The listeners test holdObject, but some of them
    /// read hoverObject from the earlier hover raycast instead.
    /// </summary>
    public GameObject hitObj, holdObject;
    public GraphicRaycaster raycaster;  // Assign in Inspector (Canvas' Graphic Raycaster)
    public EventSystem eventSystem;     // Assign in Inspector
    public bool edgeMove;   //option?
    public bool overPanel;  //set when either menu is up on either side
    public GameManager GM;  //GM ref
    public GameObject select, hover;    //outline target
    private Vector3 lastMousePosition;
    [HideInInspector] public float moveX;
    [HideInInspector] public float moveY;
    [HideInInspector] public float moveZ;
    public GameObject camrig;   //camera rig
    public bool camFollow;  //camera movement flag
    /// <summary>
    /// camSwitchSpeed is both the follow lerp rate and the base of the edge-pan speeds.
    /// edgeThreshold is a fraction of screen size, so 0.05 on a 1920-pixel-wide screen makes the
    /// outer 96 pixels on each side an edge zone.
    /// </summary>
    public float camSwitchSpeed = 0.5f, camMoveSpeed = 20, camRotSpeed = 300, edgeThreshold = 0.05f;
    /// <summary>
    /// minZ and maxZ bound the camera's local z in HandleCamera, and step scales one scroll-wheel
    /// unit onto that axis.
    /// </summary>
    public float minZ = 5f, maxZ = 26f, step = 8f, rotationSpeed = 5f;
    /// <summary>
    /// starttime is captured in Start. newTime is the time of the last press, stored relative to
    /// starttime. clickTime, refreshed in every Update, is Time.time minus newTime.
    /// </summary>
    [HideInInspector] public float starttime, newTime, clickTime; //double-click
    public Transform cam;
    public float peepTargetDistance;
    public Outline hovOutline;
    public RaycastHit hit;
    private Ray ray;
    /// <summary>
    /// Update clears this flag whenever the cursor leaves the screen. Only a left press inside the
    /// screen sets it again, so right-drag panning stays off after the cursor has been outside
    /// until the next left click.
    /// </summary>
    public bool isMouseInside; // Flag to check if the mouse is inside the viewport
    private Vector2 MouseAxis => new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
    private Vector2 mousePos;
    public Vector3 mouseDelta;

    void Start()
    {
        // With starttime at 0, a press at 10.0 s stores newTime 10.0, and a second press at 10.2 s
        // sees clickTime 0.2.
        starttime = Time.timeSinceLevelLoad;
    }

    void Update()
    {
        // Get the mouse position
        mousePos = Input.mousePosition;
        // Check if the mouse is within the viewport bounds
        if (mousePos.x < 0 || mousePos.x > Screen.width ||
            mousePos.y < 0 || mousePos.y > Screen.height)
        {
            isMouseInside = false;
        }

        // This runs before GetTapInfo, so on a press it holds the gap since the previous press.
        // GetTapInfo compares that gap with 0.3 s and then resets newTime.
        clickTime = Time.time - newTime;	//double click
        if (GM.inScene && (!GM.IM.isPaused))    //this stuff only works in scene
        {
            if (edgeMove)   //edge move, extra
            {
                EdgeMove();
            }
            
            // This starts a sale only once. It needs a selected peep whose target is a Counter,
            // atTarget, and a non-null GM.SIM.ACS. Setting serving true makes the test fail on
            // later frames, and it also locks the listeners and panel toggles that check serving.
            if((!GM.SN.serving)&&selectedPeep && target && target.itemType == Target.ItemType.Counter && atTarget && (GM.SIM.ACS != null)) //if i look at cc, wtf?
            {
		            // ShowInventory does nothing while serving is set, so it has to be called
		            // before serving becomes true.
		            GM.IM.ShowInventory(); //then open inventory, auto? just do once?
                // numbtoSell and saleNumb are reset for this sale before RollForPurchase runs.
                GM.SN.serving = true; GM.SN.numbtoSell = 4;
                GM.SN.saleNumb = 0;
                GM.SIM.ACS.RollForPurchase();   //maybe then roll
                
            }
            
            // While overPanel or unpacking is set, both the hover and the click raycasts are
            // skipped, so hover outlines and the selection stay as they are.
            if (!overPanel && !GM.SN.unpacking)   //were checking if i hit the panel to avoid some errors
            {
                GetHoverInfo();
                // GetButtonDown is true only on the frame of the press. GetTapInfo then checks
                // GetButton, so holding both buttons runs its left and right branches in the same
                // call.
                if (Input.GetButtonDown("Fire1") || Input.GetButtonDown("Fire2"))   //was left click "Fire1"
                {
                    GetTapInfo();
                }
            }
            // A right press also reaches GetTapInfo above, so the first frame of a right-drag also
            // counts as a right click.
            if (Input.GetButton("Fire2")&&isMouseInside)
            {
                CamMove();
            }
            if(Input.GetButton("Fire3"))
            {
                // Middle-drag turns the rig around the world up axis. The angle is MouseAxis.x *
                // deltaTime * camMoveSpeed * 15, which is 300 times the mouse delta per second at
                // the default speed of 20.
                camrig.transform.Rotate(Vector3.up, MouseAxis.x * Time.deltaTime * camMoveSpeed * 15, Space.World);
            }
        	// Only W, A, S and D enter this branch, but KeyCamMove reads the Horizontal and
        	// Vertical axes, so the motion comes from whatever those axes are mapped to. Any of
        	// these keys ends camera follow until F is pressed.
        	if(Input.GetKey("w")||Input.GetKey("a")||Input.GetKey("s")||Input.GetKey("d"))
        	{
            		camFollow=false;
            		KeyCamMove();
                    
        	} //arrow keys and wasd are mappable to this stuff
        	if (Input.GetKey("f"))
        	{
            		camFollow = true;
        	} 
            // This runs last, so the clamp in HandleCamera also limits the moves made earlier in
            // this frame.
            HandleCamera(); //scrollwheel
        }
    }

    /// <summary>
    /// Raycasts from the cursor and maps the tag of the hit to hovertype: peep gives 1, target 2,
    /// cell 3 and anything else 0. When the ray hits nothing, hovertype and the hover outlines keep
    /// their previous state.
    /// </summary>
    void GetHoverInfo()
    {
        ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        if (Physics.Raycast(ray, out hit))  //fires when mouse is over a physcol
        {
            hovertype=0;
            // The name panel is hidden on every hit and reopened only by ParseHover's tagged
            // cases, so a hit on an untagged object leaves it closed.
            if(GM.SN.hNamePanel)
            {
                GM.SN.hNamePanel.SetActive(false);
            }
            hoverObject = hit.transform.gameObject;    //what is being hovered
            if (hoverObject.tag == "peep")
            {
                hovertype=1;
            }
            if (hoverObject.tag == "target")
            {
                hovertype=2;
            }
            if(hoverObject.tag == "cell")
            {
                hovertype=3;
            }
            ParseHover();
        }
    }

    /// <summary>
    /// Applies hover feedback for the current hovertype. Case 0 removes the cyan outline from the
    /// previously hovered peep and target. Cases 1 to 3 show the name panel with the object's name,
    /// followed by the target type or the cell position.
    /// </summary>
    void ParseHover()
    {
        switch(hovertype)
        { 
            //none
            case 0:
                //turn off hit outline doesnt catch button hover
                if(hovPeep)
                {
                    hovPeep.outline.enabled=false; hovPeep=null;
                }
                if(hovTarget)
                {
                    hovTarget.outline.enabled=false; hovTarget=null;
                }
                // hovCell is not cleared here, so once any cell has been hovered, every later
                // untagged hit hides the TINV.selected marker.
                if(hovCell)
                {
                    GM.TINV.selected.SetActive(false); return;
                }
                break;
            case 1:
                GM.SN.hNamePanel.SetActive(true);
                GM.SN.hoverName.text = hoverObject.name;
                if(hovPeep && hovPeep.gameObject != hoverObject)
                {
                    hovPeep.outline.enabled = false;
                }
                hovPeep = hoverObject.GetComponent<Peep>();
                hovPeep.outline.enabled = true;
                hovPeep.outline.OutlineColor = Color.cyan;
                return;
            case 2:
                GM.SN.hNamePanel.SetActive(true);
                GM.SN.hoverName.text = hoverObject.name+" "+hoverObject.GetComponent<Target>().itemType.ToString();
                if(hovPeep)
                {
                    hovPeep.outline.enabled = false;
                }
                hovPeep = hoverObject.GetComponent<Peep>();
                hovTarget = hoverObject.GetComponent<Target>();
                hovTarget.outline.enabled = true;
                hovTarget.outline.OutlineColor = Color.cyan;
                return;
            case 3:
                GM.SN.hNamePanel.SetActive(true);
                GM.SN.hoverName.text = hoverObject.name + " " + hoverObject.transform.position.ToString();
                hovCell = hoverObject.GetComponent<Cell>();
                // The hover marker shows only while TINV.titems is empty. It is hidden again when
                // the hovered cell is the one already selected, where picker is shown instead.
                if(GM.TINV.titems.Count==0)
                {
                    GM.TINV.selected.SetActive(true);
                    GM.TINV.selected.transform.position = hoverObject.transform.position;
                    if(hovCell.gameObject==selectedCell)
                    {
                        GM.TINV.selected.SetActive(false);
                    }
                }
                return;
        }
        
    }
    /// <summary>
    /// Reads a press into lclick, rclick and doubleclick. A left press inside the screen raycasts
    /// and hands any hit to ParseWhatHitType. A right press needs no hit and only cancels: a right
    /// double-click clears everything, and a single right click deselects the selected item under
    /// the cursor.
    /// </summary>
    void GetTapInfo()
    {
    	// This is cleared first, so a left press that hits nothing leaves no hit object from an
    	// earlier press.
    	hitObj=null;
        if (Input.GetButton("Fire1") && (mousePos.x >= 0 && mousePos.x <= Screen.width && mousePos.y >= 0 && mousePos.y <= Screen.height)) //RAYCAST Left CLICK
        {
            isMouseInside = true;
            lclick = true;
            //need a left click to fire certian stuff, set left click flag
            rclick = false;
            ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out hit))  //tap place (confirm, doesn't fire on error)
            {
                // Example with starttime 0: presses at 5.00 s and 5.25 s give clickTime 0.25 on
                // the second press, so doubleclick is true. A second press at 5.40 s gives 0.40,
                // so doubleclick is false. At exactly 0.3 no branch matches and doubleclick keeps
                // its previous value.
                newTime = Time.time - starttime;
                hitObj = hit.transform.gameObject;
                hitPos = hit.point;
                if (clickTime > 0.3f || (hit.transform.gameObject != holdObject))
                {
                    doubleclick = false;
                    hitName = hit.transform.gameObject.name;
                }
                else if (clickTime < 0.3f && (hit.transform.gameObject == holdObject))
                {
                    doubleclick = true;
                    hitName = hit.transform.gameObject.name; ;
                }
                else if (clickTime > 0.3f && (hit.transform.gameObject == holdObject))
                {
                    doubleclick = false;
                    hitName = hit.transform.gameObject.name;
                }
                // This runs on every left press that hits a collider, single or double, and each
                // listener filters on the flags itself.
                holdObject = hit.transform.gameObject;
                ParseWhatHitType();
            }
        }

        // The right-click path uses hoverObject and hovTarget from the hover raycast instead of
        // casting a new ray.
        if ((Input.GetButton("Fire2")) )//RAYCAST Right CLICK closes all panels etc
        {
            lclick = false;
            rclick = true;
            // newTime is shared with the left button, so a left press followed by a right press
            // within 0.3 s also counts as a right double-click.
            newTime = Time.time - starttime;
            if (clickTime > 0.3f )
            {
                doubleclick = false;
            }
            else if (clickTime < 0.3f)
            {
                doubleclick = true;
            }
            else if (clickTime > 0.3f)
            {
                doubleclick = false;
            }
            // ResetAll sets doubleclick to false. It is set back to true so that the single-click
            // branch below is skipped.
            if (doubleclick)
            {
                //all reset///////////////////
                if(!trackedit) ResetAll();
                doubleclick = true;
            }
            if(!doubleclick)       //handle one clicks for deselecting individual selected items
            {
                // Right-clicking the selected peep first drops the target outline and reference.
                // The Idle test below then fails, so only ResetSelectedPeep runs.
                if (!trackedit && hoverObject == selectedPeep && target)
                {
                    target.NotSelected();
                    selectedTarget = null;
                    target = null;
                }
                // Right-clicking a hovered target whose itemState reads Idle clears the target
                // selection. Targets in any other state stay selected.
                if(!trackedit && hovTarget && (hovTarget.gameObject == hoverObject) && (hoverObject == selectedTarget) && target && (target.itemState.ToString() == "Idle"))
                {
                    ResetSelectedTarget();    //target one
                }
                if (!trackedit && hoverObject == selectedPeep)
                {
                    ResetSelectedPeep();
                }
            }
        }
    }

    /// <summary>
    /// Runs every listener on each left press. Each one guards on tag or layer, lclick,
    /// doubleclick, serving and trackedit, so usually only one or two act. They all share
    /// selectedPeep, peep, selectedTarget and target, so their order matters: ListenForMove sees
    /// the peep selected before this press, and ListenTargetClick runs again after ListenPeepClick,
    /// when selectedTarget is already set.
    /// </summary>
    void ParseWhatHitType()
    {
                ListenTargetClick(); //selecting order from left click, RC separately maybe
		            ListenForMove();    //moves peep to target/position (on double)(ground)
                ListenPeepClick();   //select clicked peep/target
		            ListenTargetClick();
                ListenCellClick();  //for locator selection
    }
    /// <summary>
    /// A single left click on a cell records it as selectedCell and moves picker onto it.
    /// selectedCell comes from hoverObject, which matches holdObject because the hover raycast runs
    /// earlier in the same Update at the same cursor position.
    /// </summary>
    void ListenCellClick()
    {
	    if(lclick&&(holdObject!=null)&&(!doubleclick)&&(holdObject.tag=="cell"))//only left click
	    {
		    selectedCell = hoverObject;
                    GM.TINV.picker.transform.position = selectedCell.transform.position;
                    GM.TINV.picker.SetActive(true);	//replace outline
		    //update selected cell
	    }
    }
    /// <summary>
    /// Handles a single left click on an object in layer 6. Both branches select holdObject as the
    /// peep, stop its random walk unless it is a Customer, and show its panel. When peep.ho is set,
    /// they also make peep.ho and peep.HOS the target pair. The first branch differs only in
    /// deselecting the previous peep and its target beforehand.
    /// </summary>
    void ListenPeepClick()  //RC listens on mousebutton2up //wait for null locatoron mb2
    {
        if(!GM.SN.serving && !trackedit && lclick && (holdObject != null) && (!doubleclick) && (holdObject.layer == 6))
        {
		// The previous peep and its target are deselected before the fields are overwritten, so
		// they do not stay marked as selected.
		if(selectedPeep)	//target exists
		{
			peep.NotSelected();
			if(peep.ho)	//if peep
			{
				if(target)    //tap peep
				{
					target.NotSelected();   //before we re-assign, this route stinks
				}
				peep.HOS.NotSelected();    //handles deselect
				selectedTarget = null;
				GM.SN.sTargetPanel.SetActive(false);
			}
			selectedPeep = null;
			GM.SN.sPeepPanel.SetActive(false);
			selectedPeep = holdObject;
			peep = selectedPeep.GetComponent<Peep>();
            // The test compares peepType.ToString() with "Customer", so it depends on the enum
            // member's name. Renaming that member changes which peeps keep walking.
            if(peep.amRandom && peep.peepType.ToString() != "Customer")
            {
                // ResetPath cancels the current navigation, so the picked peep stops where it is.
                peep.amRandom = false; peep.agent.ResetPath();
            }
			peep.SetSelected(); //sets outline
			GM.SN.sPeepPanel.SetActive(true);
			GM.SN.PopPeepInfo();
			if(peep.ho)
			{
				if(target)// if target is selected no outline, works
				{				
					target.NotSelected();
				}
				peep.HOS.SetSelected();   //sets outline
				selectedTarget = peep.ho;
				target = peep.HOS;
				GM.SN.sTargetPanel.SetActive(true);
				GM.SN.PopTargetInfo();
			}
			if(follow)
			{
				camFollow = true;
			}
            GM.SN.ParseTargetButtons();
			GM.SN.PopPeepInfo();  
			GM.IM.PlaySound();
			return;
		}
		if(!selectedPeep)	//not selected yet
		{
			selectedPeep = holdObject;
			peep = selectedPeep.GetComponent<Peep>();
            if(peep.amRandom && peep.peepType.ToString() != "Customer")// if random-walking interrupted on pick (not customer)
            {
                peep.amRandom = false; peep.agent.ResetPath();
            }
            peep.SetSelected();	//sets outline
			GM.SN.sPeepPanel.SetActive(true);
			GM.SN.PopPeepInfo();  
			if(peep.ho)	//this peep has a target
			{
				if(target)// if target is selected
				{				
					target.NotSelected();
				}
				target = peep.HOS;
				peep.HOS.SetSelected();
				selectedTarget = peep.ho;
				GM.SN.sTargetPanel.SetActive(true);
				GM.SN.PopTargetInfo();
			}
			if(follow)
			{
				camFollow = true;
			}
            GM.SN.ParseTargetButtons();
			GM.SN.PopPeepInfo();  
			GM.IM.PlaySound();
			return;
		}
	    }
    }
    /// <summary>
    /// Handles a single left click on a target-tagged object. Every branch ends with holdObject's
    /// Target selected and its panel shown. If target.mp is set, target.mp and target.MPS become
    /// the selected peep pair. The branch then calls ParseTargetButtons and PopTargetInfo and plays
    /// the click sound.
    /// </summary>
    void ListenTargetClick()
    {
        if( !GM.SN.serving && !trackedit && lclick && (holdObject != null) && (!doubleclick) && (holdObject.tag == "target"))
        {
		if (selectedTarget)	//target exists, new one picked 
        	{
            		// This needs target to be non-null whenever selectedTarget is set.
            		target.NotSelected();
            		// The branch is chosen by the station field of the hovered object, while the
            		// new selection is taken from holdObject.
            		if (!hoverObject.GetComponent<Target>().station) //if I aint got another station focus button
            		{
                		if (target.mp)  //and you are human
                		{
                    			target.MPS.NotSelected();
                    			selectedPeep = null;
                    			peep = null;
                    			GM.SN.sPeepPanel.SetActive(false);
                		}
                		target.NotSelected();
                		selectedTarget = null;
                		target = null;
                		GM.SN.sTargetPanel.SetActive(false);

                		selectedTarget = holdObject;
                		target = selectedTarget.GetComponent<Target>();
				target.SetSelected();
                		GM.SN.sTargetPanel.SetActive(true);

                        if (target.mp)  //and you are human
                		{
                    			if (peep)
                    			{
                        			peep.NotSelected();
                    			}
                    			selectedPeep = target.mp;
                    			peep = target.MPS;
		    			peep.SetSelected();
                    			GM.SN.sPeepPanel.SetActive(true);
                    			GM.SN.PopPeepInfo();
					if(follow)
					{
						camFollow = true;
					}
                		}
                		GM.SN.ParseTargetButtons();
                		GM.SN.PopTargetInfo();
                		GM.IM.PlaySound();
                		return;


            		}   
            		// Selecting hoverObject here is undone a few lines below. The target that
            		// stays selected is holdObject's, as in the branch above.
            		if (hoverObject.GetComponent<Target>().station) //target is a station and I'm changing the focus (button still works)
            		{
                		selectedTarget = hoverObject;
                		target = selectedTarget.GetComponent<Target>();
		                target.SetSelected();

                		if (target.mp)
                		{
                    			target.MPS.NotSelected();
                    			selectedPeep = null;
                    			peep = null;
                    			GM.SN.sPeepPanel.SetActive(false);
                		}
                		target.NotSelected();
                		selectedTarget = null;
                		target = null;
                		GM.SN.sTargetPanel.SetActive(false);

                		selectedTarget = holdObject;
                		target = selectedTarget.GetComponent<Target>();	//single click target selected
		                target.SetSelected();
                		GM.SN.sTargetPanel.SetActive(true);
                		if (target.mp)
                		{

                    			if (peep)
                    			{
                        			peep.NotSelected(); //NEW peep deselect
                    			}
                    			selectedPeep = target.mp;
                    			peep = target.MPS;
		    			peep.SetSelected();
                    			GM.SN.sPeepPanel.SetActive(true);
                    			GM.SN.PopPeepInfo();
					if(follow)
					{
						camFollow = true;
					}
                		}
                		GM.SN.ParseTargetButtons();
                		GM.SN.PopTargetInfo();
                		GM.IM.PlaySound();
                		return;

            		}	// target is a station
        	}
	
        	// On the first target pick there is nothing to deselect, so only the new target and,
        	// if target.mp is set, its peep are selected.
        	if (!selectedTarget)	//click target for first time in session
        	{
            		selectedTarget = holdObject;
            		target = selectedTarget.GetComponent<Target>();
	        	target.SetSelected();
            		GM.SN.sTargetPanel.SetActive(true);
            		if (target.mp)  //and you are human
            		{
                		if (peep)
                		{
                    			peep.NotSelected();
                		}
                		selectedPeep = target.mp;
                		peep = target.MPS;
		    		peep.SetSelected();

                		GM.SN.sPeepPanel.SetActive(true);
                		GM.SN.PopPeepInfo();
					if(follow)
					{
						camFollow = true;
					}
            		}
            		GM.SN.ParseTargetButtons();
            		GM.SN.PopTargetInfo();
            		GM.IM.PlaySound();
            		return;
        	}
	}
    }
    /// <summary>
    /// Gives NavMeshAgent move orders to the selected peep on a left double-click, never to a
    /// Customer or a Pet. On a target the peep goes to the target's spot if one is set, and
    /// otherwise to the hit point. On anything that is neither a target nor a peep, it goes to the
    /// hit point. The first press of a double-click has already run the single-click listeners, so
    /// the peep that moves is the one selected after that press.
    /// </summary>
    void ListenForMove()
    {
        // There is no lclick check here because only the left-press path calls this listener.
        if (!GM.SN.serving && !trackedit && (holdObject != null) && doubleclick && (holdObject.tag=="target"))
        {
            if(peep && (peep.peepType.ToString() != "Customer" && peep.peepType.ToString() != "Pet")) //dont move customer or pet
            {
                // spot is read from hoverObject but the position is read from holdObject. Both are
                // the same object when the hover and click raycasts hit together.
                if(hoverObject.GetComponent<Target>().spot)
                {
                    Vector3 gotoPos = holdObject.GetComponent<Target>().spot.transform.position;
                    peep.agent.SetDestination(gotoPos);
                    GM.IM.audioSource.clip = GM.IM.position_snd;
                    GM.IM.audioSource.Play();
                }
                if(!hoverObject.GetComponent<Target>().spot)
                {
                    peep.agent.SetDestination(hit.point);
                    GM.IM.audioSource.clip = GM.IM.position_snd;    //all go here
                    GM.IM.audioSource.Play();
                }
            }
        }   
        //trying to get non-target double click to move the peep
        if (!GM.SN.serving && !trackedit && lclick && (holdObject != null) && doubleclick && (hoverObject.tag != "target")&&(hoverObject.tag!="peep") )
        {
           
            // Double-clicking open ground while a station is the selected target drops the
            // station. The peep's own peep.HOS is then selected again before the peep moves.
            if(target)      //any double click off a target sets target class back to idle
            {
                if(target.station)
                {
                    target.NotSelected();//deselect any station
                    if(peep)
                    {
                        if(peep.ho)
                        {
                            peep.HOS.SetSelected();
                            selectedTarget = peep.ho;
			    target = peep.HOS;
                        }
                    }
                }
            }
            
            if(peep && (peep.peepType.ToString() != "Customer" && peep.peepType.ToString() != "Pet")) //dont move customer or pet
            {
                // hit.point is the point struck by this press's raycast.
                peep.agent.SetDestination(hit.point);   //move to position
                GM.IM.audioSource.clip = GM.IM.position_snd;
                GM.IM.audioSource.Play();
            }
        }
        
    }
    public void ResetClick()
    {
        doubleclick = false;   //back to one click
    }
    /// <summary>
    /// Clears the click state without touching the selection.
    /// </summary>
    public void ResetSome()
    {
        doubleclick=false;
        hitObj=null;
        holdObject=null;
    }
    /// <summary>
    /// Clears the peep pair and the target pair and stops camera follow. The peep panel is always
    /// hidden. The target panel is hidden and the cancel sound plays only when a peep was selected.
    /// </summary>
    public void ResetSelectedPeep()//t1
    {
        if(peep)
        {
            peep.NotSelected();
            if(GM.SN.sTargetPanel.activeSelf)
            {
                GM.SN.sTargetPanel.SetActive(false);
            }
	        GM.IM.audioSource.clip = GM.IM.cancel_snd;
            GM.IM.audioSource.Play();
        }   //doing same actions twice oncse from tap 
        GM.SN.sPeepPanel.SetActive(false);  //close peep panel
	    hitObj=null;
        holdObject=null;
        selectedPeep = null;
        selectedTarget = null;
        camFollow=false;
        peep = null;
        target = null;
    }
    /// <summary>
    /// Deselects the target, hides its panel and clears selectedTarget and the click objects. The
    /// peep selection is left as it is.
    /// </summary>
    public void ResetSelectedTarget()//t2
    {
        if(target)
        {
            target.NotSelected();
	        GM.IM.audioSource.clip = GM.IM.cancel_snd;
            GM.IM.audioSource.Play();
        }
        GM.SN.sTargetPanel.SetActive(false);
	    hitObj=null;
        holdObject=null;
        selectedTarget = null;
        target = null;
    }
    /// <summary>
    /// Full reset run by a right double-click. It hides both panels and deselects the peep and the
    /// target, each playing the cancel sound. It then clears every selection field, hover field and
    /// click field, and ends camera follow.
    /// </summary>
    public void ResetAll()
    {
        GM.SN.sPeepPanel.SetActive(false);
        GM.SN.sTargetPanel.SetActive(false);
        if(peep)
        {
            peep.NotSelected();	//have to only deselect normally!  or re-open window 
	          GM.IM.audioSource.clip = GM.IM.cancel_snd;
            GM.IM.audioSource.Play();
        }
        if(target)
        {
            target.NotSelected();
	        GM.IM.audioSource.clip = GM.IM.cancel_snd;
            GM.IM.audioSource.Play();
        }
        doubleclick=false;
        hovOutline = null;
	    hitObj=null;
        holdObject=null;
        selectedPeep = null;
        selectedTarget = null;
        camFollow = false;
        peep = null;
        target = null;
        hoverObject = null; hovTarget = null;
    }
    void HandleCamera()
    {
        if (camrig)
        {

        	// Zoom via scroll wheel
        	float scroll = Input.GetAxis("Mouse ScrollWheel");
        	if (scroll != 0f)
        	{
            		// Example: z 10, scroll 0.1 and step 8 give 9.2. The clamp keeps the result
            		// between minZ and maxZ, which are 5 and 26 by default.
            		float newZ = cam.localPosition.z - scroll * step; // negative because forward is -Z
			newZ = Mathf.Clamp(newZ, minZ, maxZ);
            		cam.localPosition = new Vector3(cam.localPosition.x, cam.localPosition.y, newZ);
        	}

	      if(camFollow && selectedPeep)
	      {
		       // The lerp factor is camSwitchSpeed * deltaTime, about 0.5 * 0.016 = 0.008 at 60
		       // fps. That closes under 1% of the gap each frame, so the rig eases toward the peep
		       // instead of jumping.
		       camrig.transform.position= Vector3.Lerp(camrig.transform.position, selectedPeep.transform.position, camSwitchSpeed * Time.deltaTime);
	      }

            // These are fixed world bounds for the rig: x from -1.5 to 10 and z from -10 to 5. Any
            // move past them is cut back to the edge in the same frame. y is not limited.
            float clampX = -1.5f;
            float clampRX = 10f;
            float clampZ = -10f;
            float clampRZ = 5f;

            if (camrig.transform.position.x < clampX)
            {
                Vector3 f = camrig.transform.position;
                f.x = clampX;
                camrig.transform.position = f;
            }
            if (camrig.transform.position.x > clampRX)
            {
                Vector3 f = camrig.transform.position;
                f.x = clampRX;
                camrig.transform.position = f;
            }
            if (camrig.transform.position.z < clampZ)
            {
                Vector3 f = camrig.transform.position;
                f.z = clampZ;
                camrig.transform.position = f;
            }
            if(camrig.transform.position.z > clampRZ)
            {
                Vector3 f = camrig.transform.position;
                f.z = clampRZ;
                camrig.transform.position = f;
            }
        }
    }
    /// <summary>
    /// Example: Vertical 1, camMoveSpeed 20 and deltaTime 0.02 give moveZ -0.4, so the rig moves
    /// 0.4 units along its negative forward. The sign flip inverts both axes relative to the rig's
    /// own right and forward.
    /// </summary>
    void KeyCamMove()
    {
        moveX = Input.GetAxis("Horizontal") * -camMoveSpeed * Time.deltaTime;
        moveZ = Input.GetAxis("Vertical") * -camMoveSpeed * Time.deltaTime;

        Vector3 move = (camrig.transform.right * moveX) + (camrig.transform.forward * moveZ);

        camrig.transform.position += move;
    }
    /// <summary>
    /// Right-drag pans at three times camMoveSpeed. Mouse X moves the rig along its right and mouse
    /// Y along its forward, both inverted.
    /// </summary>
    void CamMove()  //RC MOVE w mouse over scene
    {
        camFollow=false;
        moveX = Input.GetAxis("Mouse X") * -camMoveSpeed * 3 * Time.deltaTime;
        moveY = Input.GetAxis("Mouse Y") * -camMoveSpeed * 3 * Time.deltaTime;
        Vector3 mpos = Input.mousePosition;
	//add edge move here too, extra
	if(mpos.x >= Screen.width * (1 - edgeThreshold))
	{
        // Inside the edge zone the drag value is replaced, not added to. It becomes camSwitchSpeed
        // * 4 * deltaTime, which is 2 units per second at the default 0.5.
        moveX = -camSwitchSpeed*4 * Time.deltaTime;
	}
        else if(mpos.x <= Screen.width * edgeThreshold)
        {
        moveX = camSwitchSpeed*4 * Time.deltaTime;
	}
        if( mpos.y >= Screen.height * (1 - edgeThreshold))
	{
        moveY = -camSwitchSpeed*4 * Time.deltaTime;
	}
        else if(mpos.y <= Screen.height *edgeThreshold)
        {
        moveY = camSwitchSpeed*4 * Time.deltaTime;
	}

        Vector3 move = (camrig.transform.right * moveX) + (camrig.transform.forward * moveY);

        camrig.transform.position+= move;
    }
    /// <summary>
    /// Pans while the cursor is within edgeThreshold of a screen edge, at camSwitchSpeed * 7 (3.5
    /// units per second by default), and ends follow. A cursor outside the screen is skipped by the
    /// mousein check, because its position would also pass the edge tests.
    /// </summary>
    void EdgeMove() //extra stuff
    {
        Vector3 mpos = Input.mousePosition;
        bool mousein = true;
        if (mpos.x < 0 || mpos.x > Screen.width || mpos.y < 0 || mpos.y > Screen.height)
        {
            mousein = false;
        }
        bool wasedged=false;
        moveX = 0f; moveY = 0f;
        if(mpos.x >= Screen.width * (1 - edgeThreshold))
        {
            camFollow=false;
            moveX = camSwitchSpeed*7 * Time.deltaTime;
	    wasedged = true;
        }
        else if(mpos.x <= Screen.width * edgeThreshold)
        {
            camFollow=false;
            moveX = -camSwitchSpeed*7 * Time.deltaTime;
	    wasedged = true;
        }
        if( mpos.y >= Screen.height * (1 - edgeThreshold))
        {
            camFollow=false;
            moveY = camSwitchSpeed*7 * Time.deltaTime;
	    wasedged = true;
        }
        else if(mpos.y <= Screen.height *edgeThreshold)
        {
            camFollow=false;
            moveY = -camSwitchSpeed*7 * Time.deltaTime;
	    wasedged = true;
        }
        if(wasedged == true && mousein==true)
        {
            // The values are negated when applied, so the right edge gives a positive moveX and
            // moves the rig along its negative right.
            Vector3 move = (camrig.transform.right * -moveX) + (camrig.transform.forward * -moveY);
            camrig.transform.position+= move;
        }
    }
}
