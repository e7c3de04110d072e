/*
 * Upper bounds on the loops that walk the mesh until they run out of work, so that a broken
 * topology stops a walk instead of hanging the editor.
 */
namespace Zenrovik.CyneZa.Runtime
{
    public static class EdLimitForDebug
    {
        /// <summary>
        /// Most faces that one smoothing group grown by face normals may take in.
        /// </summary>
        public const int SplitByFaceNormalGroupLimit = 1000000;
    }
}
