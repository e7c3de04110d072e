/*
 * Turns this object every frame so its forward axis faces target.
 */
using UnityEngine;
using UnityEngine.UI;

public class CameraLookAt : MonoBehaviour
{
    public Transform target;

    void Update()
    {
        transform.LookAt(target);
    }
}
