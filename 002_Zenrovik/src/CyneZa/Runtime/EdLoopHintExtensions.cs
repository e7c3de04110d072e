/*
 * Bit-flag helpers for EdLoopHint that test, set and clear flags in place through ref extensions.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using static Zenrovik.CyneZa.Runtime.EdMesh;

namespace Zenrovik.CyneZa.Runtime
{
    public static class EdLoopHintExtensions
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool CheckHint(this EdLoopHint hint, EdLoopHint checker)
        {
            // True only when every bit of checker is set; a zero checker is always true.
            return (hint & checker) == checker;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void MarkHint(this ref EdLoopHint hint, EdLoopHint marker)
        {
            hint = hint | marker;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool ResetHint(this ref EdLoopHint hint, EdLoopHint resetHint)
        {
            // Clears only when all bits are present: hint 0110 with reset 0100 becomes 0010 and
            // returns true, while reset 1100 leaves hint unchanged and returns false.
            if (CheckHint(hint, resetHint))
            {
                hint = (EdLoopHint)((byte)hint & ~(byte)resetHint); return true;
            }
            return false;
        }
    }
}
