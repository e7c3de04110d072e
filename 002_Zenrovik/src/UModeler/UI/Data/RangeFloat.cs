/*
 * Immutable float range stored as a start and a length, with End precomputed; equality and hashing
 * use only Start and Length.
 */
using System;

namespace Zenrovik.UModeler.UI.Data {
	public struct RangeFloat : IEquatable<RangeFloat> {
		/// <summary>
		/// Default value, with Start, Length and End all zero.
		/// </summary>
		static public readonly RangeFloat Empty = new RangeFloat();

		public RangeFloat(float start, float length) {
			// Example: new RangeFloat(2, 3) gives Start 2, Length 3 and End 5.
			this.End = start + length;
			this.Start = start;
			this.Length = length;
		}

		public override bool Equals(object obj) {
			if(obj is RangeFloat other) {
				return Start == other.Start && Length == other.Length;
			}

			// A value that is not a RangeFloat is compared with the default value-type equality,
			// which is false for a different type.
			return base.Equals(obj);
		}

		public override int GetHashCode() {
			return this.Start.GetHashCode() ^ Length.GetHashCode();
		}

		public override string ToString() {
			return string.Format("{0}, {1}", this.Start, this.Length);
		}

		public float Start { get; }
		public float Length { get; }
		public float End { get; }

		public static bool operator == (RangeFloat rangeFloat1, RangeFloat rangeFloat2) {
			return rangeFloat1.Start == rangeFloat2.Start && rangeFloat1.Length == rangeFloat2.Length;
		}

		public static bool operator != (RangeFloat rangeFloat1, RangeFloat rangeFloat2) {
			return rangeFloat1.Start != rangeFloat2.Start || rangeFloat1.Length != rangeFloat2.Length;
		}

		bool IEquatable<RangeFloat>.Equals(RangeFloat other) {
			return Start == other.Start && Length == other.Length;
		}
	}
}
