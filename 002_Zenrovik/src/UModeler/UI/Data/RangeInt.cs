/*
 * Immutable integer range stored as Begin and a signed Length, with End derived as Begin + Length
 * and implicit conversion to and from UnityEngine.RangeInt. A negative length is allowed:
 * FromBeginEnd(5, 2) gives Length -3, End 2, Min 2, Max 5 and AbsoluteLength 3.
 */
using System;
using UnityEngine;

namespace Zenrovik.UModeler.UI.Data
{
    public struct RangeInt : IEquatable<RangeInt>
    {
        public static readonly RangeInt Empty = default(RangeInt);

        public int Begin { get; }

        public int Length { get; }

        public int End { get; }

        public int Min => Math.Min(Begin, End);

        public int Max => Math.Max(Begin, End);

        public int AbsoluteLength => Math.Abs(Length);

        public RangeInt(int begin)
            : this(begin, 0)
        {

        }

        public RangeInt(int begin, int length)
        {
            // checked makes a Begin + Length outside int range throw OverflowException instead of
            // wrapping.
            End = checked(begin + length);
            Begin = begin;
            Length = length;
        }

        public static RangeInt FromBeginEnd(int begin, int end)
        {
            return new RangeInt(begin, end - begin);
        }

        public override bool Equals(object obj)
        {
            if (obj is RangeInt)
            {
                RangeInt rangeInt = (RangeInt)obj;
                // Equality compares only Begin and Length, since End is derived from them.
                return Begin == rangeInt.Begin && Length == rangeInt.Length;
            }

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Combines the two hashes with XOR, so ranges that are equal under == hash alike.
            return Begin.GetHashCode() ^ Length.GetHashCode();
        }

        public override string ToString()
        {
            return $"{Begin}, {Length}";
        }

        public static bool operator ==(RangeInt rangeInt1, RangeInt rangeInt2)
        {
            return rangeInt1.Begin == rangeInt2.Begin && rangeInt1.Length == rangeInt2.Length;
        }

        public static bool operator !=(RangeInt rangeInt1, RangeInt rangeInt2)
        {
            return rangeInt1.Begin != rangeInt2.Begin || rangeInt1.Length != rangeInt2.Length;
        }

        public static implicit operator UnityEngine.RangeInt(RangeInt rangeInt)
        {
            return new UnityEngine.RangeInt(rangeInt.Begin, rangeInt.Length);
        }

        public static implicit operator RangeInt(UnityEngine.RangeInt rangeInt)
        {
            // UnityEngine.RangeInt's start and length map to Begin and Length.
            return new RangeInt(rangeInt.start, rangeInt.length);
        }

        bool IEquatable<RangeInt>.Equals(RangeInt other)
        {
            return Begin == other.Begin && Length == other.Length;
        }
    }
}
