/*
 * Stand-in for the changed copy of Clipper2 under UMX3rdParty.Clipper2Lib: a path is a list of
 * indexed points, a set of paths a list of paths, and the fill rules are Clipper2's.
 */
using System.Collections.Generic;

namespace UMX3rdParty.Clipper2Lib
{
    public class Path64 : List<Point64>
    {
        public Path64()
        {
        }

        public Path64(int capacity) : base(capacity)
        {
        }
    }

    public class Paths64 : List<Path64>
    {
        public Paths64()
        {
        }

        public Paths64(int capacity) : base(capacity)
        {
        }
    }

    public enum FillRule
    {
        EvenOdd,
        NonZero,
        Positive,
        Negative
    }
}
