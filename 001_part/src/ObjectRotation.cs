/*
 * Spins the object by rotation degrees per second, scaled by speed and independent of frame rate.
 */
using UnityEngine;

public class ObjectRotation : MonoBehaviour {
    public float speed = 1.0f;
    public Vector3 rotation;
    
    void Update () {
        transform.Rotate(rotation* speed * Time.deltaTime);
    }
}
