/*
 * Stand-in for the Poly2Tri polygon set that the project's Poly2Tri copy lacks: polygons that
 * P2T triangulates one after another.
 */
using System.Collections.Generic;

namespace UMX3rdParty.Poly2Tri
{
    public class PolygonSet
    {
        public List<Polygon> Polygons { get; } = new List<Polygon>();
    }
}
