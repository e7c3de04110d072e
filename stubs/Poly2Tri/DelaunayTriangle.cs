/* The project's name for Poly2Tri's DelaunayTriangle: one output triangle as its three points. */
namespace UMX3rdParty.Poly2Tri
{
    public class DelaunayTriangle
    {
        public DelaunayTriangle(TriangulationPoint p0, TriangulationPoint p1, TriangulationPoint p2)
        {
            Points = new[] { p0, p1, p2 };
        }

        public TriangulationPoint[] Points { get; }
    }
}
