/*
 * Builds the scenes that the game's code loads, from the game's own classes, as Unity would load
 * them from scene files: build index 0 the front end, with the GameManager object that outlives
 * scene loads (its interface, input handler, simulation, inventories, prefabs and the menus and
 * panels of its canvas), 1 the shop named "Shop", and 2 the race. Objects get the names, tags,
 * layers and inspector references that the code expects; art is left out.
 */
using System.Collections.Generic;
using Timers;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;

/// <summary>
/// Holds one builder per scene. Register hands each builder to Scenes inside a Build call, and the
/// builders make objects with the helpers at the bottom. Only Root adds to the shared roots list,
/// and only those roots are woken.
/// </summary>
public static class GameScenes
{
    /// <summary>
    /// The roots of the build in progress, shared by all builders. Build clears it first, so a
    /// build started inside another build would drop the outer build's roots.
    /// </summary>
    static readonly List<GameObject> roots = new List<GameObject>();

    /// <summary>
    /// Each builder is passed as a lambda, so no object is made here; a scene is built only when
    /// Scenes calls its lambda.
    /// </summary>
    public static void Register()
    {
        Scenes.Register(0, "FrontEnd", () => Build(BuildFrontEnd));
        Scenes.Register(1, "Shop", () => Build(BuildShop));
        Scenes.Register(2, "Race", () => Build(BuildRace));
    }

    /// <summary>
    /// Builds a scene with its roots inactive, so every reference is set before the first Awake,
    /// then wakes the roots.
    /// </summary>
    static void Build(System.Action build)
    {
        // Clears the roots of the previous scene, so the loop below wakes only what this build
        // created.
        roots.Clear();
        build();
        // Children made with Obj are active themselves and wake with their root. The exceptions
        // are the objects a builder switched off, such as Loading, both panels and the shop
        // canvas; they stay hidden after the root wakes.
        foreach (GameObject root in roots)
        {
            root.SetActive(true);
        }
    }

    static void BuildFrontEnd()
    {
        // The front end's only root. Every manager sits on this one object and the rest of the
        // front end hangs below it or under Prefabs.
        GameObject gmo = Root("GameManager");
        GameManager gm = gmo.AddComponent<GameManager>();
        InterfaceManager im = gmo.AddComponent<InterfaceManager>();
        gmo.AddComponent<AudioSource>();
        InteractionHandler ih = gmo.AddComponent<InteractionHandler>();
        Simulation sim = gmo.AddComponent<Simulation>();
        Inventory inv = gmo.AddComponent<Inventory>();
        // The links run both ways: the GameManager gets each helper, and the input handler,
        // interface and simulation get the GameManager back.
        gm.IH = ih;
        gm.IM = im;
        gm.SIM = sim;
        gm.INV = inv;
        ih.GM = gm;
        im.GM = gm;
        sim.GM = gm;
        im.click_snd = Clip("click");
        im.position_snd = Clip("position");
        im.cancel_snd = Clip("cancel");
        im.sale_snd = Clip("sale");
        im.nosale_snd = Clip("nosale");
        im.timeclk_snd = Clip("timeclock");
        im.deliver_snd = Clip("deliver");

        // Prefabs are kept out of the scenes, so only their copies run.
        Transform prefabs = Engine.CreatePrefab("Prefabs").transform;
        // These templates sit under the Prefabs object, not a scene root, so Build never wakes
        // them. PeepObj and TargetObj give them the same tag, layer, collider and components as
        // the shop's own peeps and targets.
        sim.peepParts = PeepPartsPrefab(prefabs);
        sim.petPrefab = PetPrefab(prefabs);
        sim.customerPrefab = Obj("CustomerErrand", prefabs);
        sim.customerPrefab.AddComponent<Customer>();
        sim.custPeepPrefab = PeepObj("Customer", prefabs, Peep.PeepType.Customer, 0, 0);
        sim.boxPrefab = TargetObj("Box", prefabs, Target.ItemType.Box, 0, 0);
        // The box template holds four items of the "Asstorted" content type. The shop's Box 1
        // holds three tires instead.
        sim.boxPrefab.GetComponent<Target>().contentType = Target.ContentType.Asstorted;
        sim.boxPrefab.GetComponent<Target>().quantity = 4;
        // The kart is a bare named object with no collider or component.
        sim.cars.Add(Obj("Kart", prefabs));

        // The track inventory and its picker are children of the GameManager object, so they exist
        // as long as that object does.
        TrackInventory tinv = Obj("TrackInventory", gmo.transform).AddComponent<TrackInventory>();
        gm.TINV = tinv;
        tinv.GM = gm;
        GameObject picker = Obj("Picker", gmo.transform);
        tinv.PKS = picker.AddComponent<Picker>();
        // Local to Picker, end A is at (0, 0.5, 0) and end B at (0, 0.5, 1): both 0.5 up and one
        // unit apart along z.
        tinv.PKS.A = Obj("A", picker.transform, 0, 0.5f, 0);
        tinv.PKS.B = Obj("B", picker.transform, 0, 0.5f, 1);
        tinv.picker = picker;
        tinv.selected = Obj("Selected", gmo.transform);
        // The four track pieces are templates under Prefabs, not children of the GameManager.
        tinv.start = Obj("TrackStart", prefabs);
        tinv.straight = Obj("TrackStraight", prefabs);
        tinv.left = Obj("TrackLeft", prefabs);
        tinv.right = Obj("TrackRight", prefabs);

        // The raycaster goes on the canvas and the event system on its own child of the
        // GameManager. Both are handed to the input handler rather than looked up by it.
        Transform canvas = Obj("Canvas", gmo.transform).transform;
        ih.raycaster = canvas.gameObject.AddComponent<GraphicRaycaster>();
        ih.eventSystem = Obj("EventSystem", gmo.transform).AddComponent<EventSystem>();

        im.FrontPanel = Obj("FrontPanel", canvas);
        UIMenu main = Menu("MainMenuScreen", im.FrontPanel.transform);
        UIMenu options = Menu("OptionsScreen", im.FrontPanel.transform);
        UIMenu practice = Menu("PracticeScreen", im.FrontPanel.transform);
        im.MainMenuScreen = main.gameObject;
        im.OptionsScreen = options.gameObject;
        im.PracticeScreen = practice.gameObject;
        // MenuPractice and PracticeScreen refer to the same object.
        im.MenuPractice = practice.gameObject;
        // The main menu starts as the current menu. Each screen's CanvasGroup, added by Menu, is
        // what Player.Interactable checks before a click.
        im.currentMenu = main;
        // Btn adds its calls in argument order, so the click sound plays before the menu changes.
        Btn("Btn_Practice", main.transform, im.PlaySound, () => im.ShowMenu(practice));
        Btn("Btn_Options", main.transform, im.PlaySound, () => im.ShowMenu(options));
        Btn("Btn_Quit", main.transform, im.MaxQuit);
        Btn("Btn_OptionsBack", options.transform, im.PlaySound, () => im.ShowMenu(main));
        Btn("Btn_PracticeBack", practice.transform, im.PlaySound, () => im.ShowMenu(main));
        // SetScene gets build indices 1 and 2, the Shop and Race scenes that Register maps.
        Btn("Btn_Level1", practice.transform, im.PlaySound, () => im.SetScene(1));
        Btn("Btn_Level2", practice.transform, im.PlaySound, () => im.SetScene(2));
        im.selLabel = Text("selLabel", practice.transform);
        im.Loading = Obj("Loading", canvas);
        im.Loading.SetActive(false);
        // Loading is shown first and PracticePlay is called second, so the indicator is already on
        // while the play call runs.
        Btn("Btn_Play", practice.transform, () => im.Loading.SetActive(true), im.PracticePlay);

        // These three buttons sit directly on the canvas, outside every menu, so no menu's
        // CanvasGroup affects them.
        Btn("Btn_ToggleLeft", canvas, im.ToggleLeft);
        Btn("Btn_CloseAll", canvas, im.CloseAll);
        Btn("Btn_Deliver", canvas, sim.Deliver);
        im.InventoryPanel = InventoryPanel(canvas, gm, inv, sim);
        im.TrackEdPanel = TrackEdPanel(canvas, gm, tinv, prefabs);
    }

    /// <summary>
    /// Builds the inventory panel, links it with the Inventory in both directions, and returns it
    /// hidden.
    /// </summary>
    static GameObject InventoryPanel(Transform canvas, GameManager gm, Inventory inv, Simulation sim)
    {
        GameObject panel = Obj("InventoryPanel", canvas);
        panel.AddComponent<UIPanelDetector>();
        InventoryUI iui = panel.AddComponent<InventoryUI>();
        inv.IUI = iui;
        iui.GM = gm;
        iui.itemListContainer = Obj("ItemList", panel.transform).transform;
        // The loop variable is a fresh variable on each pass in C#, so each lambda passes its own
        // item name to SelectItem.
        foreach (string item in new[] { "Tires", "Wheels", "Battery", "Motor", "Electronics", "Car" })
        {
            // The label is added to the button's own object, not a child, so the button's name and
            // its visible text are the same string.
            Btn(item, iui.itemListContainer, () => iui.SelectItem(item)).gameObject.AddComponent<TextMeshProUGUI>().text = item;
        }
        iui.indi = Obj("indi", panel.transform).AddComponent<Image>();
        iui.addGrp = Obj("AddGrp", panel.transform);
        iui.stkText = Text("stkText", iui.addGrp.transform);
        iui.tiresImg = Obj("TiresImg", iui.addGrp.transform);
        iui.wheelsImg = Obj("WheelsImg", iui.addGrp.transform);
        iui.battImg = Obj("BattImg", iui.addGrp.transform);
        iui.motorImg = Obj("MotorImg", iui.addGrp.transform);
        iui.tronImg = Obj("TronImg", iui.addGrp.transform);
        iui.carImg = Obj("CarImg", iui.addGrp.transform);
        iui.ADDItemButton = Btn("Btn_Add", iui.addGrp.transform, iui.AddItem);
        iui.ordGrp = Obj("OrdGrp", panel.transform);
        iui.ordlab = Text("ordlab", iui.ordGrp.transform);
        iui.ordItemCost = Text("ordItemCost", iui.ordGrp.transform);
        iui.ordTotLab = Text("ordTotLab", iui.ordGrp.transform);
        // The order button calls the simulation directly rather than going through InventoryUI.
        iui.ORDButton = Btn("Btn_Order", iui.ordGrp.transform, sim.DoOrder);
        // The panel is switched off before its root wakes, so it stays hidden when the front end
        // starts.
        panel.SetActive(false);
        return panel;
    }

    /// <summary>
    /// Builds the track editor panel, links it with the TrackInventory, and returns it hidden. It
    /// creates its row template under Prefabs.
    /// </summary>
    static GameObject TrackEdPanel(Transform canvas, GameManager gm, TrackInventory tinv, Transform prefabs)
    {
        GameObject panel = Obj("TrackEdPanel", canvas);
        panel.AddComponent<UIPanelDetector>();
        TrackInventoryUI tiui = panel.AddComponent<TrackInventoryUI>();
        tinv.TIUI = tiui;
        tiui.GM = gm;
        tiui.trackinventory = tinv;
        tiui.itemListContainer = Obj("TrackList", panel.transform).transform;
        tiui.sceneselected = Text("sceneselected", panel.transform);
        tiui.validObj = Obj("Valid", panel.transform);
        tiui.notvalidObj = Obj("NotValid", panel.transform);

        // The row template is built under Prefabs, so it is never woken itself; the panel gets it
        // as itemPrefab.
        GameObject row = Obj("TrackRow", prefabs);
        TrackItemUI rowUI = row.AddComponent<TrackItemUI>();
        rowUI.itemNameText = Text("Name", row.transform);
        rowUI.v3Text = Text("Position", row.transform);
        rowUI.rottext = Text("Rotation", row.transform);
        rowUI.indextext = Text("Type", row.transform);
        rowUI.lockIcon = Obj("Lock", row.transform).AddComponent<Image>();
        rowUI.itemImg = Obj("Img", row.transform).AddComponent<Image>();
        tiui.itemPrefab = row;

        tiui.startGrp = Obj("StartGrp", panel.transform);
        // These buttons are built with no calls, so Btn adds no listener to their onClick.
        tiui.addStartButton = Btn("Btn_TrackStart", tiui.startGrp.transform);
        tiui.partGrp = Obj("PartGrp", panel.transform);
        tiui.addItemButton = Btn("Btn_TrackPlace", tiui.partGrp.transform);
        tiui.straightButton = Btn("Btn_Straight", tiui.partGrp.transform);
        tiui.leftButton = Btn("Btn_Left", tiui.partGrp.transform);
        tiui.rightButton = Btn("Btn_Right", tiui.partGrp.transform);
        tiui.ccwButton = Btn("Btn_CCW", tiui.partGrp.transform);
        tiui.cwButton = Btn("Btn_CW", tiui.partGrp.transform);
        tiui.removeButton = Btn("Btn_Remove", tiui.partGrp.transform);
        // The clear button sits on the panel itself, outside both the start group and the part
        // group.
        tiui.clearTrackButton = Btn("Btn_ClearTrack", panel.transform);
        panel.SetActive(false);
        return panel;
    }

    static void BuildShop()
    {
        // Everything in the shop hangs under this one root, so Build wakes it all at once.
        Transform shop = Root("Shop").transform;
        GameObject so = Obj("Scene", shop);
        Scene sn = so.AddComponent<Scene>();
        sn.audioSource = so.AddComponent<AudioSource>();
        sn.use_snd = Clip("use");
        sn.hold_snd = Clip("hold");
        sn.place_snd = Clip("place");
        sn.intLits = Obj("IntLits", shop);
        sn.intLits.AddComponent<Light>();
        sn.topLits = Obj("TopLits", shop);
        sn.topLits.AddComponent<Light>();
        sn.testobj = Obj("testobj", shop);

        // The rig stands at (4, 0, -2) and the pivot tilts it -45 degrees about x. The camera sits
        // 12 units along the pivot's z and is turned 180 degrees. That puts it about 8.5 up and
        // 8.5 toward +z from the rig, near (4, 8.5, 6.5), looking down at the rig at 45 degrees.
        GameObject rig = Obj("CamRig", shop, 4, 0, -2);
        GameObject pivot = Obj("CamPivot", rig.transform);
        pivot.transform.localRotation = Quaternion.Euler(-45, 0, 0);
        GameObject cam = Obj("Main Camera", pivot.transform, 0, 0, 12);
        cam.transform.localRotation = Quaternion.Euler(0, 180, 0);
        // Camera.main finds the camera by this tag, and Player.ScreenPoint depends on it to aim
        // the mouse.
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        sn.camrig = rig;

        GameObject ground = Obj("Ground", shop, 4, -0.05f, -2);
        // The collider's centre is 0.05 below the ground's origin and it is 0.1 thick, so it spans
        // y -0.1 to 0. Its top is flush with y 0, where peeps and targets stand.
        Collide(ground, Vector3.zero, new Vector3(30, 0.1f, 30));

        // Owner, worker and cat all get the peep tag, layer 6 and a NavMeshAgent from PeepObj;
        // only the peep type differs.
        PeepObj("Owner", shop, Peep.PeepType.Owner, 2, 0);
        PeepObj("Worker", shop, Peep.PeepType.Worker, 3, 0);
        PeepObj("Cat", shop, Peep.PeepType.Pet, 5, 1);

        // Stations get a unit collider and a Spot child one unit toward -z. Box 1 gets neither.
        TargetObj("Desk", shop, Target.ItemType.Desk, 0, 2, true);
        TargetObj("Counter", shop, Target.ItemType.Counter, 6, 2, true);
        TargetObj("Workbench", shop, Target.ItemType.Workbench, 1, -3, true);
        TargetObj("Water Cooler", shop, Target.ItemType.Water_Cooler, 7, -3, true);
        Target box = TargetObj("Box 1", shop, Target.ItemType.Box, 4, -1).GetComponent<Target>();
        box.contentType = Target.ContentType.Tires;
        box.quantity = 3;

        // The names and types arrays are parallel: index i pairs a rack name with its type, so
        // both must keep the same order and length.
        string[] racks = { "Tires", "Wheels", "Battery", "Motor", "Electronics", "Car" };
        Rack.RackType[] types = { Rack.RackType.Tires, Rack.RackType.Wheels, Rack.RackType.Battery, Rack.RackType.Motor, Rack.RackType.Electronics, Rack.RackType.Car };
        for (int i = 0; i < racks.Length; i++)
        {
            // Racks step 1.5 along x from -1, giving x = -1, 0.5, 2, 3.5, 5 and 6.5, all at z 4.5.
            GameObject ro = Obj(racks[i] + "Rack", shop, i * 1.5f - 1, 0, 4.5f);
            Rack rack = ro.AddComponent<Rack>();
            rack.rackType = types[i];
            // Each rack gets four slots stacked 0.5 apart in y, named like "Tires 1" to "Tires 4",
            // with activeItems set to 2.
            rack.activeItems = 2;
            for (int j = 0; j < 4; j++)
            {
                rack.RackList.Add(Obj(racks[i] + " " + (j + 1), ro.transform, 0, 0.5f * j, 0));
            }
        }

        // Pois sets world positions, so these points stay put wherever the shop root is.
        sn.workPOIList = Pois(shop, "WorkPOI", new Vector3(1, 0, 0), new Vector3(5, 0, -1), new Vector3(3, 0, 3));
        sn.custPOIList = Pois(shop, "CustPOI", new Vector3(5, 0, 3));
        sn.petPOIList = Pois(shop, "PetPOI", new Vector3(6, 0, 0), new Vector3(2, 0, -2));
        sn.trkPOIList = Pois(shop, "TrkPoi", new Vector3(2, 0, -5));
        Transform locs = Obj("Locations", shop).transform;
        sn.spawnLoc = Obj("spawn", locs, 8, 0, 4);
        sn.dropLoc = Obj("drop", locs, 7, 0, -1);
        sn.buyLoc = Obj("buy", locs, 6, 0, 3);
        sn.exitLoc = Obj("exit", locs, 9, 0, 4);

        Transform cells = Obj("Cells", shop).transform;
        // Six by four loops make 24 cells at x 0 to 5 and z -9 to -6. Each cell is named "cell x
        // z", tagged "cell", and gets a thin one-by-one collider.
        for (int x = 0; x < 6; x++)
        {
            for (int z = 0; z < 4; z++)
            {
                GameObject cell = Obj("cell " + x + " " + z, cells, x, 0, -9 + z);
                cell.tag = "cell";
                cell.AddComponent<Cell>();
                Collide(cell, Vector3.zero, new Vector3(1, 0.1f, 1));
            }
        }
        // (2.5, 0, -7.5) is the middle of the cell grid: (0 + 5) / 2 on x and (-9 + -6) / 2 on z.
        sn.trackBox = Obj("TrackBox", shop, 2.5f, 0, -7.5f);

        Transform ui = Obj("ShopCanvas", shop).transform;
        sn.canvas = ui.gameObject;
        sn.sceneMenu = Obj("SceneMenu", ui);
        Btn("Btn_Inventory", sn.sceneMenu.transform, sn.Btn_Inventory);
        Btn("Btn_TrackEd", sn.sceneMenu.transform, sn.Btn_TrackEd);
        Btn("Btn_Pause", sn.sceneMenu.transform, sn.DoPause);
        Btn("Btn_Exit", sn.sceneMenu.transform, sn.DoExit);
        sn.pausescrn = Obj("PauseScreen", ui);
        sn.pausescrn.SetActive(false);
        // Resume and Btn_Pause both call DoPause.
        Btn("Btn_Resume", sn.pausescrn.transform, sn.DoPause);
        sn.LeftPanel = Obj("LeftPanel", ui);
        sn.lab_funds = Text("lab_funds", sn.LeftPanel.transform);
        sn.lab_rep = Text("lab_rep", sn.LeftPanel.transform);
        sn.lab_day = Text("lab_day", sn.LeftPanel.transform);
        sn.lab_time = Text("lab_time", sn.LeftPanel.transform);
        sn.lab_clock = Text("lab_clock", ui);
        sn.hNamePanel = Obj("HoverPanel", ui);
        sn.hoverName = Text("hoverName", sn.hNamePanel.transform);
        sn.sPeepPanel = Obj("PeepPanel", ui);
        sn.peepName = Text("peepName", sn.sPeepPanel.transform);
        sn.peepTypeLab = Text("peepTypeLab", sn.sPeepPanel.transform);
        sn.sTargetPanel = Obj("TargetPanel", ui);
        sn.targetName = Text("targetName", sn.sTargetPanel.transform);
        sn.lab_type = Text("lab_type", sn.sTargetPanel.transform);
        sn.lab_content = Text("lab_content", sn.sTargetPanel.transform);
        sn.lab_qty = Text("lab_qty", sn.sTargetPanel.transform);
        // The four action buttons sit directly on the shop canvas. The Scene keeps their objects,
        // not their Button components.
        sn.btn_use = Btn("Btn_Use", ui, sn.Btn_Use).gameObject;
        sn.btn_hold = Btn("Btn_Hold", ui, sn.Btn_Hold).gameObject;
        sn.btn_place = Btn("Btn_Place", ui, sn.Btn_Place).gameObject;
        sn.btn_unpack = Btn("Btn_Unpack", ui, sn.Btn_Unpack).gameObject;
        sn.scn_msg_panel = Obj("MsgPanel", ui);
        sn.scn_msg = Text("scn_msg", sn.scn_msg_panel.transform);
        // The whole shop UI, the scene menu included, is switched off before the root wakes,
        // unlike the front-end canvas.
        ui.gameObject.SetActive(false);
    }

    static void BuildRace()
    {
        Transform race = Root("Race").transform;
        // The car's collider is centred 0.5 up and sized 1 by 1 by 2, so it sits on y 0 and runs 2
        // long along z.
        GameObject car = Obj("PlayerVehicle", race);
        Collide(car, new Vector3(0, 0.5f, 0), new Vector3(1, 1, 2));
        car.AddComponent<Rigidbody>();
        car.AddComponent<ShowGlobalPositionComponent>();

        GameObject cams = Obj("SpectatorCameras", race);
        CameraSpectate spectate = cams.AddComponent<CameraSpectate>();
        // The three spectator cameras stand at x = -10, 0 and 10, 5 up and 10 back. Only the first
        // one is given the car as its look-at target.
        spectate.spectatorCamera = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            spectate.spectatorCamera[i] = Obj("SpecCam " + (i + 1), cams.transform, -10 + 10 * i, 5, -10);
            spectate.spectatorCamera[i].AddComponent<Camera>();
        }
        spectate.spectatorCamera[0].AddComponent<CameraLookAt>().target = car.transform;

        GameObject zone = Obj("SlowZone", race, 0, 0, 20);
        // Collide returns the box, so the slow zone can become a 6 by 4 by 4 trigger centred 20
        // ahead. Its two fireworks sit 3 to either side.
        Collide(zone, Vector3.zero, new Vector3(6, 4, 4)).isTrigger = true;
        TimeScaleTrigger slow = zone.AddComponent<TimeScaleTrigger>();
        slow.playerVehicle = car;
        slow.firework = new[] { Obj("Firework 1", zone.transform, -3, 0, 0), Obj("Firework 2", zone.transform, 3, 0, 0) };

        RaceIntro intro = Obj("RaceIntro", race).AddComponent<RaceIntro>();
        intro.countdownScreen = Obj("Countdown", race);
        intro.countdownCamera = Obj("CountdownCamera", race, 0, 30, 0);
        intro.countdownCamera.AddComponent<Camera>();

        Transform hud = Obj("RaceCanvas", race).transform;
        Speedometer speedo = Obj("Speedometer", hud).AddComponent<Speedometer>();
        speedo.playerVehicle = car;
        speedo.needle = Obj("Needle", speedo.transform);
        speedo.speedLabel = Text("SpeedLabel", speedo.transform);
        DamageMeter damage = Obj("DamageMeter", hud).AddComponent<DamageMeter>();
        damage.playerVehicle = car;
        damage.healthSlider = Obj("HealthSlider", damage.transform).AddComponent<Slider>();
        damage.fill = Obj("Fill", damage.healthSlider.transform).AddComponent<Image>();
        damage.damageParticle = Obj("Smoke", car.transform, 0, 1, 0);
        // Health runs to 100, and the gradient goes from green at 0 to red at 1, opaque at both
        // ends.
        damage.healthTotal = 100;
        damage.gradient = new Gradient();
        damage.gradient.SetKeys(new[] { new GradientColorKey(Color.green, 0f), new GradientColorKey(Color.red, 1f) },
            new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });

        PauseMenu pause = Obj("PauseMenu", hud).AddComponent<PauseMenu>();
        pause.root = Obj("PauseRoot", pause.transform);
        // Btn_Unpause and Btn_PauseToggle call the same toggle. Btn_PauseToggle sits on the HUD,
        // outside PauseRoot.
        Btn("Btn_Unpause", pause.root.transform, pause.PauseButtonToggle);
        Btn("Btn_FrontEnd", pause.root.transform, pause.LoadFrontEnd);
        Btn("Btn_PauseToggle", hud, pause.PauseButtonToggle);
        GameMenu menu = Obj("GameMenu", hud).AddComponent<GameMenu>();
        Btn("Btn_Testquit", menu.transform, menu.Testquit);

        Obj("Windmill", race, 8, 0, 8).AddComponent<ObjectRotation>().rotation = new Vector3(0, 90, 0);
        Obj("Turntable", race, -8, 0, 8).AddComponent<RotateObject>();
        GameObject mechanic = Obj("Mechanic", race, 4, 0, -4);
        mechanic.AddComponent<AnimTest>().animator = PeepAnimator(mechanic);
        GameObject banner = Obj("Banner", hud);
        // The banner gets a three-second timeLeft, and Btn_Banner switches it back on.
        banner.AddComponent<TimerToInactive>().timeLeft = 3;
        Btn("Btn_Banner", hud, () => banner.SetActive(true));
        GameObject blue = Obj("BlueLight", race, -2, 3, 20);
        blue.AddComponent<Light>();
        blue.AddComponent<BlueLightFlicker>();
        GameObject red = Obj("RedLight", race, 2, 3, 20);
        red.AddComponent<Light>();
        RedLightFlicker flicker = red.AddComponent<RedLightFlicker>();
        // A looping timer with a 0.1-second interval calls ChangeIntensity. It is registered on
        // the red light's GUI_TimersList; the blue light's flicker gets no timer here.
        Timer.Descriptor every = new Timer.Descriptor { Interval = 0.1f, Loop = true };
        every.Callback.AddListener(flicker.ChangeIntensity);
        red.AddComponent<GUI_TimersList>().Timers.Add(every);
    }

    static GameObject PeepPartsPrefab(Transform prefabs)
    {
        GameObject parts = Obj("PeepParts", prefabs);
        parts.AddComponent<PeepParts>();
        // The returned Animator is not kept here; PeepParts gets it only as a component on the
        // same object.
        PeepAnimator(parts);
        parts.AddComponent<Outline>().enabled = false;
        Obj("Body", parts.transform).AddComponent<MeshRenderer>();
        return parts;
    }

    static GameObject PetPrefab(Transform prefabs)
    {
        GameObject cat = Obj("CatBody", prefabs);
        Pet pet = cat.AddComponent<Pet>();
        pet.currentType = Pet.PetType.Cat;
        pet.animator = PeepAnimator(cat);
        pet.outline = cat.AddComponent<Outline>();
        pet.outline.enabled = false;
        return cat;
    }

    /// <summary>
    /// The animator of peeps, pets and the mechanic: each trigger leads to the state of its name.
    /// </summary>
    static Animator PeepAnimator(GameObject go)
    {
        Animator animator = go.AddComponent<Animator>();
        foreach (string trigger in new[] { "walk", "stopwalk", "idle", "lift", "work", "sit" })
        {
            animator.transitions.Add(new[] { "", trigger, trigger });
        }
        return animator;
    }

    static GameObject PeepObj(string name, Transform parent, Peep.PeepType type, float x, float z)
    {
        GameObject go = Obj(name, parent, x, 0, z);
        go.tag = "peep";
        // Every peep gets tag "peep" and layer 6. The collider is centred 1 up and 2 tall, so it
        // spans y 0 to 2 and is 0.6 wide.
        go.layer = 6;
        Collide(go, new Vector3(0, 1, 0), new Vector3(0.6f, 2, 0.6f));
        Peep peep = go.AddComponent<Peep>();
        peep.peepType = type;
        peep.agent = go.AddComponent<UnityEngine.AI.NavMeshAgent>();
        // The three materials are new, empty and told apart only by name.
        peep.material1 = new Material { name = "staff" };
        peep.material2 = new Material { name = "staff2" };
        peep.material3 = new Material { name = "customer" };
        return go;
    }

    static GameObject TargetObj(string name, Transform parent, Target.ItemType type, float x, float z, bool station = false)
    {
        GameObject go = Obj(name, parent, x, 0, z);
        // A station's collider is a unit cube centred 0.5 up, spanning y 0 to 1. Other targets get
        // a 0.5 cube at the same centre, spanning y 0.25 to 0.75.
        Collide(go, new Vector3(0, 0.5f, 0), Vector3.one * (station ? 1f : 0.5f));
        go.AddComponent<Outline>().enabled = false;
        // Each target gets its own new material named after the object.
        go.AddComponent<MeshRenderer>().material = new Material { name = name };
        Target target = go.AddComponent<Target>();
        target.itemType = type;
        target.station = station;
        target.NMO = go.AddComponent<UnityEngine.AI.NavMeshObstacle>();
        target.rbody = go.AddComponent<Rigidbody>();
        if (station)
        {
            target.spot = Obj(name + " Spot", go.transform, 0, 0, -1);
        }
        return go;
    }

    /// <summary>
    /// Makes a group object under parent with one child per place, named like "WorkPOI 1" and
    /// numbered from 1. With no places it still makes the group and returns an empty list.
    /// </summary>
    static List<GameObject> Pois(Transform parent, string group, params Vector3[] places)
    {
        Transform g = Obj(group, parent).transform;
        List<GameObject> list = new List<GameObject>();
        for (int i = 0; i < places.Length; i++)
        {
            GameObject poi = Obj(group + " " + (i + 1), g);
            // Assigned after parenting as a world position, not a local one.
            poi.transform.position = places[i];
            list.Add(poi);
        }
        return list;
    }

    /// <summary>
    /// A menu screen gets a RectTransform, a CanvasGroup and an Animator with two entries: IsOpen
    /// leads to Open and !IsOpen to Closed.
    /// </summary>
    static UIMenu Menu(string name, Transform parent)
    {
        GameObject go = Obj(name, parent);
        go.AddComponent<RectTransform>();
        go.AddComponent<CanvasGroup>();
        Animator animator = go.AddComponent<Animator>();
        animator.transitions.Add(new[] { "", "IsOpen", "Open" });
        animator.transitions.Add(new[] { "", "!IsOpen", "Closed" });
        return go.AddComponent<UIMenu>();
    }

    /// <summary>
    /// Root objects start inactive and are recorded for Build to wake. Calling this outside a build
    /// leaves the object in roots until the next Build clears the list.
    /// </summary>
    static GameObject Root(string name)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        roots.Add(go);
        return go;
    }

    static GameObject Obj(string name, Transform parent, float x = 0, float y = 0, float z = 0)
    {
        GameObject go = new GameObject(name);
        // With worldPositionStays false, the x, y and z given to Obj are local to the parent.
        go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    static BoxCollider Collide(GameObject go, Vector3 center, Vector3 size)
    {
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        return box;
    }

    static TextMeshProUGUI Text(string name, Transform parent, string text = "")
    {
        TextMeshProUGUI label = Obj(name, parent).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    /// <summary>
    /// Listeners are added in argument order; with no calls, onClick is left empty.
    /// </summary>
    static Button Btn(string name, Transform parent, params UnityAction[] calls)
    {
        Button button = Obj(name, parent).AddComponent<Button>();
        foreach (UnityAction call in calls)
        {
            button.onClick.AddListener(call);
        }
        return button;
    }

    static AudioClip Clip(string name)
    {
        // Each clip is a new AudioClip that carries only its name.
        return new AudioClip { name = name };
    }
}
