/* The project's name for Poly2Tri's DTSweepContext: the context of the sweep-line algorithm. */
namespace UMX3rdParty.Poly2Tri
{
    public class DTSweepContext : TriangulationContext
    {
        public override TriangulationAlgorithm Algorithm => TriangulationAlgorithm.DTSweep;
    }
}
