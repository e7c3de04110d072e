/*
 * Registers a storage rack with the GameManager inventory under the slot for its RackType. It
 * shows only the first activeItems objects of RackList.
 */
using System.Collections.Generic;
using UnityEngine;

public class Rack : MonoBehaviour
{
    public enum RackType
    {
        Motor,
        Battery,
        Car,
        Wheels,
        Tires,
        Electronics,
    }

    [HideInInspector] public GameManager GM;
    public RackType rackType;
    public int activeItems;
    public List<GameObject> RackList = new List<GameObject>();

    // Start is called before the first frame update
    void Start()
    {
        SetActiveObjects();
        if (GameObject.Find("GameManager"))
        {
            GM = GameObject.Find("GameManager").GetComponent<GameManager>();
            // A later rack of the same type overwrites the earlier registration.
            switch (rackType)
            {
                case RackType.Tires:
                    GM.INV.TireRack = this;
                    break;
                case RackType.Wheels:
                    GM.INV.WheelRack = this;
                    break;
                case RackType.Battery:
                    GM.INV.BattRack = this;
                    break;
                case RackType.Motor:
                    GM.INV.MotorRack = this;
                    break;
                case RackType.Electronics:
                    GM.INV.TronRack = this;
                    break;
                case RackType.Car:
                    GM.INV.CarRack = this;
                    break;
                default:

                    break;
            }
        }
    }

    void Update()
    {
        // Holding q reapplies activeItems every frame, so a changed count shows while the key is
        // down.
        if (Input.GetKey("q"))
        {
            SetActiveObjects();
        }
    }

    /// <summary>
    /// An object is visible when its index is below activeItems. With 5 objects and activeItems 3,
    /// entries 0 to 2 are shown and 3 and 4 hidden. Zero or a negative value hides all of them, and
    /// a count above the list length shows all.
    /// </summary>
    public void SetActiveObjects()
    {
        for (int i = 0; i < RackList.Count; i++)
        {
            RackList[i].SetActive(i < activeItems);
        }
    }
}
