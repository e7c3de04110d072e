/*
 * Stand-in for the Poly2Tri context base that the project's Poly2Tri copy lacks: holds the input
 * of one triangulation run.
 */
namespace UMX3rdParty.Poly2Tri
{
    public abstract class TriangulationContext
    {
        public abstract TriangulationAlgorithm Algorithm { get; }

        public Triangulatable Triangulatable { get; private set; }

        public void PrepareTriangulation(Triangulatable t)
        {
            Triangulatable = t;
            t.Triangles.Clear();
        }

        public void Clear()
        {
            Triangulatable = null;
        }
    }
}
