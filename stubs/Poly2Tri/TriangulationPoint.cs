/*
 * The project's name for Poly2Tri's TriangulationPoint: a 2D point that carries the caller's id
 * (a loop ID), -1 for points the triangulation adds itself.
 */
namespace UMX3rdParty.Poly2Tri
{
    public class TriangulationPoint
    {
        public double X;
        public double Y;
        public int id;

        public TriangulationPoint(double x, double y, int id = -1)
        {
            X = x;
            Y = y;
            this.id = id;
        }
    }
}
