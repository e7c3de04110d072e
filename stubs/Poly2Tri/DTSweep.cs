/*
 * The project's name for Poly2Tri's DTSweep: hands the prepared input to the package's sweep and
 * maps each output triangle back to the input's own points (their ids), or to new points with id
 * -1. A failed triangulation (the package throws on bad input) reports false.
 */
using System;
using System.Collections.Generic;

namespace UMX3rdParty.Poly2Tri
{
    public static class DTSweep
    {
        public static bool Triangulate(DTSweepContext tcx)
        {
            var input = tcx.Triangulatable;
            var map = new Dictionary<global::Poly2Tri.TriangulationPoint, TriangulationPoint>();
            var packageInput = input.ToPackage(map);
            try
            {
                global::Poly2Tri.P2T.Triangulate(global::Poly2Tri.TriangulationAlgorithm.DTSweep, packageInput);
            }
            catch (Exception)
            {
                input.Triangles.Clear();
                return false;
            }

            foreach (var triangle in packageInput.Triangles)
            {
                var points = new TriangulationPoint[3];
                for (int i = 0; i < 3; i++)
                {
                    var point = triangle.Points[i];
                    if (!map.TryGetValue(point, out points[i]))
                    {
                        points[i] = new TriangulationPoint(point.X, point.Y);
                        map[point] = points[i];
                    }
                }
                input.Triangles.Add(new DelaunayTriangle(points[0], points[1], points[2]));
            }
            return true;
        }
    }
}
