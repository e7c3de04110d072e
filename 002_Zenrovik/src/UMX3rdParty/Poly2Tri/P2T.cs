/*
 * Entry points for triangulating polygons, polygon sets and point sets. Every overload builds a
 * context through CreateContext, loads the input with PrepareTriangulation, and hands the context
 * to Triangulate(TriangulationContext), which dispatches on its Algorithm and runs DTSweep on it.
 * The overloads without an algorithm argument pass the static _defaultAlgorithm.
 */
namespace UMX3rdParty.Poly2Tri
{
    using UnityEngine;



    public static class P2T
    {
        static TriangulationAlgorithm _defaultAlgorithm;

        // Initialize statics
        static P2T()
        {
        }


        /// <summary>
        /// Triangulate simple polygon with holes
        /// </summary>
        public static void Triangulate(PolygonSet ps)
        {
            // One context serves every polygon in the set, and Clear after each run empties it
            // before the next PrepareTriangulation. The bool result of each run is dropped.
            TriangulationContext tcx = CreateContext(_defaultAlgorithm);

            foreach (Polygon p in ps.Polygons)
            {
                tcx.PrepareTriangulation(p);
                Triangulate(tcx);
                tcx.Clear();
            }
        }

        /// <summary>
        /// Triangulate a polygon
        /// </summary>
        /// <returns>True if triangulation was sucessful</returns>
        public static bool Triangulate(Polygon p)
        {
            return Triangulate(_defaultAlgorithm, p);
        }

        /// <summary>
        /// Triangulate a contrained set of points
        /// </summary>
        public static void Triangulate(ConstrainedPointSet cps)
        {
            Triangulate(_defaultAlgorithm, cps);
        }

        /// <summary>
        /// Triangulate simple polygon
        /// </summary>
        public static void Triangulate(PointSet ps)
        {
            Triangulate(_defaultAlgorithm, ps);
        }

        /// <summary>
        /// Every call returns a new DTSweepContext, which is what lets
        /// Triangulate(TriangulationContext) cast it back below.
        /// </summary>
        public static TriangulationContext CreateContext(TriangulationAlgorithm algorithm)
        {
            return new DTSweepContext();
        }

        /// <summary>
        /// Triangulate a Polygon using a specific TrianglulationAlgorithm
        /// </summary>
        public static bool Triangulate(TriangulationAlgorithm algorithm, Triangulatable t)
        {
            TriangulationContext tcx = CreateContext(algorithm);
            tcx.PrepareTriangulation(t);
            return Triangulate(tcx);
        }

        /// <summary>
        /// Triangulate using algorithm specified in TriangulationContext
        /// </summary>
        public static bool Triangulate(TriangulationContext tcx)
        {
            switch (tcx.Algorithm)
            {
                case TriangulationAlgorithm.DTSweep:
                default:
                    // All Algorithm values reach DTSweep, and a context that isn't a
                    // DTSweepContext makes the cast throw InvalidCastException.
                    return DTSweep.Triangulate((DTSweepContext)tcx);
            }
        }

        public static void Warmup() { }
    }
}
