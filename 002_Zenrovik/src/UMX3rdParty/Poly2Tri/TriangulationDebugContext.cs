/*
 * Abstract base that keeps the triangulation context given at construction in a protected field
 * for subclasses, which must supply Clear.
 */
using UnityEngine;

namespace UMX3rdParty.Poly2Tri
{
    /// <summary>
    /// Sets up a framework for the currently active triangulation algorithm to store
    /// debug information for visualization purpose.
    /// </summary>
    public abstract class TriangulationDebugContext
    {
        protected TriangulationContext _tcx;

        public TriangulationDebugContext(TriangulationContext tcx)
        {
            _tcx = tcx;
        }

        public abstract void Clear();
    }
}
