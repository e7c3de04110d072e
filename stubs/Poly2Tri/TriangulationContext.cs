/* The project's name for Poly2Tri's TriangulationContext: the input being triangulated and the algorithm. */
namespace UMX3rdParty.Poly2Tri
{
    public abstract class TriangulationContext
    {
        public abstract TriangulationAlgorithm Algorithm { get; }

        public Triangulatable Triangulatable { get; private set; }

        public virtual void PrepareTriangulation(Triangulatable t)
        {
            Triangulatable = t;
            t.Triangles.Clear();
        }

        public virtual void Clear()
        {
            Triangulatable = null;
        }
    }
}
