/*
 * Provides flag helpers for EdFaceHint. CheckHint is true only when every bit of the checker is
 * set, and MarkHint ORs bits in place.
 */
using System.Runtime.CompilerServices;

namespace Zenrovik.CyneZa.Runtime
{
    public static class EdFaceHintExtensions
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool CheckHint(this EdFaceHint hint, EdFaceHint checker) =>
            (hint & checker) == checker;
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void MarkHint(this ref EdFaceHint hint, EdFaceHint marker) =>
            hint = hint | marker;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool ResetHint(this ref EdFaceHint hint, EdFaceHint resetHint)
        {
            if (hint.CheckHint(resetHint))
            {
                // Bits are cleared only when all of them were set. With hint 0110, a reset of 0010
                // gives 0100, while a reset of 0011 changes nothing and returns false.
                hint = (EdFaceHint)((byte)hint & (byte)~resetHint);
                return true;
            }

            return false;
        }
   }
}
