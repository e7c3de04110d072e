/*
 * The shop, played through the start: the HUD and its target buttons, world interaction and the
 * camera, the economy (orders, deliveries, saved boxes, unpacking, customers and sales), the peeps
 * and the panels.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

/// <summary>
/// Every test starts inside the shop, level 1, with the starting funds and no saved boxes, because
/// the PlayerPrefs file is new each time.
/// </summary>
public class ShopTests : GameTest
{
    public ShopTests()
    {
        Play(1);
    }

    /// <summary>Selects the peep and the target, then double-clicks the target so the peep walks there.</summary>
    void Walk(string peep, string target)
    {
        // Walk sends a peep in three mouse steps: select the peep, select the target, then
        // double-click the target. It then waits 4 s, which is enough for the walks these tests
        // use.
        p.Do("mouse " + peep + " left");
        p.Do("mouse " + target + " left");
        p.Do("mouse " + target + " left double");
        p.Wait(4);
    }

    [Fact]
    public void HudShowsMoneyReputationDayAndTwelveHourClock()
    {
        // These are the starting HUD values for a fresh save: $1000, no reputation, day 1, 8 AM.
        Assert.Equal("$1000", Text("lab_funds"));
        Assert.Equal("RP 0", Text("lab_rep"));
        Assert.Equal("Day 1", Text("lab_day"));
        Assert.Equal("08:00 AM", Text("lab_clock"));
        // Thirty seconds of play moves the clock 30 minutes, so one real second is one game
        // minute.
        p.Wait(30);
        Assert.Equal("08:30 AM", Text("lab_time"));
    }

    [Fact]
    public void WaterCoolerOffersUseOnceTheWorkerIsThere()
    {
        p.Do("mouse Worker left");
        p.Do("mouse Water Cooler left");
        Assert.True(Find("Btn_Use").activeSelf);
        // Use shows as soon as the cooler is selected but stays disabled until the worker is
        // standing at it.
        Assert.False(Get<UnityEngine.UI.Button>("Btn_Use").interactable);

        p.Do("mouse Water Cooler left double");
        p.Wait(4);
        Assert.True(Get<UnityEngine.UI.Button>("Btn_Use").interactable);
    }

    [Fact]
    public void WorkerHoldsAndPlacesABox()
    {
        Walk("Worker", "Box 1");
        p.Do("click Btn_Hold");
        // Holding parents the box to the worker; placing sets the parent back to null and writes
        // the box into the BoxData save.
        Assert.Same(Find("Worker").transform, Find("Box 1").transform.parent);
        Assert.Equal(Target.ItemState.Held, Get<Target>("Box 1").itemState);

        p.Do("click Btn_Place");
        Assert.Null(Find("Box 1").transform.parent);
        Assert.Contains("Box 1", PlayerPrefs.GetString("BoxData"));

        // The next visit moves the layout's own box to its saved place rather than adding a copy.
        Vector3 placed = Find("Box 1").transform.position;
        // A new Player starts the game over, but the environment variable set in the constructor
        // is unchanged, so it reads the same PlayerPrefs file and the saved boxes.
        p = new Player(System.IO.TextWriter.Null);
        Play(1);
        // Exactly one object named Box 1 must exist, which shows the save moved the box instead of
        // adding a second one.
        Assert.Single(Object.FindObjectsOfType<Target>(), t => t.name == "Box 1");
        Assert.Equal(placed, Find("Box 1").transform.position);
    }

    [Fact]
    public void DoExitGoesBackToTheFrontEnd()
    {
        p.Do("click Btn_Exit");
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        Assert.True(Find("FrontPanel").activeSelf);
        // Going back to the front end clears inScene.
        Assert.False(GM.inScene);
    }

    [Fact]
    public void HoverShowsTheNameAndClicksSelectAndDeselect()
    {
        p.Do("mouse Worker");
        Assert.Equal("Worker", Text("hoverName"));
        // Hovering shows the peep's name and turns on its outline without selecting it.
        Assert.True(Get<Peep>("Worker").outline.enabled);

        p.Do("mouse Worker left");
        Assert.Same(Find("Worker"), GM.IH.selectedPeep);
        Assert.Equal("Worker", Text("peepName"));

        // A right click on the selected peep clears the selection and hides the peep panel.
        p.Do("mouse Worker right");
        Assert.Null(GM.IH.selectedPeep);
        Assert.False(Find("PeepPanel").activeSelf);
    }

    [Fact]
    public void DoubleClickSendsTheWorkerAndRightDoubleClickResetsAll()
    {
        p.Do("mouse Worker left");
        p.Do("mouse cell 3 2 left double");
        p.Wait(6);
        // Six seconds is enough for the worker to end within 0.5 units of the cell double-clicked.
        Assert.True(Vector3.Distance(Find("cell 3 2").transform.position, Find("Worker").transform.position) < 0.5f);

        p.Do("mouse Desk left");
        // A right double-click on the ground clears both the selected target and the selected
        // peep.
        p.Do("mouse Ground right double");
        Assert.Null(GM.IH.selectedPeep);
        Assert.Null(GM.IH.selectedTarget);
    }

    [Fact]
    public void QuickClicksOnTwoObjectsAreNoDoubleClick()
    {
        p.Do("mouse Worker left");
        Vector3 before = Find("Worker").transform.position;
        p.Do("mouse cell 3 2");
        // The press and the release are split over frames by hand so that the second click lands
        // on the desk, not on the cell, and both clicks come inside the double-click time.
        Devices.PressMouse(0);
        p.Frame();
        Devices.ReleaseMouse(0);
        p.Frame();
        // The desk is aimed at through the screen point of its collider's centre, so the click
        // raycast hits the desk.
        Vector3 desk = Camera.main.WorldToScreenPoint(Find("Desk").GetComponent<Collider>().bounds.center);
        Devices.MoveMouse(desk.x, desk.y);
        p.Frame();
        Devices.PressMouse(0);
        p.Frame();
        Devices.ReleaseMouse(0);
        p.Wait(4);
        // The worker has not moved, which shows two quick clicks on different objects do not count
        // as a double-click.
        Assert.Equal(before, Find("Worker").transform.position);
    }

    [Fact]
    public void CameraZoomsAndPansWithinItsClamps()
    {
        Transform cam = Find("Main Camera").transform;
        p.Do("scroll 0.5");
        // Scrolling 0.5 zooms in to the near limit of z 8, and scrolling -5 goes out to the far
        // limit of z 26.
        Assert.Equal(8f, cam.localPosition.z, 3);
        p.Do("scroll -5");
        Assert.Equal(26f, cam.localPosition.z, 3);

        Transform rig = Find("CamRig").transform, worker = Find("Worker").transform;
        p.Do("mouse Worker left");
        float away = Vector3.Distance(rig.position, worker.position);
        // F moves the camera rig toward the selected worker.
        p.Do("key f");
        p.Wait(1);
        Assert.True(Vector3.Distance(rig.position, worker.position) < away);

        p.Do("hold w 0.2");
        Assert.True(Find("CamRig").transform.position.z < -2f);
        p.Do("hold a 2");
        // Holding A for 2 s is long enough to stop at the pan limit of x 10.
        Assert.Equal(10f, Find("CamRig").transform.position.x, 3);
    }

    [Fact]
    public void DeskOrderTakesFundsAndDeliversTheBoxWhichIsSaved()
    {
        Walk("Worker", "Desk");
        p.Do("click Btn_Use");
        p.Wait(0.2f);
        p.Do("click Tires");
        // One set of tires comes to $100, which is taken from the funds when the order is placed:
        // 1000 - 100 = 900.
        Assert.Equal("$100", Text("ordTotLab"));
        p.Do("click Btn_Order");
        Assert.Equal(900, GM.funds);
        Assert.Equal("$900", Text("lab_funds"));

        p.Wait(5.5f);
        // After 5.5 s exactly one box named "Delivery #…" exists. It carries the order's type and
        // contents and is saved under its own name.
        Target box = Object.FindObjectsOfType<Target>().Single(t => t.name.StartsWith("Delivery #"));
        Assert.Equal(Target.ItemType.Order, box.itemType);
        Assert.Equal(Target.ContentType.Tires, box.contentType);
        string name = box.name;
        Assert.Contains(name, PlayerPrefs.GetString("BoxData"));

        // After a restart the delivered box and the lowered funds both come back from the save.
        p = new Player(System.IO.TextWriter.Null);
        Play(1);
        Assert.NotNull(Find(name));
        Assert.Equal(900, GM.funds);
    }

    [Fact]
    public void DeliverDropsASavedBox()
    {
        p.Do("click Btn_Deliver");
        Assert.Equal("A box was delivered.", Text("scn_msg"));
        Target box = Object.FindObjectsOfType<Target>().Single(t => t.name.StartsWith("Delivery "));
        // Btn_Deliver drops a box at the drop point and saves it there.
        Assert.Equal(Find("drop").transform.position, box.transform.position);
        Assert.Contains(box.name, PlayerPrefs.GetString("BoxData"));
    }

    [Fact]
    public void UnpackingFadesTheBoxAndAddPutsItsItemsOnTheRack()
    {
        Walk("Worker", "Box 1");
        p.Do("click Btn_Hold");
        p.Do("mouse Workbench left");
        p.Do("mouse Workbench left double");
        p.Wait(4);
        p.Do("click Btn_Unpack");
        // Unpacking sets the unpacking flag and shows the box's contents as Tires with their
        // image.
        Assert.True(GM.SN.unpacking);
        Assert.Equal("Tires", Text("stkText"));
        Assert.True(Find("TiresImg").activeSelf);

        p.Wait(1.2f);
        // By 1.2 s the box's material alpha has reached 0.
        Assert.Equal(0f, Get<Renderer>("Box 1").material.color.a, 3);
        p.Do("click Btn_Add");
        // Add raises tire stock to 5, shows the rack slot Tires 4 and ends unpacking.
        Assert.Equal(5, GM.INV.Stock("Tires"));
        Assert.True(Find("Tires 4").activeSelf);
        Assert.False(GM.SN.unpacking);

        p.Wait(0.5f);
        Assert.Null(Find("Box 1"));
        // Unity's overloaded == treats a destroyed object as null, which Assert.Null would not, so
        // the worker's held object is checked with == null.
        Assert.True(Get<Peep>("Worker").ho == null);
    }

    [Fact]
    public void CustomerComesToTheCounterBuysAndLeaves()
    {
        // Fifty seconds is long enough for a customer to arrive; the first one found should be the
        // simulation's ACS.
        p.Wait(50);
        Customer customer = Object.FindObjectsOfType<Customer>().First();
        Assert.Same(customer, GM.SIM.ACS);

        string[] items = { "Tires", "Wheels", "Battery", "Motor", "Electronics", "Car" };
        int stock = items.Sum(GM.INV.Stock);

        Walk("Worker", "Counter");
        Assert.Equal(Customer.CusState.Exit, customer.cusState);
        Assert.StartsWith("Sold ", Text("scn_msg"));
        // Each unit sold adds $150: if stock falls by 1, funds go from 1000 to 1150. The new total
        // is also saved under funds.
        Assert.Equal(1000 + 150 * (stock - items.Sum(GM.INV.Stock)), GM.funds);
        Assert.Equal(GM.funds, PlayerPrefs.GetInt("funds"));
        p.Wait(10);
        // This uses == null because Unity's overloaded equality sees the destroyed customer as
        // null.
        Assert.True(customer == null);
    }

    [Fact]
    public void LeavingTheShopEndsItsCustomerSpawns()
    {
        p.Wait(30);
        p.Do("click Btn_Exit");
        Play(1);
        // The first visit's spawn was due 38 s in, during this visit; this visit's own comes 15 s in at the earliest.
        p.Wait(14);
        Assert.DoesNotContain(Object.FindObjectsOfType<Peep>(), peep => peep.name == "Customer");
    }

    [Fact]
    public void PeepBodiesAreBuiltByTypeAndStaffWanderToWorkPois()
    {
        // The owner's body is built from PeepParts with the staff material.
        Assert.Equal("staff", Find("Owner").transform.Find("PeepParts(Clone)/Body").GetComponent<Renderer>().material.name);
        Pet cat = Find("Cat").transform.Find("CatBody(Clone)").GetComponent<Pet>();
        // The cat's body shares its animator with the Cat peep, so the peep can drive the body's
        // animation.
        Assert.Same(cat.animator, Get<Peep>("Cat").animator);

        p.Wait(40);
        // After 40 s the owner and the worker have each chosen a work point from the scene's list.
        Assert.Contains(Get<Peep>("Owner").poi, GM.SN.workPOIList);
        Assert.Contains(Get<Peep>("Worker").poi, GM.SN.workPOIList);
        Assert.NotEqual("", cat.animator.state);
    }

    [Fact]
    public void InventoryAndTrackEditorPanelsCloseEachOther()
    {
        // T opens the inventory. Opening the track editor closes it, shows the picker and hides
        // the left panel.
        p.Do("key T");
        Assert.True(Find("InventoryPanel").activeSelf);
        p.Do("click Btn_TrackEd");
        Assert.False(Find("InventoryPanel").activeSelf);
        Assert.True(Find("TrackEdPanel").activeSelf);
        Assert.True(Find("Picker").activeSelf);
        Assert.False(Find("LeftPanel").activeSelf);

        p.Do("click Btn_CloseAll");
        Assert.False(Find("TrackEdPanel").activeSelf);
        Assert.True(Find("LeftPanel").activeSelf);
        // Close All shuts the editor, clears trackedit and brings the left panel back.
        Assert.False(GM.IH.trackedit);

        p.Do("click Btn_ToggleLeft");
        Assert.False(Find("LeftPanel").activeSelf);
    }

    [Fact]
    public void PanelsStayShutWhilePausedAndThePointerOverOneIsSeen()
    {
        p.Do("click Btn_Pause");
        // While the shop is paused, T does not open the inventory.
        p.Do("key T");
        Assert.False(Find("InventoryPanel").activeSelf);
        p.Do("click Btn_Resume");

        p.Do("key T");
        p.Do("over InventoryPanel");
        // overPanel follows the pointer, true over the inventory panel and false over nothing.
        Assert.True(GM.IH.overPanel);
        p.Do("over none");
        Assert.False(GM.IH.overPanel);
    }

    [Fact]
    public void RacksShowTheirStock()
    {
        // At the start of the shop the tires rack shows slots up to Tires 2, and the inventory
        // lists it under that name.
        Assert.Same(Get<Rack>("TiresRack"), GM.INV.TireRack);
        Assert.True(Find("Tires 2").activeSelf);
        Assert.False(Find("Tires 3").activeSelf);
        p.Do("key T");
        Assert.Equal("Tires 2", Text("Tires"));
    }
}
