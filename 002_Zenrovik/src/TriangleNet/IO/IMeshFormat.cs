using System.IO;
using TriangleNet.Meshing;

namespace TriangleNet.IO
{
    /// <summary>
    /// Interface for mesh file reader/writer. 
    /// </summary>
    public interface IMeshFormat : IFileFormat
    {
        /// <summary>
        /// Tries to parse the given file.
        /// </summary>
        /// <param name="filename">Mesh file name.</param>
        /// <returns>Mesh or null if the file could not be parsed.</returns>
        IMesh Import(string filename);

        /// <summary>
        /// Write a mesh to disk using the given mesh writer.
        /// </summary>
        /// <param name="mesh">The mesh to write.</param>
        /// <param name="filename">The mesh file name.</param>
        void Write(IMesh mesh, string filename);

        /// <summary>
        /// Write a mesh to a stream using the given mesh writer.
        /// </summary>
        /// <param name="mesh">The mesh to write.</param>
        /// <param name="stream">The mesh file stream.</param>
        void Write(IMesh mesh, Stream stream);
    }
}
