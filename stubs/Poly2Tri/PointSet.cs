/*
 * Stand-in for the Poly2Tri point set that the project's Poly2Tri copy lacks: loose points whose
 * convex hull is triangulated.
 */
using System.Collections.Generic;

namespace UMX3rdParty.Poly2Tri
{
    public class PointSet : Triangulatable
    {
        public PointSet(List<TriangulationPoint> points)
        {
            Points = points;
        }

        public List<TriangulationPoint> Points { get; }

        public IList<DelaunayTriangle> Triangles { get; } = new List<DelaunayTriangle>();
    }
}
