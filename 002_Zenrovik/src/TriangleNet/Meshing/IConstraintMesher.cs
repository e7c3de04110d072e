using TriangleNet.Geometry;

namespace TriangleNet.Meshing
{
    /// <summary>
    /// Interface for meshing a polygon with constraint options.
    /// </summary>
    public interface IConstraintMesher
    {
        /// <summary>
        /// Триангулировать полигон.
        /// </summary>
        /// <param name="polygon">Полигон.</param>
        IMesh Triangulate(IPolygon polygon);

        /// <summary>
        /// Триангулировать полигон.
        /// </summary>
        /// <param name="polygon">Полигон.</param>
        /// <param name="options">Опции.</param>
        IMesh Triangulate(IPolygon polygon, ConstraintOptions options);
    }
}
