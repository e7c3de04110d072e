/* Stand-in for Unity's WaitForSeconds: a coroutine yielding it resumes once that much scaled game time has passed. */
namespace UnityEngine
{
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }
}
