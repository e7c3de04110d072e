/*
 * Extension helpers that treat EdVertexHint as a bit-flag set. CheckHint tests flags, MarkHint
 * sets them in place, and ResetHint clears them in place.
 */
using System;

namespace Zenrovik.CyneZa.Runtime
{
    public static class EdVertexHintExtensions
    {
        /// <summary>
        /// All bits of the checker check
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static bool CheckHint(this EdVertexHint hint, EdVertexHint checker)
        {
            // True only when every bit of checker is also set in hint. For example, hint 0b101
            // passes checker 0b001 but fails checker 0b011. A checker with no bits set always
            // passes.
            return (hint & checker) == checker;
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static void MarkHint(this ref EdVertexHint hint, EdVertexHint marker)
        {
            hint |= marker;
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static bool ResetHint(this ref EdVertexHint hint, EdVertexHint resetHint)
        {
            // Clearing happens only on a full match. If hint holds just part of resetHint, hint is
            // left untouched and the method returns false.
            if(hint.CheckHint(resetHint))
            {
                hint &= (EdVertexHint)~resetHint;
                return true;
            }
            else
            {
                return false;
            }
        }
    }
    
}
