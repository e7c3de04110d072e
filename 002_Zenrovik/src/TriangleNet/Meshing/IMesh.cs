using System.Collections.Generic;
using System.Threading;
using TriangleNet.Geometry;
using TriangleNet.Topology;

namespace TriangleNet.Meshing
{
    /// <summary>
    /// Mesh data structure interface.
    /// </summary>
    public interface IMesh
    {
        /// <summary>
        /// Gets a collection of the mesh vertices.
        /// </summary>
        ICollection<Vertex> Vertices { get; }

        /// <summary>
        /// Gets an enumerable of the mesh edges.
        /// </summary>
        IEnumerable<Edge> Edges { get; }

        /// <summary>
        /// Gets a collection of the mesh segments.
        /// </summary>
        ICollection<SubSegment> Segments { get; }

        /// <summary>
        /// Gets a collection of the mesh triangles.
        /// </summary>
        ICollection<Triangle> Triangles { get; }

        /// <summary>
        /// Gets a list of the holes.
        /// </summary>
        IList<Point> Holes { get; }

        /// <summary>
        /// Gets a rectangle that represents the mesh bounds.
        /// </summary>
        Rectangle Bounds { get; }

        /// <summary>
        /// Renumber mesh so that node ids are linear.
        /// </summary>
        void Renumber();

        /// <summary>
        /// Apply quality constraints to an existing mesh.
        /// </summary>
        /// <param name="quality">The quality constraints.</param>
        /// <param name="delaunay">A flag which indicates, if the new mesh should be Delaunay.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        void Refine(QualityOptions quality, bool delaunay, CancellationToken cancellationToken = default);
    }
}
