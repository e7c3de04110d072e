/* The project's name for Poly2Tri's PointSet: loose points to triangulate without an outline. */
using System.Collections.Generic;
using System.Linq;

namespace UMX3rdParty.Poly2Tri
{
    public class PointSet : Triangulatable
    {
        protected readonly List<TriangulationPoint> points;

        public PointSet(List<TriangulationPoint> points)
        {
            this.points = points;
        }

        public IList<TriangulationPoint> Points => points;
        public IList<DelaunayTriangle> Triangles { get; } = new List<DelaunayTriangle>();

        public virtual global::Poly2Tri.Triangulatable ToPackage(Dictionary<global::Poly2Tri.TriangulationPoint, TriangulationPoint> map)
        {
            return new global::Poly2Tri.PointSet(ToPackagePoints(map));
        }

        protected List<global::Poly2Tri.TriangulationPoint> ToPackagePoints(Dictionary<global::Poly2Tri.TriangulationPoint, TriangulationPoint> map)
        {
            return points.Select(p =>
            {
                var point = new global::Poly2Tri.TriangulationPoint(p.X, p.Y, p.id);
                map[point] = p;
                return point;
            }).ToList();
        }
    }
}
