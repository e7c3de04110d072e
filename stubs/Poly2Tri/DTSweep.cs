/*
 * Stand-in for the Poly2Tri sweep that the project's Poly2Tri copy lacks: hands the context's
 * input to the constrained Delaunay sweep of the Poly2Tri.NetStandard2 package and puts the
 * triangles it finds on the input, made of the input's own points; a point that the sweep made
 * itself comes back with id -1, which the project's Triangulator drops. The package throws on some
 * degenerate input; that run reports false and leaves no triangles.
 */
using System;
using System.Collections.Generic;
using Lib = Poly2Tri;

namespace UMX3rdParty.Poly2Tri
{
    public static class DTSweep
    {
        public static bool Triangulate(DTSweepContext tcx)
        {
            // Each package point carries the position of its source point in this list.
            List<TriangulationPoint> sources = new List<TriangulationPoint>();
            Lib.Triangulatable input;
            try
            {
                input = ToLibrary(tcx.Triangulatable, sources);
                Lib.P2T.Triangulate(Lib.TriangulationAlgorithm.DTSweep, input);
            }
            catch (Exception)
            {
                return false;
            }
            foreach (Lib.DelaunayTriangle triangle in input.Triangles)
            {
                tcx.Triangulatable.Triangles.Add(new DelaunayTriangle(
                    Source(triangle.Points[0], sources), Source(triangle.Points[1], sources), Source(triangle.Points[2], sources)));
            }
            return true;
        }

        static TriangulationPoint Source(Lib.TriangulationPoint point, List<TriangulationPoint> sources)
        {
            return point.Index >= 0 && point.Index < sources.Count ? sources[point.Index] : new TriangulationPoint(point.X, point.Y, -1);
        }

        static Lib.Triangulatable ToLibrary(Triangulatable t, List<TriangulationPoint> sources)
        {
            switch (t)
            {
                case Polygon polygon:
                    return ToLibrary(polygon, sources);
                case ConstrainedPointSet constrained:
                    return new Lib.ConstrainedPointSet(ToLibrary(constrained.Points, sources), constrained.EdgeIndex);
                default:
                    return new Lib.PointSet(ToLibrary(((PointSet)t).Points, sources));
            }
        }

        static Lib.Polygon ToLibrary(Polygon polygon, List<TriangulationPoint> sources)
        {
            List<Lib.PolygonPoint> points = new List<Lib.PolygonPoint>();
            foreach (PolygonPoint point in polygon.Points)
            {
                points.Add(new Lib.PolygonPoint(point.X, point.Y, sources.Count));
                sources.Add(point);
            }
            Lib.Polygon result = new Lib.Polygon(points);
            foreach (Polygon hole in polygon.Holes)
            {
                result.AddHole(ToLibrary(hole, sources));
            }
            return result;
        }

        static List<Lib.TriangulationPoint> ToLibrary(List<TriangulationPoint> points, List<TriangulationPoint> sources)
        {
            List<Lib.TriangulationPoint> result = new List<Lib.TriangulationPoint>();
            foreach (TriangulationPoint point in points)
            {
                result.Add(new Lib.TriangulationPoint(point.X, point.Y, sources.Count));
                sources.Add(point);
            }
            return result;
        }
    }
}
