/* The project's name for Poly2Tri's PolygonPoint: a point of a polygon outline, with the caller's id. */
namespace UMX3rdParty.Poly2Tri
{
    public class PolygonPoint : TriangulationPoint
    {
        public PolygonPoint(double x, double y, int id = -1)
            : base(x, y, id)
        {
        }
    }
}
