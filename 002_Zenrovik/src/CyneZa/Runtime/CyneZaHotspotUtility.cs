/*
 * Picks random hotspot rotations with a small linear congruential generator kept in one static
 * seed. The seed starts at zero and is never reseeded, so every run produces the same sequence.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime {
	public static class CyneZaHotspotUtility {
		private static long seed;

		private const long multiplier = 1664525;
		private const long increment = 1013904223;
		private const long modulus = 4294967296;

		public static int RandomRange(int min, int max) {
			if (max < min) {
				int tmp = max;
				max = min;
				min = tmp;
			} else if (max == min) {
				return min;
			}

			// The modulus is 2^32, so the seed stays in [0, 2^32) and the result falls in [min,
			// max). For example, from seed 0 the next seed is 1013904223, and RandomRange(0, 4)
			// returns 0.
			seed = (multiplier * seed + increment) % modulus;
			return (int)(seed * (max - min) / modulus + min);
		}

		public static float GetRoationAngle(IHotspotFilterRule.Rotation rotaion) {
			int index = 0;
			float[] angle = new float[4];
			if ((rotaion & IHotspotFilterRule.Rotation.Up) == IHotspotFilterRule.Rotation.Up) {
				angle[index] = 0f; index++;
			}
			if ((rotaion & IHotspotFilterRule.Rotation.Down) == IHotspotFilterRule.Rotation.Down) {
				angle[index] = Mathf.PI; index++;
			}
			if ((rotaion & IHotspotFilterRule.Rotation.Right) == IHotspotFilterRule.Rotation.Right) {
				angle[index] = Mathf.PI * 0.5f; index++;
			}
			if ((rotaion & IHotspotFilterRule.Rotation.Left) == IHotspotFilterRule.Rotation.Left) {
				angle[index] = Mathf.PI * 1.5f; index++;
			}
			// Set flags fill angle in the order Up, Down, Right, Left, and one of the filled
			// entries is chosen at random. With no flags set, the angle is 0.
			return index > 0 ? angle[CyneZaHotspotUtility.RandomRange(0, index)] : 0f;
		}
	}
}
