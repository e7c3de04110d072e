/*
 * Treats EdBuildHint as a bit set: CheckHint is true only when every bit of checker is present,
 * MarkHint ORs bits in, and ResetHint clears them through an inverted byte mask.
 */
using System.Runtime.CompilerServices;

namespace Zenrovik.CyneZa.Runtime
{
    public static class EBuildHintExtensions
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool CheckHint(this EdBuildHint hint, EdBuildHint checker)
        {
            // For example, a hint holding only Positions checked against Positions | UVs gives
            // false, because the UVs bit is missing.
            return (hint & checker) == checker;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void MarkHint(this ref EdBuildHint hint, EdBuildHint marker)
        {
            hint |= marker;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ResetHint(this ref EdBuildHint hint, EdBuildHint resetHint)
        {
            hint &= (EdBuildHint) ~((byte) resetHint);
        }
    }
}
