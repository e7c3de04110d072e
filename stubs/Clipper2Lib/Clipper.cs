/*
 * Stand-in for the changed copy of Clipper2 that the project used under UMX3rdParty.Clipper2Lib:
 * the clipping itself is done by the Clipper2 NuGet package, and each point of the result gets its
 * indices back. A point found in an input keeps that input point's vertex and loop index (subject
 * first). A new point, where two edges cross, lies on one subject edge and one clip edge (or on two
 * edges of one side where a side crosses itself); it gets the number that
 * ClipeerIntersect.GetIndex gives to those two edges' end vertices, and loop index -1.
 */
using System.Collections.Generic;
using Lib = global::Clipper2Lib;
using Zenrovik.CyneZa.Runtime;

namespace UMX3rdParty.Clipper2Lib
{
    public static class Clipper
    {
        /// <summary>
        /// Squared distance within which a rounded intersection point counts as lying on an edge.
        /// </summary>
        const double OnEdgeDistanceSqr = 2.0;

        public static Paths64 Intersect(Paths64 subject, Paths64 clip, FillRule fillRule)
        {
            return BooleanOp(Lib.ClipType.Intersection, subject, clip, fillRule);
        }

        public static Paths64 Difference(Paths64 subject, Paths64 clip, FillRule fillRule)
        {
            return BooleanOp(Lib.ClipType.Difference, subject, clip, fillRule);
        }

        public static bool IsPositive(Path64 path)
        {
            return Lib.Clipper.IsPositive(ToLib(path));
        }

        static Paths64 BooleanOp(Lib.ClipType clipType, Paths64 subject, Paths64 clip, FillRule fillRule)
        {
            Lib.Paths64 solution = Lib.Clipper.BooleanOp(clipType, ToLib(subject), ToLib(clip), (Lib.FillRule)fillRule);

            var inputPoints = new Dictionary<(long, long), Point64>();
            AddPoints(inputPoints, subject);
            AddPoints(inputPoints, clip);

            var result = new Paths64(solution.Count);
            foreach (Lib.Path64 libPath in solution)
            {
                var path = new Path64(libPath.Count);
                foreach (Lib.Point64 libPoint in libPath)
                {
                    if (inputPoints.TryGetValue((libPoint.X, libPoint.Y), out Point64 point) == false)
                    {
                        point = IntersectionPoint(libPoint.X, libPoint.Y, subject, clip);
                    }
                    path.Add(point);
                }
                result.Add(path);
            }
            return result;
        }

        static void AddPoints(Dictionary<(long, long), Point64> points, Paths64 paths)
        {
            if (paths == null)
                return;
            foreach (Path64 path in paths)
            {
                foreach (Point64 point in path)
                {
                    if (points.ContainsKey((point.X, point.Y)) == false)
                        points.Add((point.X, point.Y), point);
                }
            }
        }

        /// <summary>
        /// Numbers a point that no input holds by the two edges it lies on: the nearest subject edge
        /// and the nearest clip edge, or else the two nearest edges of all.
        /// </summary>
        static Point64 IntersectionPoint(long x, long y, Paths64 subject, Paths64 clip)
        {
            Edge subjectEdge = Edge.None, clipEdge = Edge.None, first = Edge.None, second = Edge.None;
            FindEdges(x, y, subject, ref subjectEdge, ref first, ref second);
            FindEdges(x, y, clip, ref clipEdge, ref first, ref second);

            if (subjectEdge.distanceSqr > OnEdgeDistanceSqr || clipEdge.distanceSqr > OnEdgeDistanceSqr)
            {
                subjectEdge = first;
                clipEdge = second;
            }

            var point = new Point64(x, y, 0, -1);
            point.vertexIndex = ClipeerIntersect.GetIndex(subjectEdge.v0, subjectEdge.v1, clipEdge.v0, clipEdge.v1, new Vector2Long(point));
            return point;
        }

        static void FindEdges(long x, long y, Paths64 paths, ref Edge nearest, ref Edge first, ref Edge second)
        {
            if (paths == null)
                return;
            foreach (Path64 path in paths)
            {
                for (int i = 0; i < path.Count; i++)
                {
                    Point64 a = path[i];
                    Point64 b = path[(i + 1) % path.Count];
                    var edge = new Edge(a.vertexIndex, b.vertexIndex, DistanceSqr(x, y, a, b));
                    if (edge.distanceSqr < nearest.distanceSqr)
                        nearest = edge;
                    if (edge.distanceSqr < first.distanceSqr)
                    {
                        second = first;
                        first = edge;
                    }
                    else if (edge.distanceSqr < second.distanceSqr)
                    {
                        second = edge;
                    }
                }
            }
        }

        static double DistanceSqr(long x, long y, Point64 a, Point64 b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y;
            double px = x - a.X, py = y - a.Y;
            double lengthSqr = dx * dx + dy * dy;
            double t = lengthSqr > 0 ? (px * dx + py * dy) / lengthSqr : 0;
            t = t < 0 ? 0 : (t > 1 ? 1 : t);
            double ex = px - t * dx, ey = py - t * dy;
            return ex * ex + ey * ey;
        }

        static Lib.Path64 ToLib(Path64 path)
        {
            var libPath = new Lib.Path64(path.Count);
            foreach (Point64 point in path)
            {
                libPath.Add(new Lib.Point64(point.X, point.Y));
            }
            return libPath;
        }

        static Lib.Paths64 ToLib(Paths64 paths)
        {
            var libPaths = new Lib.Paths64();
            if (paths == null)
                return libPaths;
            foreach (Path64 path in paths)
            {
                libPaths.Add(ToLib(path));
            }
            return libPaths;
        }

        struct Edge
        {
            public static readonly Edge None = new Edge(-1, -1, double.MaxValue);

            public int v0;
            public int v1;
            public double distanceSqr;

            public Edge(int v0, int v1, double distanceSqr)
            {
                this.v0 = v0;
                this.v1 = v1;
                this.distanceSqr = distanceSqr;
            }
        }
    }
}
