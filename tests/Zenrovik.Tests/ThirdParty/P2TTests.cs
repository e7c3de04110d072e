/*
 * P2T triangulates a polygon with a hole into triangles made of the input points, covering the
 * outline less the hole.
 */
using System.Collections.Generic;
using UMX3rdParty.Poly2Tri;
using Xunit;

namespace Zenrovik.Tests.ThirdParty
{
    public class P2TTests
    {
        [Fact]
        public void PolygonWithHoleLeavesTheHoleUncovered()
        {
            var outline = new List<PolygonPoint> { new PolygonPoint(0, 0, 0), new PolygonPoint(4, 0, 1), new PolygonPoint(4, 4, 2), new PolygonPoint(0, 4, 3) };
            var hole = new List<PolygonPoint> { new PolygonPoint(1, 1, 4), new PolygonPoint(1, 3, 5), new PolygonPoint(3, 3, 6), new PolygonPoint(3, 1, 7) };
            var polygon = new Polygon(outline);
            polygon.AddHole(new Polygon(hole));

            Assert.True(P2T.Triangulate(polygon));

            // Eight points on two rings: 8 + 2 * 1 - 2 = 8 triangles, over 16 - 4 square units.
            Assert.Equal(8, polygon.Triangles.Count);
            double area = 0;
            foreach (DelaunayTriangle triangle in polygon.Triangles)
            {
                TriangulationPoint a = triangle.Points[0], b = triangle.Points[1], c = triangle.Points[2];
                area += System.Math.Abs((b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X)) / 2;
                double cx = (a.X + b.X + c.X) / 3, cy = (a.Y + b.Y + c.Y) / 3;
                Assert.False(cx > 1 && cx < 3 && cy > 1 && cy < 3, "a triangle lies in the hole");
                foreach (TriangulationPoint point in triangle.Points)
                {
                    Assert.Same(point.id < 4 ? outline[point.id] : hole[point.id - 4], point);
                }
            }
            Assert.Equal(12, area, 9);
        }
    }
}
