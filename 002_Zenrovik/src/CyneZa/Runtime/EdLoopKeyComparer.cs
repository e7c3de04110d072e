/*
 * Treats two loop keys as equal when both uvID and normalLoopID match.
 */
using MessagePack;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime {
	public class EdLoopKeyComparer : IEqualityComparer<EdLoopKey> {
		public bool Equals(EdLoopKey a, EdLoopKey b) {
			return a.uvID == b.uvID && a.normalLoopID == b.normalLoopID;
		}

		/// <summary>
		/// The two hashes are combined with a bitwise AND, so keys that are equal under Equals
		/// always get the same hash.
		/// </summary>
		public int GetHashCode(EdLoopKey edgeKey) {
			return edgeKey.uvID.GetHashCode() & edgeKey.normalLoopID.GetHashCode();
		}
	}
}
