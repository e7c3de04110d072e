/* Stand-in for Unity's UnityEngine.PlayerLoop namespace, which the game's files import but do not use; TimeUpdate names one of its phases. */
namespace UnityEngine.PlayerLoop
{
    public struct TimeUpdate
    {
    }
}
