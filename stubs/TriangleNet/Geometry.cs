/*
 * Stands in for the missing part of the Triangle.NET library that the project's TriangleNet
 * interfaces name in TriangleNet.Geometry: the types only, as nothing in the project calls them.
 */
namespace TriangleNet.Geometry
{
    public class Point
    {
    }

    public class Vertex
    {
    }

    public class Edge
    {
    }

    public class Contour
    {
    }

    public class Rectangle
    {
    }

    public class RegionPointer
    {
    }

    public interface ITriangle
    {
    }
}
