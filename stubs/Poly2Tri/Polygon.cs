/* The project's name for Poly2Tri's Polygon: an outline of points with holes. */
using System.Collections.Generic;
using System.Linq;

namespace UMX3rdParty.Poly2Tri
{
    public class Polygon : Triangulatable
    {
        private readonly List<PolygonPoint> points;
        private readonly List<Polygon> holes = new List<Polygon>();

        public Polygon(IList<PolygonPoint> points)
        {
            this.points = points.ToList();
        }

        public IList<TriangulationPoint> Points => points.Cast<TriangulationPoint>().ToList();
        public IList<Polygon> Holes => holes;
        public IList<DelaunayTriangle> Triangles { get; } = new List<DelaunayTriangle>();

        public void AddHole(Polygon poly)
        {
            holes.Add(poly);
        }

        public global::Poly2Tri.Triangulatable ToPackage(Dictionary<global::Poly2Tri.TriangulationPoint, TriangulationPoint> map)
        {
            return ToPackagePolygon(map);
        }

        private global::Poly2Tri.Polygon ToPackagePolygon(Dictionary<global::Poly2Tri.TriangulationPoint, TriangulationPoint> map)
        {
            var polygon = new global::Poly2Tri.Polygon(points.Select(p =>
            {
                var point = new global::Poly2Tri.PolygonPoint(p.X, p.Y, p.id);
                map[point] = p;
                return point;
            }).ToList());
            foreach (var hole in holes)
            {
                polygon.AddHole(hole.ToPackagePolygon(map));
            }
            return polygon;
        }
    }
}
