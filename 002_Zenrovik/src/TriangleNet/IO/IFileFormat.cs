namespace TriangleNet.IO
{
    /// <summary>
    /// Interface for a reader/writer. 
    /// </summary>
    public interface IFileFormat
    {
        /// <summary>
        /// Determines if the given polygon file format is valid.
        /// </summary>
        /// <param name="file">The file path to check for validity.</param>
        bool IsSupported(string file);
    }
}
