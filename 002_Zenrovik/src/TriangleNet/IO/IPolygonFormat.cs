using System.IO;
using TriangleNet.Geometry;

namespace TriangleNet.IO
{
    /// <summary>
    /// Interface for polygon (PSLG) file reader/writer. 
    /// </summary>
    public interface IPolygonFormat : IFileFormat
    {
        /// <summary>
        /// Tries to parse the given file.
        /// </summary>
        /// <param name="filename">Polygon file name.</param>
        /// <returns>Polygon or null if the file could not be parsed.</returns>
        IPolygon Read(string filename);

        /// <summary>
        /// Write a polygon to disk using the given polygon writer.
        /// </summary>
        /// <param name="polygon">The polygon to write.</param>
        /// <param name="filename">The polygon file name.</param>
        void Write(IPolygon polygon, string filename);

        /// <summary>
        /// Write a polygon to a stream using the given polygon writer.
        /// </summary>
        /// <param name="polygon">The polygon to write.</param>
        /// <param name="stream">The polygon file stream.</param>
        /// <remarks>
        /// This will trigger the internal renumbering.
        /// </remarks>
        void Write(IPolygon polygon, Stream stream);
    }
}
