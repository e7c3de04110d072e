/*
 * Keeps the placed track layout as an ordered list of pieces and persists it to PlayerPrefs as
 * JSON. AddtrackItem appends pieces and RemovetrackItem takes them off, and each call re-saves the
 * whole list. LoadTrackInventory restores the list and the closed-track flag and restages the UI
 * buttons. DeleteTrackInventory wipes the save, the list and the spawned objects, and reopens the
 * track.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
public class TrackItem
{
    /// <summary>
    /// Name of the picked object the piece was placed at; RemovetrackItem finds pieces by it.
    /// </summary>
    public string TPartName;
    public int Quantity;
    public bool IsLocked;
    public Vector3 PartPos;
    /// <summary>
    /// Placement kind taken from the UI's inputType: -1 for the start piece, 1 straight, 2 left, 3
    /// right.
    /// </summary>
    public int Type;
    /// <summary>
    /// Yaw in whole degrees, rounded before it is stored.
    /// </summary>
    public float Yrot;



    public TrackItem(string tpartname, int type, Vector3 partPos, float yrot, int quantity, bool isLocked = false)
    {
        TPartName = tpartname;
        Type = type;
        PartPos = partPos;
        Quantity = quantity;
        IsLocked = isLocked;
        Yrot = yrot;

    }



    // Add more to the current amount
    public void AddQuantity(int amount)
    {
        Debug.Log("dont want");
    }




}

/// <summary>
/// Wrapper so JsonUtility, which cannot serialize a bare list at top level, can write the item
/// list.
/// </summary>
[Serializable]
public class TrackInventoryData
{
    public List<TrackItem> titems;

    public TrackInventoryData(List<TrackItem> titems)
    {
        this.titems = titems;
    }
}

[Serializable]
public class TrackInventory: MonoBehaviour
{
    public GameManager GM;
    public TrackInventoryUI TIUI;
    public GameObject picker;
    public GameObject selected;
    public Picker PKS;
    public GameObject start;
    public GameObject straight;
    public GameObject left;
    public GameObject right;
    /// <summary>
    /// Set to 1 once the layout has closed back onto its first piece, and placement is refused
    /// while it is set; it is saved under its own key.
    /// </summary>
    public int endTrack;


    public string onItemName;
    public Rack BattRack;
    public Rack MotorRack;
    public Sprite motorSprite;
    public Sprite battSprite;
    public int theQty;
    /// <summary>
    /// Placed pieces in placement order; the first entry is the start piece and the last is what
    /// Remove takes off.
    /// </summary>
    public List<TrackItem> titems = new List<TrackItem>();


    public List<GameObject> childGameObjects = new List<GameObject>();


    // Add an item, updating the qty if it exists

    public void AddtrackItem(string tpartname, int type, Vector3 partpos, float yrot, int quantity, bool isLocked = false)
    {
        // Item with the same name
        var existingItem = titems.Find(titem => titem.TPartName == tpartname);

        // Both branches append a new entry, so a repeated name becomes a second piece rather than
        // a larger quantity.
        if (existingItem != null)
        {
            titems.Add(new TrackItem(tpartname, type, partpos, yrot, quantity, isLocked));
        }
        else{
            titems.Add(new TrackItem(tpartname, type, partpos, yrot, quantity, isLocked));
        }


        SaveTrackInventory();
    }
    // Remove an item, checking for quantity
    public void RemovetrackItem(string tpartname, int quantity)
    {
        var existingItem = titems.Find(titem => titem.TPartName == tpartname);
        print("q " + existingItem?.Quantity);
        // A piece leaves the list only when its quantity lands exactly on zero; placed pieces
        // carry 1, so removing 1 deletes it.
        if (existingItem != null && existingItem.Quantity > 0)
        {
            print("exist qty A" + existingItem.Quantity);
            existingItem.Quantity -= quantity;
            print("exist qty B" + existingItem.Quantity);
            if (existingItem.Quantity == 0)
            {
                print("exist qty C" + existingItem.Quantity);
                titems.Remove(existingItem);
            }

            if (GM.initInventory == false && existingItem.Quantity == 0)
            {
                print("exist qty CCC" + existingItem.Quantity);
            }
            SaveTrackInventory();
        }

    }

    // Get all tracked items
    public List<TrackItem> GetItems()
    {
        return titems;
    }



    // Save Track Inventory to PlayerPrefs
    public void SaveTrackInventory()
    {
        TrackInventoryData data = new TrackInventoryData(titems);
        string jsonData = JsonUtility.ToJson(data);
        PlayerPrefs.SetString("SavedTrackInventory", jsonData);
        PlayerPrefs.Save();
    }

    // Load Track Inventory from PlayerPrefs
    public void LoadTrackInventory()
    {
        if (PlayerPrefs.HasKey("SavedTrackInventory"))
        {
            string jsonData = PlayerPrefs.GetString("SavedTrackInventory");
            TrackInventoryData data = JsonUtility.FromJson<TrackInventoryData>(jsonData);
            titems = data.titems;
        }
        else
        {
            titems = new List<TrackItem>(); // Empty inventory if no saved data
        }

        // GetInt returns 0 when the key is absent, so a fresh game starts with an open track.
        endTrack = PlayerPrefs.GetInt("endTrack");
        TIUI.StageButtons();
    }

    public void DeleteTrackInventory()
    {
        // Without a saved layout nothing is cleared and only a warning is logged.
        if (PlayerPrefs.HasKey("SavedTrackInventory"))
        {
            PlayerPrefs.DeleteKey("SavedTrackInventory");
            titems.Clear(); // Clear the local inventory list
            endTrack = 0; // reopen the track, as Remove does
            PlayerPrefs.SetInt("endTrack", endTrack);

            childGameObjects.Clear();

            foreach (Transform child in TIUI.itemListContainer)
            {
                Destroy(child.gameObject);
            }

            // Every child under the GameObject of GM.TINV is destroyed along with the UI rows.
            foreach (Transform child in GM.TINV.gameObject.transform)
            {
                Destroy(child.gameObject);
            }

            PlayerPrefs.Save(); // Ensure changes take effect
            // With the list now empty, the refresh restages the UI to offer the start piece again.
            TIUI.UpdateTrackInventoryUI(); // Refresh the UI
        }
        else
        {
            Debug.LogWarning("No track inventory found to delete.");
        }
    }


    void Start()
    {
        picker.SetActive(false);
        selected.SetActive(false);
        LoadTrackInventory();
    }
}
