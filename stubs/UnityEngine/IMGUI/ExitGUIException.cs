/* Stand-in for Unity's ExitGUIException: thrown to leave the current GUI pass at once. */
namespace UnityEngine
{
    public sealed class ExitGUIException : System.Exception
    {
    }
}
