/*
 * Stands in for the missing part of the Triangle.NET library that the project's TriangleNet
 * interfaces name in TriangleNet and TriangleNet.Meshing: the types only, as nothing in the
 * project calls them.
 */
namespace TriangleNet
{
    public class Configuration
    {
    }
}

namespace TriangleNet.Meshing
{
    public class ConstraintOptions
    {
    }

    public class QualityOptions
    {
    }
}
