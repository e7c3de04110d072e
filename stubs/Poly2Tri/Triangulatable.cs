/*
 * The project's name for Poly2Tri's Triangulatable: an input that the package triangulates
 * (ToPackage) and that keeps the triangles mapped back to its own points.
 */
using System.Collections.Generic;

namespace UMX3rdParty.Poly2Tri
{
    public interface Triangulatable
    {
        IList<DelaunayTriangle> Triangles { get; }

        global::Poly2Tri.Triangulatable ToPackage(Dictionary<global::Poly2Tri.TriangulationPoint, TriangulationPoint> points);
    }
}
