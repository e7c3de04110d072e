/*
 * Stand-in for the changed copy of Clipper2 that the project used under UMX3rdParty.Clipper2Lib:
 * an integer point that also carries the mesh vertex and loop it came from. Clipper hands these
 * indices back on the points of its results (see Clipper.cs).
 */
namespace UMX3rdParty.Clipper2Lib
{
    public struct Point64
    {
        public long X;
        public long Y;
        public int vertexIndex;
        public int loopIndex;

        public Point64(long x, long y, int vertexIndex, int loopIndex)
        {
            X = x;
            Y = y;
            this.vertexIndex = vertexIndex;
            this.loopIndex = loopIndex;
        }

        public override string ToString()
        {
            return string.Format("{0},{1} ({2}, {3})", X, Y, vertexIndex, loopIndex);
        }
    }
}
