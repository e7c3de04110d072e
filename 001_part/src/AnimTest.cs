/*
 * Test helper that fires Animator triggers from keys: M walk, N lift, B work, V idle and L
 * stopwalk.
 */
using UnityEngine;

public class AnimTest : MonoBehaviour
{
    public Animator animator;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.M))
        {
            // A trigger stays set until a transition consumes it, so one press drives at most one
            // transition.
            animator.SetTrigger("walk");
        }

        if (Input.GetKeyDown(KeyCode.N))
        {
            animator.SetTrigger("lift");
        }

        if (Input.GetKeyDown(KeyCode.B))
        {
            animator.SetTrigger("work");
        }

        if (Input.GetKeyDown(KeyCode.V))
        {
            animator.SetTrigger("idle");
        }

        if (Input.GetKeyDown(KeyCode.L))
        {
            animator.SetTrigger("stopwalk");
        }
    }
}
