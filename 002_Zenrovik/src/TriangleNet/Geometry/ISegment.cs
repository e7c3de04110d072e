namespace TriangleNet.Geometry
{
    /// <summary>
    /// Interface for PSLG segment.
    /// </summary>
    public interface ISegment : IEdge
    {
        /// <summary>
        /// Get one of the segment's vertices.
        /// </summary>
        /// <param name="index">The vertex index (0 or 1).</param>
        Vertex GetVertex(int index);


        /// <summary>
        /// Get the neighboring triangle.
        /// </summary>
        /// <param name="index">Index (0 or 1), depending on direction of normal.</param>
        /// <remarks>
        /// An index of 0 indicates, that the normal of the segment shows to the 
        /// right while 1 indicates left.
        /// </remarks>
        ITriangle GetTriangle(int index);
    }
}
