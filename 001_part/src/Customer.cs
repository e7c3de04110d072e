/*
 * A customer's errand, on the object spawned under a Customer peep. At Start the customer heads
 * for the track when a closed track is laid (one customer in two), and for the counter otherwise.
 * At the counter it becomes the simulation's active customer; RollForPurchase then tries to buy
 * numbtoSell random items, each sold when its rack has one. At the track the peep spawns myCar and
 * calls TrackTimer, which ends the drive after trackTime. Either way the customer then exits.
 */
using Timers;
using UnityEngine;

public class Customer : MonoBehaviour
{
    public enum CusState
    {
        Buy,
        Race,
        Exit,
    }

    public GameManager GM;
    public Peep PS;
    public CusState cusState;
    public bool driving;
    public GameObject myCar;
    public float trackTime = 30f;
    public int itemPrice = 150;

    static readonly string[] items = { "Tires", "Wheels", "Battery", "Motor", "Electronics", "Car" };

    void Start()
    {
        GM = GameObject.Find("GameManager").GetComponent<GameManager>();
        PS = GetComponentInParent<Peep>();
        if (GM.TINV.endTrack == 1 && GM.SN.trkPOIList.Count > 0 && Random.Range(0, 2) == 0)
        {
            cusState = CusState.Race;
            GoTo(GM.SN.trkPOIList[Random.Range(0, GM.SN.trkPOIList.Count)]);
        }
        else
        {
            cusState = CusState.Buy;
            GoTo(GM.SN.buyLoc);
        }
    }

    void Update()
    {
        // Only one customer is served at a time; the others wait at the counter.
        if (cusState == CusState.Buy && PS.atDest && GM.SIM.ACS == null)
        {
            GM.SIM.ACS = this;
            GM.SIM.CPS = PS;
            GM.SIM.activeCustObj = PS.gameObject;
            print("customer at counter");
        }
    }

    void GoTo(GameObject poi)
    {
        PS.poi = poi;
        PS.agent.SetDestination(poi.transform.position);
    }

    public void RollForPurchase()
    {
        for (int i = 0; i < GM.SN.numbtoSell; i++)
        {
            string item = items[Random.Range(0, items.Length)];
            GM.SN.haveit = GM.INV.Stock(item) > 0;
            if (GM.SN.haveit)
            {
                GM.INV.AddStock(item, -1);
                GM.funds += itemPrice;
                PlayerPrefs.SetInt("funds", GM.funds);
                GM.SN.saleNumb++;
            }
        }
        GM.reputation += GM.SN.saleNumb > 0 ? 1 : -1;
        GM.IM.audioSource.clip = GM.SN.saleNumb > 0 ? GM.IM.sale_snd : GM.IM.nosale_snd;
        GM.IM.audioSource.Play();
        GM.SN.scn_msg_panel.SetActive(true);
        GM.SN.scn_msg.text = "Sold " + GM.SN.saleNumb + " items.";
        GM.SN.lab_funds.text = "$" + GM.funds;
        GM.SN.lab_rep.text = "RP " + GM.reputation;
        GM.INV.IUI.UpdateInventoryUI();
        GM.SIM.ACS = null;
        GM.SN.serving = false;
        Exit();
    }

    public void TrackTimer()
    {
        TimersManager.SetTimer(this, trackTime, EndDrive);
    }

    void EndDrive()
    {
        Destroy(myCar);
        Exit();
        driving = false;
    }

    void Exit()
    {
        cusState = CusState.Exit;
        GoTo(GM.SN.exitLoc);
    }
}
