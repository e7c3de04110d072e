/* Stand-in for Unity's Coroutine: a routine that a MonoBehaviour runs across frames; nested routines run inside it. */
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal bool m_Done;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waitingOn;
        private float resumeTime;
        private int yieldFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Routine = routine;
            stack.Push(routine);
        }

        internal override bool KeepWaiting => !m_Done;

        /// <summary>Whether what the routine last yielded lets it go on now.</summary>
        internal bool CanResume
        {
            get
            {
                if (m_Done)
                    return false;
                switch (waitingOn)
                {
                    case null:
                        return Time.frameCount > yieldFrame;
                    case WaitForSeconds _:
                        return Time.time >= resumeTime;
                    case YieldInstruction instruction:
                        return !instruction.KeepWaiting;
                    default:
                        return Time.frameCount > yieldFrame;
                }
            }
        }

        /// <summary>Runs the routine up to its next yield, going into and out of nested routines.</summary>
        internal void Step()
        {
            while (!m_Done)
            {
                IEnumerator top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    m_Done = true;
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0)
                        m_Done = true;
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                waitingOn = yielded;
                yieldFrame = Time.frameCount;
                if (yielded is WaitForSeconds wait)
                    resumeTime = Time.time + wait.m_Seconds;
                return;
            }
        }
    }
}
