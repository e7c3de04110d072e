/*
 * Drives the track-building panel: buttons aim a picker object and then record a piece at the
 * picked spot in TrackInventory. Straight, Left and Right aim the picker relative to the last
 * placed piece and set inputType, which SetStart or SetPiece stores with the new piece before
 * resetting it to 1. After each change, UpdateTrackInventoryUI rebuilds the item list and
 * StageButtons shows either the start group or the piece group. Placing onto the first piece's
 * position closes the track, and Remove undoes the last piece and reopens it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
public class TrackInventoryUI : MonoBehaviour
{
    public GameManager GM;
    public TrackInventory trackinventory; // Reference to TrackInventory script
    public bool settingTrk;

    public int inputType;
    public Transform itemListContainer; // The parent UI element holding items
    public GameObject itemPrefab; // UI prefab for each item
    public TextMeshProUGUI sceneselected;


    public bool valid;
    public GameObject validObj;
    public GameObject notvalidObj;
    public GameObject placedTrk;
 
    public Vector3 movetopos;
    public Quaternion movetorot;

    public GameObject startGrp;
    public GameObject partGrp;
    public Button addStartButton;
    public Button addItemButton;
    public Button clearTrackButton;
    public Button ccwButton;
    public Button cwButton;
    public Button removeButton;
    public Button straightButton;
    public Button leftButton;
    public Button rightButton;
    Vector3 pos;
    TrackItem lastItem;
    string lastname;
    /// <summary>
    /// Without a TrackInventory the buttons are never wired, and the listeners hook up only when
    /// addItemButton is assigned.
    /// </summary>
    void Start()
    {
        if (trackinventory == null)
        {
            Debug.LogError("❌ Inventory is NULL!");
            return;
        }

        if (addItemButton)
        {
            // Assign button action
            addStartButton.onClick.AddListener(SetStart);
            addItemButton.onClick.AddListener(SetPiece);
            ccwButton.onClick.AddListener(CCW);
            cwButton.onClick.AddListener(CW);
            clearTrackButton.onClick.AddListener(GM.TINV.DeleteTrackInventory);
            removeButton.onClick.AddListener(Remove);

            straightButton.onClick.AddListener(Straight);
            leftButton.onClick.AddListener(Left);
            rightButton.onClick.AddListener(Right);
        }

        // Initial update of the UI
        StageButtons();
        trackinventory.LoadTrackInventory();
        UpdateTrackInventoryUI();
    }


    // Startting button for track
    public void StageButtons()
    {
        // ui stage, start/pieces


        startGrp.SetActive(false);
        partGrp.SetActive(false);
        // Exactly one group ends up visible: an empty layout offers only the start button, and any
        // placed piece switches to the piece buttons.
        if (GM.TINV.titems.Count == 0)
        {
            startGrp.SetActive(true);
            partGrp.SetActive(false);
        }

        if (GM.TINV.titems.Count > 0)
        {
            startGrp.SetActive(false);
            partGrp.SetActive(true);
        }
    }


    // Update the UI when the inventory changes
    public void UpdateTrackInventoryUI()
    {
        if (trackinventory == null || itemListContainer == null)
        {
            return;
        }


        // The list is rebuilt from scratch on every call: old rows and track objects are
        // destroyed, then one row is created per stored piece.
        List<TrackItem> items = trackinventory.GetItems();
        if (items == null)
        {
            return;
        }

        // Clear existing items
        foreach (Transform child in itemListContainer)
        {
            Destroy(child.gameObject);
        }

        // Clear existing game objects
        foreach (GameObject obj in GM.TINV.childGameObjects)
        {
            Destroy(obj.gameObject);
        }

        foreach (Transform child in GM.TINV.gameObject.transform)
        {
            Destroy(child.gameObject);
        }

        // Recreate items in UI
        foreach (TrackItem item in items)
        {

            GameObject itemUI = Instantiate(itemPrefab, itemListContainer);
            TrackItemUI uiowner = itemUI.GetComponent<TrackItemUI>();
            uiowner.SetTrackItemData(item);
        }
        StageButtons();
    }



    public void SetPiece()
    {
        // Refused once endTrack is 1, so a closed track takes no more pieces until Remove reopens
        // it.
        if (valid && GM.TINV.endTrack == 0)
        {

            movetopos = GM.TINV.PKS.hitBObj.transform.position;
            movetorot = GM.TINV.picker.transform.rotation;

            settingTrk = true;//set trk, update table
            print("AT s2hh");
            GM.IM.PlaySound();
            // AddTrackItem stores the current inputType, so the kind chosen by Straight, Left or
            // Right is saved with this piece before it is reset to 1.
            AddTrackItem();
            inputType = 1;

            // When the picker sits on the start piece's position the loop is closed, and endTrack
            // becomes 1 and is saved.
            if (GM.TINV.picker.transform.position == GM.TINV.titems[0].PartPos)
            {
                GM.TINV.endTrack = 1;
                PlayerPrefs.SetInt("endTrack", GM.TINV.endTrack);
            }

        }
    }

    public void SetStart()
    {
        // -1 marks the start piece; it is set before AddTrackItem reads it, even when the
        // placement is not valid.
        inputType = -1;
        print("AT 1");
        if (valid)
        {
            movetopos = GM.TINV.PKS.hitBObj.transform.position;
            movetorot = GM.TINV.picker.transform.rotation;

            settingTrk = true;//set trk, update table
            print("AT 2");
            GM.IM.PlaySound();
            AddTrackItem();
            inputType = 1;
        }
    }

    public void Straight()
    {


        // Aligns the picker with the last placed piece's heading; unlike Left and Right, this
        // still runs on a closed track.
        GM.TINV.picker.transform.rotation = placedTrk.transform.rotation;
        inputType = 1;
        print("AT 22");
    }

    public void Left()
    {
        if (GM.TINV.endTrack == 0)
        {
            // Turns a quarter left of the placed piece's heading; for example, a heading of 90
            // gives 0.
            float yrot = placedTrk.transform.eulerAngles.y;
            yrot -= 90;
            trackinventory.picker.transform.eulerAngles = new Vector3(0, yrot, 0);
            inputType = 2;//Left
            print("AT 3322");
        }
    }
    public void Right()
    {
        if (GM.TINV.endTrack == 0)
        {
            inputType = 3;//right
            // A quarter right of the placed heading; for example, 270 gives 360, which Unity reads
            // back as 0.
            float yrot = placedTrk.transform.eulerAngles.y;
            yrot += 90;
            trackinventory.picker.transform.eulerAngles = new Vector3(0, yrot, 0);
            print("AT 666623");
        }
    }

    void AddTrackItem()
    {

        if (valid && GM.TINV.titems.Count == 0)
        {
            print("v1");
            // Yaw is rounded to whole degrees, so 89.6 is stored as 90.
            trackinventory.AddtrackItem(
                GM.TINV.PKS.hitAObj.name, // Directly get the name from hitAObj
                inputType,
                GM.TINV.PKS.hitAObj.transform.position, // Directly get the position
                Mathf.Abs(Mathf.RoundToInt(GM.TINV.picker.transform.eulerAngles.y)), // Convert to rounded absolute value
                1, // Quantity
                false // IsLocked
            );

            UpdateTrackInventoryUI();
            return;
        }

        if (valid && GM.TINV.titems.Count > 0)
        {
            print("v2");
            trackinventory.AddtrackItem(
                GM.TINV.PKS.hitAObj.name, // Directly get the name from hitAObj
                inputType,
                GM.TINV.PKS.hitAObj.transform.position, // Directly get the position
                Mathf.Abs(Mathf.RoundToInt(GM.TINV.picker.transform.eulerAngles.y)), // Convert to rounded absolute value
                1, // Quantity
                false // IsLocked
            );
            UpdateTrackInventoryUI();
            return;
        }
    }

    public void ShowValidddd()
    {
        if (valid)
        {
            validObj.SetActive(true);
            notvalidObj.SetActive(false);

        }
        else
        {
            validObj.SetActive(false);
            notvalidObj.SetActive(true);
        }
    }

    public void CCW()
    {
        // Rotates a quarter turn about the picker's own up axis, and CW does the same the other
        // way.
        trackinventory.picker.transform.Rotate(Vector3.up * -90);
    }
    public void CW()
    {
        trackinventory.picker.transform.Rotate(Vector3.up * 90);
    }

    public void Remove()
    {
        if (GM.TINV.titems.Count > 0)
        {

            // Undo always takes the most recently placed piece, which is the list's last entry.
            lastItem = GM.TINV.titems[GM.TINV.titems.Count - 1];

            lastname = lastItem.TPartName;
            pos = lastItem.PartPos;


            print(lastItem.TPartName);
            trackinventory.RemovetrackItem(lastname, 1);

            // Any removal reopens a closed track, and the flag is saved so it survives a reload.
            GM.TINV.endTrack = 0;
            PlayerPrefs.SetInt("endTrack", GM.TINV.endTrack);
            inputType = 1;

        }

        UpdateTrackInventoryUI();

        // The picker returns to the removed piece's position so the next placement resumes there;
        // with an empty list it goes to the position kept from the previous removal.
        GM.TINV.picker.transform.position = pos;
    }


    public void HideIndi()
    {
        GM.INV.IUI.indi.gameObject.SetActive(false);
    }
}
