/*
 * Stand-in for the Poly2Tri polygon that the project's Poly2Tri copy lacks: an outline, its holes
 * and, after triangulation, the triangles that cover the outline less the holes.
 */
using System.Collections.Generic;

namespace UMX3rdParty.Poly2Tri
{
    public class Polygon : Triangulatable
    {
        public Polygon(IList<PolygonPoint> points)
        {
            Points = points;
        }

        public IList<PolygonPoint> Points { get; }

        public List<Polygon> Holes { get; } = new List<Polygon>();

        public IList<DelaunayTriangle> Triangles { get; } = new List<DelaunayTriangle>();

        public void AddHole(Polygon hole)
        {
            Holes.Add(hole);
        }
    }
}
