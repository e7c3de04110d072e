/*
 * The shop's stock, reached as GM.INV. Each rack registers itself here by its type, and the number
 * of items shown on a rack is the stock of that item. onItemName is the item being unpacked or
 * ordered, by its content name (Tires, Wheels, Battery, Motor, Electronics or Car).
 */
using UnityEngine;

public class Inventory : MonoBehaviour
{
    public InventoryUI IUI;
    public string onItemName;
    public Rack TireRack;
    public Rack WheelRack;
    public Rack BattRack;
    public Rack MotorRack;
    public Rack TronRack;
    public Rack CarRack;

    /// <summary>
    /// The rack that holds an item, or null when the name is none or its rack is not in the scene.
    /// </summary>
    public Rack RackFor(string itemName)
    {
        switch (itemName)
        {
            case "Tires": return TireRack;
            case "Wheels": return WheelRack;
            case "Battery": return BattRack;
            case "Motor": return MotorRack;
            case "Electronics": return TronRack;
            case "Car": return CarRack;
            default: return null;
        }
    }

    public int Stock(string itemName)
    {
        Rack rack = RackFor(itemName);
        return rack ? rack.activeItems : 0;
    }

    /// <summary>
    /// Adds qty items (takes them away when negative, never below none) and shows them on the rack.
    /// </summary>
    public void AddStock(string itemName, int qty)
    {
        Rack rack = RackFor(itemName);
        if (rack)
        {
            rack.activeItems = Mathf.Max(0, rack.activeItems + qty);
            rack.SetActiveObjects();
        }
    }
}
