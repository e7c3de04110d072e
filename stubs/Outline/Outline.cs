/* Stand-in for the third-party Outline component (an outline drawn around a model): it keeps the colour and on/off
 * state that the game sets; nothing is drawn. */
using UnityEngine;

public class Outline : MonoBehaviour
{
    public Color OutlineColor = Color.white;
}
