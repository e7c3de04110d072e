/*
 * Replacement of the project's changed copy of Clipper2 (UMX3rdParty.Clipper2Lib): a point of a
 * path in integer coordinates that also carries the mesh vertex and loop it came from (-1 for
 * none), so that they can be found again on the clipped result.
 */
namespace UMX3rdParty.Clipper2Lib
{
    public struct Point64
    {
        public long X;
        public long Y;
        public int vertexIndex;
        public int loopIndex;

        public Point64(long x, long y, int vertexIndex = -1, int loopIndex = -1)
        {
            X = x;
            Y = y;
            this.vertexIndex = vertexIndex;
            this.loopIndex = loopIndex;
        }
    }
}
