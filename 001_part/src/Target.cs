/*
 * Marks an interactable scene object and carries its item type, contents, state and quantity.
 * Awake caches the outline and tags the object. Start links to the GameManager and registers
 * box-like items in the shared box list. The selection calls and Update keep the outline green
 * while selected and switch it off when the object is neither selected nor hovered.
 */
using System;
using UnityEngine;
using UnityEngine.AI;  // allows us to use Nav Mesh Agent

//----- Script Name: Target.cs
//----- Script Desc: Holds basic information about an Item: Type, Content Type, State and Quantity. 
//----- Attached To: Any assets that can be interacted with throughout the environment.

[Serializable]
public class Target : MonoBehaviour
{


    // Variables
    [HideInInspector] public GameManager GM;
    public GameObject mp; //interact point
    public Peep MPS; //reference to peeps script instance
    public string itemName;
    public GameObject spot;


    // Enums
    public enum ItemType // Indicates what type of item
    {
        Box, Delivery, Desk, Workbench, Water_Cooler, TrackBox, Counter, Order
    }

    public ItemType itemType = ItemType.Box;

    public enum ContentType // Indicates what the box of assets contains
    {
        Empty, Asstorted, Tires, Wheels, Battery, Motor, Electronics, Car, Water
    }

    public ContentType contentType = ContentType.Empty;

    public enum ItemState // Indicates the state of the box
    {
        Idle, Held, Open, Occupied, Used
    }

    public ItemState itemState = ItemState.Idle;

    public bool station; // Checks if a box is currently at a station.
    public int quantity;
    public bool amSelected;

    public float yOffset = 0.0f;
    public NavMeshObstacle NMO;
    public Rigidbody rbody;
    public Outline outline;

    public Target(string name, ItemType itemType, ContentType contentType, ItemState itemState, int quantity)
    {

        this.itemType = itemType;
        this.contentType = contentType;
        this.itemState = itemState;
        this.quantity = quantity;

    }


    /// <summary>
    /// Runs before Start, so the outline is cached before SetSelected or Update can use it.
    /// </summary>
    void Awake()
    {
        outline = GetComponent<Outline>();
        gameObject.tag = "target";
    }



    // Start is called before the first frame update
    void Start()
    {
        itemName = gameObject.name;

        if (GameObject.Find("GameManager"))
        {
            GM = GameObject.Find("GameManager").GetComponent<GameManager>();

            // Only Box, Delivery and Order items join the box list, so desks, counters and other
            // fixtures are never saved as boxes.
            if (itemType == ItemType.Box || itemType == ItemType.Delivery || itemType == ItemType.Order)
            {

                // Boxes spawned by delivery code are already in the list before their Start runs,
                // and this check keeps them from being added twice.
                if (!GM.SIM.boxes.Contains(gameObject))
                {
                    GM.SIM.boxes.Add(gameObject);
                }

            }

        }

    }

    public void SetSelected()
    {
        amSelected = true;
        outline.OutlineColor = Color.green;
        outline.enabled = true;
    }

    public void NotSelected()
    {
        amSelected = false;
        outline.OutlineColor = Color.green;
        outline.enabled = false;
    }


    // Update is called once per frame
    void Update()
    {
        // A selected object keeps its green outline every frame and skips the hover check below.
        if (amSelected)
        {
            outline.OutlineColor = Color.green;
            outline.enabled = true;
            return;
        }
        // GM stays null when no GameManager was found, so the hover check is skipped then.
        if (GM && outline)
        {
            // Any object that is not the current hover target loses its outline.
            if (gameObject != GM.IH.hoverObject)
            {
                outline.OutlineColor = Color.cyan;
                outline.enabled = false;
            }
        }
    }

    public void DoState()
    {
    }
}
