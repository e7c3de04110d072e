/*
 * Stand-in for the Poly2Tri enums that the project's Poly2Tri copy lacks: the algorithm a context
 * runs, and the turn of three points that TriangulationUtil.Orient2d reports.
 */
namespace UMX3rdParty.Poly2Tri
{
    public enum TriangulationAlgorithm
    {
        DTSweep,
    }

    public enum Orientation
    {
        CW,
        CCW,
        Collinear,
    }
}
