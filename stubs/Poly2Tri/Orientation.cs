/* The project's name for Poly2Tri's Orientation of three points. */
namespace UMX3rdParty.Poly2Tri
{
    public enum Orientation
    {
        CW,
        CCW,
        Collinear,
    }
}
