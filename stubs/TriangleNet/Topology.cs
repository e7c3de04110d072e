/*
 * Stands in for the missing part of the Triangle.NET library that the project's TriangleNet
 * interfaces name in TriangleNet.Topology: the types only, as nothing in the project calls them.
 */
namespace TriangleNet.Topology
{
    public class Triangle
    {
    }

    public class SubSegment
    {
    }
}
