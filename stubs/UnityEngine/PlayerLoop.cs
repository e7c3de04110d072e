// Stand-in for the UnityEngine.PlayerLoop namespace, which the game imports and does not use.
namespace UnityEngine.PlayerLoop
{
}
