/*
 * The inventory panel, reached as GM.INV.IUI. Its item list holds one button per item, named after
 * it, that picks the item to order at the desk; the order group shows the chosen item, its cost
 * and the order button. The add group shows the item being unpacked and the button that puts the
 * unpacked items on their rack.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryUI : MonoBehaviour
{
    public GameManager GM;
    public Transform itemListContainer;
    public Image indi;
    public GameObject addGrp;
    public GameObject ordGrp;
    public TextMeshProUGUI stkText;
    public TextMeshProUGUI ordItemCost;
    public TextMeshProUGUI ordTotLab;
    public TextMeshProUGUI ordlab;
    public GameObject tiresImg;
    public GameObject wheelsImg;
    public GameObject battImg;
    public GameObject motorImg;
    public GameObject tronImg;
    public GameObject carImg;
    public Button ADDItemButton;
    public Button ORDButton;
    public int itemCost = 100;

    /// <summary>
    /// The panel shows the stock as it is each time it opens.
    /// </summary>
    void OnEnable()
    {
        UpdateInventoryUI();
    }

    public void HideItemImg()
    {
        tiresImg.SetActive(false);
        wheelsImg.SetActive(false);
        battImg.SetActive(false);
        motorImg.SetActive(false);
        tronImg.SetActive(false);
        carImg.SetActive(false);
    }

    public void HideGrps()
    {
        addGrp.SetActive(false);
        ordGrp.SetActive(false);
    }

    /// <summary>
    /// Labels each item button with its name and the stock on its rack.
    /// </summary>
    public void UpdateInventoryUI()
    {
        foreach (Transform item in itemListContainer)
        {
            TextMeshProUGUI label = item.GetComponent<TextMeshProUGUI>();
            if (label)
            {
                label.text = item.name + " " + GM.INV.Stock(item.name);
            }
        }
    }

    /// <summary>
    /// An item button: makes the item the order, of ordQty at itemCost each, and shows the order button.
    /// </summary>
    public void SelectItem(string itemName)
    {
        GM.INV.onItemName = itemName;
        GM.SIM.ordCost = itemCost;
        GM.SIM.ordTot = itemCost * GM.SIM.ordQty;
        ordlab.text = itemName;
        ordItemCost.text = "$" + GM.SIM.ordCost;
        ordTotLab.text = "$" + GM.SIM.ordTot;
        indi.gameObject.SetActive(true);
        ORDButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// The add button: puts the unpacked items on their rack and ends unpacking.
    /// </summary>
    public void AddItem()
    {
        GM.INV.AddStock(GM.INV.onItemName, GM.SN.numberof);
        GM.SN.unpacking = false;
        ADDItemButton.interactable = false;
        HideItemImg();
        HideGrps();
        UpdateInventoryUI();
    }
}
