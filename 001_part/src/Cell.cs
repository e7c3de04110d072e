/*
 * Marks one square of the track grid. Objects tagged "cell" carry it; the input handler reads it
 * when the pointer hovers a cell, and the picker places track pieces on cells.
 */
using UnityEngine;

public class Cell : MonoBehaviour
{
}
