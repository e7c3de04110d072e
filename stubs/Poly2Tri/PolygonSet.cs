/* The project's name for Poly2Tri's PolygonSet: several polygons triangulated one after the other. */
using System.Collections.Generic;

namespace UMX3rdParty.Poly2Tri
{
    public class PolygonSet
    {
        private readonly List<Polygon> polygons = new List<Polygon>();

        public IEnumerable<Polygon> Polygons => polygons;

        public void Add(Polygon p)
        {
            polygons.Add(p);
        }
    }
}
