using System.Collections.Generic;

namespace TriangleNet.Geometry
{
    /// <summary>
    /// PSLG interface.
    /// </summary>
    public interface IPolygon
    {
        /// <summary>
        /// Gets a list of points.
        /// </summary>
        List<Vertex> Points { get; }

        /// <summary>
        /// Gets a list of segments.
        /// </summary>
        List<ISegment> Segments { get; }

        /// <summary>
        /// Gets a list of holes. 
        /// </summary>
        /// <remarks>
        /// Needed by triangle, but not considered part of the PSLG.
        /// </remarks>
        List<Point> Holes { get; }

        /// <summary>
        /// Gets a list of regions. 
        /// </summary>
        /// <remarks>
        /// Needed by triangle, but not considered part of the PSLG.
        /// </remarks>
        List<RegionPointer> Regions { get; }

        /// <summary>
        /// Gets or sets a value which indicates whether the points have 
        /// boundary markers (when true) or not (= 0).
        /// </summary>
        bool HasPointMarkers { get; set; }

        /// <summary>
        /// Gets or sets a value which indicates whether the segments have markers (when true) 
        /// or not (= 0).
        /// </summary>
        bool HasSegmentMarkers { get; set; }

        /// <summary>
        /// Gets a rectangle that represents polygon bounds.
        /// </summary>
        Rectangle Bounds();

        /// <summary>
        /// Add a vertex to the <see cref="Points"/> list.
        /// </summary>
        /// <param name="vertex">The vertex to add.</param>
        void Add(Vertex vertex);

        /// <summary>
        /// Add a segment to the <see cref="Segments"/> list.
        /// </summary>
        /// <param name="segment">The segment to add.</param>
        /// <param name="insert">A flag to insert the end point(s) of the segment in the Points list.</param>
        void Add(ISegment segment, bool insert = false);

        /// <summary>
        /// Add a segment to the <see cref="Segments"/> list.
        /// </summary>
        /// <param name="segment">The segment to add.</param>
        /// <param name="index">A flag to insert the end point(s) of the segment in the Points list.</param>
        /// <remarks>
        /// Intended to be used with uninitialized segments:
        /// <code>
        /// poly.Add[new Segment(vertices, 0), 0];
        /// </code>
        /// </remarks>
        void Add(ISegment segment, int index);

        /// <summary>
        /// Add a contour to the points list and a specified region id.
        /// </summary>
        /// <param name="contour">The contour to add.</param>
        /// <param name="regionlabel">The region label.</param>
        void Add(Contour contour, int regionlabel);

        /// <summary>
        /// Add a contour to the points list and optionally declare hole.
        /// </summary>
        /// <param name="contour">The contour to add.</param>
        /// <param name="hole">Declare the contour as a hole (no region).</param>
        void Add(Contour contour, bool hole = false);

        /// <summary>
        /// Add a contour to the points list and declare it as a hole.
        /// </summary>
        /// <param name="contour">The contour to add.</param>
        /// <param name="hole">Declare the contour as a hole (no region).</param>
        void Add(Contour contour, Point hole);
    }
}
