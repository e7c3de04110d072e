/*
 * Holds a list of path names, copying the array in each direction so the pack and the PathData
 * never share one array; null stays null.
 */
using Zenrovik.CyneZa.Runtime.MessagePack;

namespace Zenrovik.CyneZa.Runtime.DataPackV1
{
    [MessagePackObject()]
    public struct PathDataPack
    {
        [Key(0)] public string[] pathNames;

        /// <summary>
        /// Null and zero length both count as empty.
        /// </summary>
        public bool IsEmpty()
        {
            return pathNames == null || pathNames.Length == 0;
        }
        public void Serialize(PathData pathDataPack)
        {
            pathNames = (string[])pathDataPack.pathNames?.Clone();
        }
        public void Deserialize(ref PathData pathDataPack)
        {
            pathDataPack.pathNames = (string[])pathNames?.Clone();
        }
    }
}
