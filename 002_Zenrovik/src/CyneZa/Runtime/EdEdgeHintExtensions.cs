/*
 * Treats EdEdgeHint as a byte of bit flags. CheckHint passes only when every bit of the checker is
 * set, and a zero checker always passes. MarkHint ORs bits in through the ref receiver. ResetHint
 * clears bits only when all of them were already set.
 */
using System.Runtime.CompilerServices;

namespace Zenrovik.CyneZa.Runtime
{
    public static class EdEdgeHintExtensions
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool CheckHint(this EdEdgeHint hint, EdEdgeHint checker)
        {
            // Example: hint 0101 with checker 0100 gives true, and with checker 0110 gives false.
            return (hint & checker) == checker;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void MarkHint(this ref EdEdgeHint hint, EdEdgeHint marker)
        {
            hint = hint | marker;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool ResetHint(this ref EdEdgeHint hint, EdEdgeHint resetHint)
        {
            // When only some of the bits are set, nothing is cleared and false is returned.
            if (CheckHint(hint, resetHint))
            {
                hint = (EdEdgeHint)((byte)hint & ~(byte)resetHint); return true;
            }
            return false;
        }
    }
}
