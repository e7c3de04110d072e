using System;

namespace Zenrovik.CyneZa.Runtime
{
    [Flags]
    public enum EdVertexHint : byte
    {
        None                    = 0,

        Anchored                = 1 << 1,
        StaticAnchored          = 1 << 2,

        WMove                   = 1 << 3,
        WRotate                 = 1 << 4,
        WScale                  = 1 << 5,

        LocalAnchored           = Anchored | StaticAnchored,
        WTransform              = WMove | WRotate | WScale,
        WTAnchored              = Anchored | WTransform,
        WTStaticAnchored        = StaticAnchored | WTransform
    }

    public static class EdVertexHintExtensions
    {
        /// <summary>
        /// All bits of the checker check
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static bool CheckHint(this EdVertexHint hint, EdVertexHint checker)
        {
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
