/*
 * Exposes the attached object's world-space position as a read-only property.
 */
using UnityEngine;

public class ShowGlobalPositionComponent : MonoBehaviour
{
    public Vector3 WorldPosition => transform.position;
}
