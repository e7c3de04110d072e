/* The project's names for the Poly2Tri package (NuGet Poly2Tri.NetStandard2): the algorithms, of which DTSweep is the one. */
namespace UMX3rdParty.Poly2Tri
{
    public enum TriangulationAlgorithm
    {
        DTSweep,
    }
}
