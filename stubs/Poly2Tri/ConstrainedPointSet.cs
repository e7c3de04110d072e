/*
 * Stand-in for the Poly2Tri constrained point set that the project's Poly2Tri copy lacks: a point
 * set whose triangulation keeps the edges given as pairs of point indices.
 */
using System.Collections.Generic;

namespace UMX3rdParty.Poly2Tri
{
    public class ConstrainedPointSet : PointSet
    {
        public ConstrainedPointSet(List<TriangulationPoint> points, int[] edgeIndex) : base(points)
        {
            EdgeIndex = edgeIndex;
        }

        public int[] EdgeIndex { get; }
    }
}
