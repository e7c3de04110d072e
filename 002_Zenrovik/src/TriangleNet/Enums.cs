/*
 * Result and option enums for the triangulation code. They cover internal direction-search and
 * vertex-insertion outcomes, point location results, log levels, node numbering schemes and vertex
 * kinds.
 */
namespace TriangleNet
{
    internal enum FindDirectionResult
    {
        Within,
        Leftcollinear,
        Rightcollinear,
    }

    internal enum InsertVertexResult
    {
        Successful,
        Encroaching,
        Violating,
        Duplicate,
    }

    public enum LocateResult
    {
        InTriangle,
        OnEdge,
        OnVertex,
        Outside,
    }

    public enum LogLevel
    {
        Info,
        Warning,
        Error,
    }

    public enum NodeNumbering
    {
        None,
        Linear,
        CuthillMcKee,
    }

    public enum VertexType
    {
        InputVertex,
        SegmentVertex,
        FreeVertex,
        DeadVertex,
        UndeadVertex,
    }
}
