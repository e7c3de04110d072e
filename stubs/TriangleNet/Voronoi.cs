/*
 * Stands in for the missing part of the Triangle.NET library that the project's TriangleNet
 * interfaces name in TriangleNet.Voronoi.Legacy: the type only, as nothing in the project calls it.
 */
namespace TriangleNet.Voronoi.Legacy
{
    public class VoronoiRegion
    {
    }
}
