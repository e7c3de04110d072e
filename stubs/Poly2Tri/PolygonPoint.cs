/*
 * Stand-in for the Poly2Tri polygon point that the project's Poly2Tri copy lacks: a point of a
 * polygon outline or hole.
 */
namespace UMX3rdParty.Poly2Tri
{
    public class PolygonPoint : TriangulationPoint
    {
        public PolygonPoint(double x, double y, int id) : base(x, y, id)
        {
        }
    }
}
