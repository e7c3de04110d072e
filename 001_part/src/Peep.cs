/*
 * Drives one character in the scene. On start it links to the GameManager and builds a body for
 * owners, workers and customers, or a pet model for pets, as a child object. Each frame it tracks
 * movement for the walk animations, shows selection through the outline, and measures the distance
 * to either the player's chosen target or its own wander destination. Player control and
 * autonomous behaviour are switched by amSelected and amRandom. When an owner or worker is
 * deselected, Update starts a chain of timed RollForState calls that pick weighted states and send
 * the peep to random work points. Hold and Place parent the selected item to the peep and release
 * it again.
 */
using Timers;
using UnityEngine;
using static Peep;
using UnityEngine.AI;
using System;
using Random = UnityEngine.Random;
using UnityEngine.PlayerLoop;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

[System.Serializable] 
public class Peep : MonoBehaviour
{
    public enum PeepType
    {
        Owner,
        Worker,
        Customer,
        Pet,
    }

    /// <summary>
    /// Values are cast from indexes into stateWeights, so the order of this enum must match the
    /// order of that array.
    /// </summary>
    public enum PeepState
    {
        Idle,
        Thirsty,
        Wander,
    }

    public PeepType peepType;
    public Vector3 setdest;
    public float ramaining;
    public float velo;


    public PeepState peepState;
    /// <summary>
    /// Written by RollForState on each roll; peepState is neither read nor written in this class.
    /// </summary>
    public PeepState currentState;

    /// <summary>
    /// There is one weight per PeepState in declaration order: Idle 100, Thirsty 10, Wander 100.
    /// Out of a total of 210, Idle and Wander each come up about 48% of the time and Thirsty about
    /// 5%.
    /// </summary>
    private float[] stateWeights = new float[] { 100f, 10f, 100f }; // Adjust these weights as needed

    [HideInInspector] public GameManager GM;
    public GameObject ho;
    /// <summary>
    /// The Target component of the held object ho; Hold sets it and Place clears it.
    /// </summary>
    public Target HOS;
    /// <summary>
    /// The point of interest the agent was last sent to. Its parent's name and its own name decide
    /// the track and exit handling in CheckPeepTargetDist, and its rotation is the facing that
    /// LookAtTarget turns toward.
    /// </summary>
    public GameObject poi;
    /// <summary>
    /// Set once the agent's speed goes above 0.1 units per second (squared 0.01), and cleared once
    /// the agent has arrived and fully stopped.
    /// </summary>
    public bool hasStartedMoving = false;
    public bool amSelected = false;
    /// <summary>
    /// True while the peep acts on its own: wander rolls, and arrival measured to the agent
    /// destination. Update clears it while the peep is selected and sets it again after
    /// deselection, which starts one new roll chain.
    /// </summary>
    public bool amRandom = false;
    public NavMeshAgent agent;
    public Outline outline;
    public Material material1;
    public Material material2;
    public Material material3;
    public Renderer objectRenderer;
    public Animator animator;
    public Pet PET;
    public PeepParts PP;
    public Customer CUS;
    [HideInInspector] public GameObject peepComponent;

    //position
    public bool atDest = false;


    /// <summary>
    /// Roulette-wheel pick: a float is drawn between 0 and the sum of the weights, and the first
    /// state whose running total exceeds the draw wins. Example with 100, 10, 100: a draw of 105
    /// passes Idle at 100 and falls under 110, so Thirsty is returned.
    /// </summary>
    private PeepState GetWeightedRandomState()
    {
        float totalWeight = 0f;
        foreach (float weight in stateWeights)
        {
            totalWeight += weight;
        }

        float randomValue = UnityEngine.Random.Range(0f, totalWeight);
        float cumulativeWeight = 0f;

        for (int i = 0; i < stateWeights.Length; i++)
        {
            cumulativeWeight += stateWeights[i];
            if (randomValue < cumulativeWeight)
            {
                return (PeepState)i;
            }
        }

        // Reached only when the draw equals the total, which Unity's float Range can return
        // because its maximum is inclusive.
        return PeepState.Idle; // Default state if something goes wrong
    }

    /// <summary>
    /// Everything after the agent lookup needs an object named GameManager. Without one, GM stays
    /// null and Update skips the agent, roll and customer logic.
    /// </summary>
    void Start()
    {
        if (!agent) { agent = GetComponent<NavMeshAgent>(); }
        if (GameObject.Find("GameManager"))
        {
            GM = GameObject.Find("GameManager").GetComponent<GameManager>();
            switch (peepType)
            {
                case Peep.PeepType.Owner:
                    // Owner, worker and customer bodies are the same peepParts prefab spawned as a
                    // child. The animator and outline come from that child, and only the Body
                    // material differs: material1 for owners and workers, material3 for customers.
                    peepComponent = GameObject.Instantiate(GM.SIM.peepParts, transform);
                    PP = peepComponent.GetComponent<PeepParts>();
                    animator = peepComponent.GetComponent<Animator>();
                    outline = peepComponent.GetComponent<Outline>();
                    // The prefab must have a direct child named Body for this lookup to find a
                    // renderer.
                    Transform bodyTransform1 = peepComponent.transform.Find("Body");
                    Renderer bodyRenderer1 = bodyTransform1.GetComponent<Renderer>();
                    bodyRenderer1.material = material1;
                    break;
                case Peep.PeepType.Worker:
                    peepComponent = GameObject.Instantiate(GM.SIM.peepParts, transform);
                    PP = peepComponent.GetComponent<PeepParts>();
                    animator = peepComponent.GetComponent<Animator>();
                    outline = peepComponent.GetComponent<Outline>();
                    Transform bodyTransform2 = peepComponent.transform.Find("Body");
                    Renderer bodyRenderer2 = bodyTransform2.GetComponent<Renderer>();
                    bodyRenderer2.material = material1;
                    break;
                case Peep.PeepType.Customer:
                    peepComponent = GameObject.Instantiate(GM.SIM.peepParts, transform);
                    PP = peepComponent.GetComponent<PeepParts>();
                    animator = peepComponent.GetComponent<Animator>();
                    outline = peepComponent.GetComponent<Outline>();
                    Transform bodyTransform3 = peepComponent.transform.Find("Body");
                    Renderer bodyRenderer3 = bodyTransform3.GetComponent<Renderer>();
                    bodyRenderer3.material = material3;

                    // Customers also get a Customer prefab as a second child. CUS is what
                    // CheckPeepTargetDist and Update use for track and exit handling.
                    var cus = GameObject.Instantiate(GM.SIM.customerPrefab, transform);
                    CUS = cus.GetComponent<Customer>();
                    break;
                case Peep.PeepType.Pet:
                    // Pets get no peepParts body; the Pet child supplies the outline, and its own
                    // Start hands its animator back to this peep. Setting amRandom makes
                    // CheckPeepTargetDist treat the pet as autonomous from the first frame. Its
                    // destinations come from the Pet timers rather than from RollForState here.
                    var pd = GameObject.Instantiate(GM.SIM.petPrefab, transform);
                    PET = pd.GetComponent<Pet>();
                    outline = pd.GetComponent<Outline>();
                    amRandom = true;
                    pd.transform.localPosition = Vector3.zero;
                    pd.transform.localRotation = Quaternion.identity;
                    pd.transform.localPosition += new Vector3(0f, 0f, 0f);
                    break;
                default:

                    break;
            }
        }
    }

    public void Timer1()
    {
        print("OOOK TIMERRR");
    }

    /// <summary>
    /// Marks the peep as player-controlled. On the next frame Update reads amSelected, clears
    /// amRandom and keeps the green outline on.
    /// </summary>
    public void SetSelected()
    {
        amSelected = true;
        outline.OutlineColor = Color.green;
        outline.enabled = true;
    }

    /// <summary>
    /// Clears the selection, hides the outline and deselects any held item. Once Update has cleared
    /// amRandom during selection, it now sees both flags false and restarts autonomous rolls.
    /// </summary>
    public void NotSelected()
    {
        amSelected = false;
        outline.OutlineColor = Color.green;
        outline.enabled = false;
        if (ho)
        {
            HOS.NotSelected();
        }
    }
    void Update()
    {
        if (GM != null)
        {
            if (agent)
            {
                // && binds tighter than ||. The distance is therefore checked whenever the input
                // handler has a target, or when the peep is autonomous and has a point of
                // interest.
                if (GM.IH.target || amRandom && poi)
                {
                    CheckPeepTargetDist();
                }
                if (agent && agent.velocity.sqrMagnitude > 0.01f)
                {
                    hasStartedMoving = true;
                }
                // Arrival needs three things: no path is still being computed, the remaining
                // distance is within stoppingDistance, and the agent has fully stopped. A peep
                // that is still coasting reports false.
                bool HasReachedDestination()
                {
                    // Check if the agent has a path and is not currently moving
                    if (!agent.pathPending && agent.remainingDistance <= agent.stoppingDistance)
                    {
                        return agent.velocity.sqrMagnitude == 0f;
                    }
                    return false;
                }
                if (agent && HasReachedDestination())
                {
                    hasStartedMoving = false;
                }
                if (agent)
                {
                    // A threshold of 1 on the squared speed means 1 unit per second, and at
                    // exactly 1 neither trigger fires. The triggers are set again every frame
                    // while their condition holds.
                    if (agent.velocity.sqrMagnitude > 1f && animator) { animator.SetTrigger("walk"); }
                }
                if (agent)
                {
                    if (agent.velocity.sqrMagnitude < 1f && animator) { animator.SetTrigger("stopwalk"); }
                }


                //turn off outline
                if (GM && outline && gameObject != GM.IH.hoverObject)
                {
                    // Every peep that is not under the mouse loses its outline here each frame.
                    // The selected check below runs later in the same Update and turns the outline
                    // back on, so selection wins over this reset.
                    outline.OutlineColor = Color.cyan;
                    outline.enabled = false;
                }
            }
            
            
        }

        if (amSelected == true)
        {
            outline.OutlineColor = Color.green;
            outline.enabled = true;
            amRandom = false;
        }
        // Runs after deselection. amRandom is set first so this block fires only once. Owners and
        // workers then start a RollForState timer chain; customers and pets are only marked
        // autonomous.
        if (GM && !amSelected)
        {
            if (!amRandom)
            {
                amRandom = true;
                switch (peepType)
                {
                    case Peep.PeepType.Owner:
                        RollForState();
                        break;
                    case Peep.PeepType.Worker:
                        RollForState();
                        break;
                    default:
                        break;
                }
            }
        }
        // A customer that has arrived in the Exit state is only logged here. Destruction happens
        // in CheckPeepTargetDist when the point of interest is named exit.
        if (GM && peepType == Peep.PeepType.Customer && atDest && CUS)
        {
            if (CUS.cusState == Customer.CusState.Exit)
            {
                print("lets kill 11");
            }
        }

    }
            /// <summary>
            /// Runs two separate passes: one for the selected peep under player control, and one
            /// for autonomous peeps and every customer. Both call LookAtTarget on each frame the
            /// peep is close, so turning happens gradually over repeated calls.
            /// </summary>
            public void CheckPeepTargetDist()
            {
                if (!amRandom)
                {
                    if (gameObject == GM.IH.selectedPeep)
                    {
                        // Without a spot, the distance is measured to the selected target object;
                        // with a spot (next block), it is measured to the spot. Within 0.83 units
                        // the peep counts as at the target: a distance of 0.5 sets atTarget true
                        // and refreshes the buttons. Exactly 0.83 matches neither branch and
                        // leaves atTarget false from the reset.
                        if (GM.IH.selectedTarget && GM.IH.selectedPeep && !GM.IH.target.spot)
                        {
                            GM.IH.atTarget = false;
                            GM.IH.peepTargetDistance = Vector3.Distance(GM.IH.selectedTarget.transform.position, transform.position);
                            if (GM.IH.peepTargetDistance > .83)
                            {
                                GM.IH.atTarget = false;
                                GM.SN.ParseTargetButtons();
                            }
                            if (GM.IH.peepTargetDistance < .83)
                            {
                                GM.IH.atTarget = true;
                                GM.SN.ParseTargetButtons();
                                LookAtTarget();
                            }
                        }
                        if (GM.IH.selectedTarget && GM.IH.selectedPeep && GM.IH.target.spot)
                        {
                            GM.IH.atTarget = false;
                            GM.IH.peepTargetDistance = Vector3.Distance(GM.IH.target.spot.transform.position, transform.position);
                            if (GM.IH.peepTargetDistance > .83)
                            {
                                GM.IH.atTarget = false;
                                GM.SN.ParseTargetButtons();
                            }
                            if (GM.IH.peepTargetDistance < .83)
                            {
                                GM.IH.atTarget = true;
                                GM.SN.ParseTargetButtons();
                                LookAtTarget();
                            }
                        }
                        if (GM.IH.selectedTarget && !GM.IH.selectedPeep)
                        {
                            GM.SN.HideButtons();
                        }
                    }
                }
                // The arrival radius here is 0.8, measured to the agent's destination rather than
                // to poi itself.
                if (amRandom || peepType == Peep.PeepType.Customer)
                {
                    float polyDistance = Vector3.Distance(agent.destination, transform.position);
                    if (polyDistance > .8)
                    {
                        atDest = false;
                    }
                    if (polyDistance < .8)
                    {
                        atDest = true;
                        // Track start: a random car from GM.SIM.cars is spawned at the first track
                        // item's position and yaw, keeping this peep's x and z tilt. Setting
                        // driving stops the next frame's arrival check from spawning another car.
                        if (poi && poi.transform.parent.name == "TrkPoi" && !CUS.driving)
                        {
                            print("at track");
                            int ccount = GM.SIM.cars.Count;
                            int crand = UnityEngine.Random.Range(0, ccount);
                            CUS.myCar = GameObject.Instantiate(GM.SIM.cars[crand]);
                            CUS.myCar.transform.position = GM.TINV.titems[0].PartPos;
                            CUS.myCar.gameObject.transform.rotation = Quaternion.Euler(transform.eulerAngles.x, GM.TINV.titems[0].Yrot, transform.eulerAngles.z);
                            CUS.driving = true;
                            CUS.TrackTimer();
                        }
                        if (poi && poi.name == "exit")
                        {
                        
                            // Destroy takes effect at the end of the frame, so LookAtTarget below
                            // still runs once. Clearing agent makes the remaining agent checks in
                            // this frame's Update skip.
                            agent = null;
                            Destroy(gameObject);
                        }
                        LookAtTarget();
                    }
                }



            }
            /// <summary>
            /// Each call turns the peep by rotationSpeed * deltaTime of the remaining angle; a
            /// speed of 5 at 60 fps moves about 8% per frame. The turn therefore only converges
            /// when the method is called every frame, as CheckPeepTargetDist does.
            /// </summary>
            private void LookAtTarget()
            {
                if (!amRandom && GM.IH.selectedPeep == gameObject && peepType != Peep.PeepType.Customer)
                {
                    Vector3 direction = GM.IH.selectedTarget.transform.position - GM.IH.selectedPeep.transform.position;
                    // Ensure that the character doesn't look up or down
                    direction.y = 0;

                    // Calculate the rotation based on the direction
                    Quaternion lookRotation = Quaternion.LookRotation(direction);

                    // Smoothly rotate the character towards the direction of the object
                    transform.rotation = Quaternion.Slerp(transform.rotation, lookRotation, GM.IH.rotationSpeed * Time.deltaTime);
                }
                if (amRandom && poi)
                {
                    // Autonomous peeps copy the point of interest's own rotation instead of facing
                    // toward it, so each POI object's orientation sets the pose on arrival.
                    Quaternion lookRotation = poi.transform.rotation;

                    // Smoothly rotate the character towards the direction of the object
                    transform.rotation = Quaternion.Slerp(transform.rotation, lookRotation, GM.IH.rotationSpeed * Time.deltaTime);
                }
            }
            /// <summary>
            /// Each roll schedules exactly one follow-up call through TimersManager, forming a
            /// chain that keeps itself going. If the timer fires while the peep is selected,
            /// nothing is scheduled and the chain ends until Update starts a new one after
            /// deselection.
            /// </summary>
            public void RollForState()
            {
            if (!amSelected)
            {
                currentState = GetWeightedRandomState();

                switch (currentState)
                {
                    case PeepState.Idle:
                        if (!ho)
                        {
                            animator.SetTrigger("idle");
                        }
                        // 6f selects the float overload, so the wait is any value from 6 to 20
                        // seconds.
                        float idleDelay = UnityEngine.Random.Range(6f, 20);
                        TimersManager.SetTimer(this, idleDelay, RollForState,
                false, true);
                        break;
                    case PeepState.Thirsty:
                        // Thirsty has no action of its own and just rolls again after 1 to 3
                        // seconds.
                        float thirstyDelay = UnityEngine.Random.Range(1f, 3f);
                        TimersManager.SetTimer(this, thirstyDelay, RollForState,
                false, true);
                        break;
                    case PeepState.Wander:
                        if (!ho)
                        {
                            // Random.Range with ints excludes the maximum, so rand is an index
                            // from 0 to count-1. workPOIList must not be empty.
                            int count = GM.SN.workPOIList.Count;
                            int rand = UnityEngine.Random.Range(0, count);

                            agent.SetDestination(GM.SN.workPOIList[rand].transform.position);
                            poi = GM.SN.workPOIList[rand];
                            float wanderDelay = UnityEngine.Random.Range(8f, 12f);
                            TimersManager.SetTimer(this, wanderDelay, RollForState,
                    false, true);
                        }
                        // While the peep holds an item, Wander is dropped and the roll repeats at
                        // once. With these weights each repeat lands on Wander again about 48% of
                        // the time, so the recursion is usually short.
                        if (ho)
                        {
                            RollForState();
                        }
                        break;
                }
            }
            }

            /// <summary>
            /// Makes the same move as the Wander state but skips the selected and holding checks.
            /// It also schedules a RollForState, so this call starts a roll chain of its own.
            /// </summary>
            public void ForceWander()
            {
                int count = GM.SN.workPOIList.Count;
                int rand = UnityEngine.Random.Range(0, count);

                agent.SetDestination(GM.SN.workPOIList[rand].transform.position);
                poi = GM.SN.workPOIList[rand];
                float globalDelay = UnityEngine.Random.Range(8f, 12f);
                TimersManager.SetTimer(this, globalDelay, RollForState,
        false, true);
            }
            public void Use()
            {

            }

            /// <summary>
            /// Takes the input handler's selected target as the held item, so a target must be
            /// selected first. Its NMO component and gravity are turned off and its rigidbody made
            /// kinematic so physics does not pull it away. It is then parented to the peep and
            /// placed 0.35 units ahead along local z.
            /// </summary>
            public void Hold()
            {
                ho = GM.IH.selectedTarget;
                HOS = GM.IH.target;
                HOS.itemState = Target.ItemState.Held;

                HOS.mp = gameObject;
                HOS.MPS = this;
                HOS.NMO.enabled = false;
                HOS.rbody.useGravity = false;
                HOS.rbody.isKinematic = true;
                ho.transform.SetParent(transform);
                ho.transform.localPosition = Vector3.zero;
                ho.transform.localRotation = Quaternion.identity;
                ho.transform.localPosition += new Vector3(0f, 0f, 0.35f);
                animator.SetTrigger("lift");
                GM.SN.scn_msg_panel.SetActive(false);
                GM.SN.scn_msg.text = null;
            }

            /// <summary>
            /// Reverses Hold: unparent the item, restore its physics, and clear both the item's
            /// selection and the input handler's. ho and HOS are cleared and the boxes saved even
            /// when nothing was held.
            /// </summary>
            public void Place()
            { 
                animator.SetTrigger("idle");
            if (ho)
                {
                    ho.transform.SetParent(null);
                    float newY = transform.position.y;
                    // newY minus newY cancels out, so the item moves by -HOS.yOffset however high
                    // the peep stands. For example, a yOffset of 0.3 lowers it by 0.3 before
                    // gravity takes over.
                    newY = newY - newY - HOS.yOffset;
                    ho.transform.position = ho.transform.position + new Vector3(0f, newY, 0f);
                    HOS.itemState = Target.ItemState.Idle;
                    animator.SetTrigger("idle");
                    HOS.rbody.isKinematic = false;
                    HOS.rbody.useGravity = true;
                    HOS.NotSelected();
                    GM.IH.selectedTarget = null;

                    GM.SN.sTargetPanel.SetActive(false);
                }
                HOS = null;
                ho = null;
                GM.SIM.SaveBoxes();
            }
        }
