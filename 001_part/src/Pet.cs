/*
 * Gives a pet its own timed behaviour loop. On start it finds the GameManager, links to the Peep
 * on its parent and hands that peep its animator, so the Peep's walk and stop triggers play on the
 * pet model. Cats schedule a first roll after 5 to 30 seconds. Each roll picks one of six equally
 * weighted states: it either moves the parent's NavMeshAgent to a random pet point of interest or
 * plays an idle or sit trigger. It then schedules the next roll directly or through UnSit.
 */
using System;
using TMPro;
using Timers;
using UnityEngine;
using UnityEngine.UI;
using static NewBehaviourScript;
using Random = UnityEngine.Random;

[System.Serializable] 
public class Pet : MonoBehaviour
{
    public GameManager GM;
    public Peep myPS;
    public Animator animator;

    public PetType petType;
    public PetState petState;

    public Outline outline;

    /// <summary>
    /// Six equal weights, one per PetState in declaration order, give each state a 1 in 6 chance.
    /// The array length must match the enum.
    /// </summary>
    private float[] stateWeights = new float[] { 50f, 50f, 50f, 50f, 50f, 50f }; // Adjust these weights as needed

    public PetState currentState;
    public PetType currentType;



    public enum PetType
    {
        Cat,
        Dog,
    }

    public enum PetState
    {
        Idle,
        Thirsty,
        Hungry,
        Tired,
        Wander,
        Sit,
    }


    /// <summary>
    /// Uses the same cumulative-weight pick as Peep. With a total of 300, a draw of 120 passes 50
    /// and 100 and falls under 150, returning Hungry.
    /// </summary>
    private PetState GetWeightedRandomState()
    {
        float totalWeight = 0f;
        foreach (float weight in stateWeights)
        {
            totalWeight += weight;
        }

        float randomValue = Random.Range(0f, totalWeight);
        float cumulativeWeight = 0f;

        for (int i = 0; i < stateWeights.Length; i++)
        {
            cumulativeWeight += stateWeights[i];
            if (randomValue < cumulativeWeight)
            {
                return (PetState)i;
            }
        }

        return PetState.Idle; // Default state if something goes wrong
    }


    // Start is called before the first frame update
    void Start()
    {
        if (GameObject.Find("GameManager"))
        {
            GM = GameObject.Find("GameManager").GetComponent<GameManager>();
            myPS = GetComponentInParent<Peep>();
            myPS.animator = animator;

        }
        InitPet();
    }

    private void InitPet()
    {
        // Only cats get a first roll; for Dog this method schedules nothing.
        switch(currentType)
        {
            case PetType.Cat:
                float firstRollWait = Random.Range(5f, 30);
            TimersManager.SetTimer(this, firstRollWait, RollForState,
false, true);


                break;
            case PetType.Dog:

                break;
            default:

                break;
        }
    }


    // Update is called once per frame
    void Update()
    {
    }
    public void RollForState()
    {
        currentState = GetWeightedRandomState();

        switch (currentState)
        {
            case PetState.Idle:
                animator.SetTrigger("idle");
                float idleWait = Random.Range(3f, 6);
                TimersManager.SetTimer(this, idleWait, RollForState,
            false, true);
                break;
            // Thirsty and Wander do the same thing: send the parent Peep's agent to a random entry
            // of petPOIList and store it as poi. The Peep then takes that point's rotation on
            // arrival. petPOIList must not be empty.
            case PetState.Thirsty:
                int thirstyCount = GM.SN.petPOIList.Count;
                int thirstyRand = Random.Range(0, thirstyCount);

                myPS.agent.SetDestination(GM.SN.petPOIList[thirstyRand].transform.position);
                myPS.poi = GM.SN.petPOIList[thirstyRand];
                float thirstyWait = Random.Range(8f, 12f);
                TimersManager.SetTimer(this, thirstyWait, RollForState,
false, true);
                break;
            // Hungry, Tired and Sit hand off to UnSit after 3 to 5 seconds instead of rolling
            // directly. Hungry plays idle rather than sit.
            case PetState.Hungry:
                animator.SetTrigger("idle");

                float hungryDelay = Random.Range(3f, 5); 
                TimersManager.SetTimer(this, hungryDelay, UnSit,
false, true);
                break;
            case PetState.Tired:
                animator.SetTrigger("sit");

                float tiredDelay = Random.Range(3f, 5);
                TimersManager.SetTimer(this, tiredDelay, UnSit,
false, true);
                break;
            case PetState.Wander:
                int wanderCount = GM.SN.petPOIList.Count;
                int wanderRand = Random.Range(0, wanderCount);

                myPS.agent.SetDestination(GM.SN.petPOIList[wanderRand].transform.position);
                myPS.poi = GM.SN.petPOIList[wanderRand];
                float wanderWait = Random.Range(8f, 12f);
                TimersManager.SetTimer(this, wanderWait, RollForState,
false, true);
                break;
            case PetState.Sit:
                animator.SetTrigger("sit");

                float sitDelay = Random.Range(3f, 5);
                TimersManager.SetTimer(this, sitDelay, UnSit,
false, true);
                break;
        }
    }

    /// <summary>
    /// Resets the pose to idle and rolls again at once, so the chain continues without a gap.
    /// </summary>
    public void UnSit()
    {
        animator.SetTrigger("idle");


        RollForState();
    }
}
