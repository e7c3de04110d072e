/*
 * Unity's new-script template, left empty; Pet imports it with "using static".
 */
using UnityEngine;

public class NewBehaviourScript : MonoBehaviour
{
}
