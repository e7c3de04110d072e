/*
 * Stand-in for the Poly2Tri result triangle that the project's Poly2Tri copy lacks: the three
 * input points of one triangle.
 */
namespace UMX3rdParty.Poly2Tri
{
    public class DelaunayTriangle
    {
        public readonly TriangulationPoint[] Points;

        public DelaunayTriangle(TriangulationPoint a, TriangulationPoint b, TriangulationPoint c)
        {
            Points = new[] { a, b, c };
        }
    }
}
