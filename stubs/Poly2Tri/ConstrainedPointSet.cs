/* The project's name for Poly2Tri's ConstrainedPointSet: points with edges (index pairs) that the triangles must keep. */
using System.Collections.Generic;

namespace UMX3rdParty.Poly2Tri
{
    public class ConstrainedPointSet : PointSet
    {
        private readonly int[] edgeIndex;

        public ConstrainedPointSet(List<TriangulationPoint> points, int[] index)
            : base(points)
        {
            edgeIndex = index;
        }

        public override global::Poly2Tri.Triangulatable ToPackage(Dictionary<global::Poly2Tri.TriangulationPoint, TriangulationPoint> map)
        {
            return new global::Poly2Tri.ConstrainedPointSet(ToPackagePoints(map), edgeIndex);
        }
    }
}
