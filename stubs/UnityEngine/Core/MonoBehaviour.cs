/* Stand-in for Unity's MonoBehaviour: the base of scripts; the frame driver calls their Awake, OnEnable, Start, Update,
 * LateUpdate, OnDisable and OnDestroy (found by name), and runs their coroutines. */
using System.Collections;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine at once up to its first yield, then each frame after Update; null when the object is inactive.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(this, routine);
            Engine.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public static void print(object message) => Debug.Log(message);
    }
}
