using System.Collections.Generic;
using TriangleNet.Geometry;

namespace TriangleNet.Meshing
{
    /// <summary>
    /// Interface for triangulators, i.e. the builders for unrefined meshes.
    /// </summary>
    public interface ITriangulator
    {
        /// <summary>
        /// Triangulate the given point set using the given configuration. Note, 
        /// that this will "reset" the vertex and triangle counter before creating
        /// a new <see cref="Mesh"/>.
        /// </summary>
        /// <param name="points">The list of vertices.</param>
        IMesh Triangulate(IList<Vertex> points, Configuration config);
    }
}
