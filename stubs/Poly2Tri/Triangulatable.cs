/*
 * Stand-in for the Poly2Tri input interface that the project's Poly2Tri copy lacks: an input that
 * receives its triangles.
 */
using System.Collections.Generic;

namespace UMX3rdParty.Poly2Tri
{
    public interface Triangulatable
    {
        IList<DelaunayTriangle> Triangles { get; }
    }
}
