namespace TriangleNet.Geometry
{
    /// <summary>
    /// Represents an edge in a triangle mesh
    /// </summary>
    public interface IEdge
    {
        /// <summary>
        /// Gets the start point id.
        /// </summary>
        int P0 { get; }

        /// <summary>
        /// Gets the end point id.
        /// </summary>
        int P1 { get; }

        /// <summary>
        /// Gets the label for the edge (segment).
        /// </summary>
        int Label { get; }
    }
}
