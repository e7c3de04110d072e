/* Stand-in for the UnityEngine.PlayerLoop namespace, which the game imports and does not use; a namespace exists for
 * an importer only with a type in it. */
namespace UnityEngine.PlayerLoop
{
    internal struct Update
    {
    }
}
