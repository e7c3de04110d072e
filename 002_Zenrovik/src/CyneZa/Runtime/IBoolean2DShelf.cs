/*
 * Exposes new face IDs as a get-only jagged int array.
 */
namespace Zenrovik.CyneZa.Runtime
{
    public interface IBoolean2DShelf
    {
        public int[][] NewFaceIDs { get; }
    }
}
