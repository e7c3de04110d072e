/* Stand-in for Unity's YieldInstruction: the base of what a coroutine yields to wait on. */
namespace UnityEngine
{
    public class YieldInstruction
    {
        /// <summary>True while a coroutine that yielded this must keep waiting; instructions of other stand-ins override it.</summary>
        internal virtual bool KeepWaiting => false;
    }
}
