/*
 * Stand-in for the Poly2Tri point class that the project's Poly2Tri copy lacks: a 2D position
 * and the caller's id, which the triangles hand back (Triangulator reads it as a loop ID).
 */
namespace UMX3rdParty.Poly2Tri
{
    public class TriangulationPoint
    {
        public double X;
        public double Y;
        public int id;

        public TriangulationPoint(double x, double y, int id)
        {
            X = x;
            Y = y;
            this.id = id;
        }
    }
}
