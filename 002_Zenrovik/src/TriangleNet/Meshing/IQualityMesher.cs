using TriangleNet.Geometry;

namespace TriangleNet.Meshing
{
    /// <summary>
    /// Interface for building a quality mesh from a polygon, with optional 
    /// constraint options.
    /// </summary>
    public interface IQualityMesher
    {
        /// <summary>
        /// Triangulate the specified polygon.
        /// </summary>
        /// <param name="polygon">The polygon to triangulate.</param>
        /// <param name="quality">The quality options which determine how the 
        /// mesh is build.</param>
        IMesh Triangulate(IPolygon polygon, QualityOptions quality);

        /// <summary>
        /// Triangulate the specified polygon.
        /// </summary>
        /// <param name="polygon">The polygon to triangulate.</param>
        /// <param name="quality">The quality options which determine how the 
        /// mesh is build.</param>
        /// <param name="options">The constraint options which determine how 
        /// the mesh is build.</param>
        IMesh Triangulate(IPolygon polygon, ConstraintOptions options, QualityOptions quality);
    }
}
