/*
 * Pairs an edge ID with an EdgeFlag, and can renumber the edge after elements have been removed.
 */
using MessagePack;
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime {
	[Serializable]
	public struct EdEdgeFlag {
		[SerializeField]
		public int edgeID;
		[SerializeField]
		public EdgeFlag edgeFlag;

		public int linkedElementID {
			get { return edgeID; }
		}

		/// <summary>
		/// Subtracts the eBuffer entry for the old ID; for example, edgeID 7 with eBuffer[7] = 2
		/// becomes 5. An edgeID of -1 means no edge and is left alone.
		/// </summary>
		internal void ApplyOffset(EdElemDeadOffsetBuffers offsetBuffers) {
			if (edgeID != -1) {
				edgeID -= offsetBuffers.eBuffer[edgeID];
			}
		}
	}
}
