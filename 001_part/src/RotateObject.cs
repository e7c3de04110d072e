using UnityEngine;

public class RotateObject : MonoBehaviour
{
    public float rotationAmount = 90f;
    public Vector3 rotationAxis = Vector3.up;

    void Update()
    {
        // Check if the "J" key is pressed
        if (Input.GetKeyDown(KeyCode.J))
        {
            transform.Rotate(rotationAxis * rotationAmount);
        }
    }
}
