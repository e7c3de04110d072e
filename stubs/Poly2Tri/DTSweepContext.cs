/*
 * Stand-in for the Poly2Tri sweep context that the project's Poly2Tri copy lacks: the context
 * that DTSweep runs on.
 */
namespace UMX3rdParty.Poly2Tri
{
    public class DTSweepContext : TriangulationContext
    {
        public override TriangulationAlgorithm Algorithm => TriangulationAlgorithm.DTSweep;
    }
}
