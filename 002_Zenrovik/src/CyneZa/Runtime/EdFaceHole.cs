/*
 * Links one hole of a face to its entry loop and to its neighbouring holes in a doubly linked hole
 * list, using -1 for a missing link.
 */
using MessagePack;
using System;
using System.Runtime.CompilerServices;

namespace Zenrovik.CyneZa.Runtime {
	[Serializable]
	public struct EdFaceHole {
		public int face;
		public int entryLoop;
		public int nextHole;
		public int prevHole;

		public override string ToString() {
			return string.Format("f {0}, {1}, {2}, {3}", face, entryLoop, nextHole, prevHole);
		}

		/// <summary>
		/// Each reference is shifted with the buffer for its own element kind (face, loop, hole);
		/// links equal to -1 stay -1.
		/// </summary>
		public void ApplyOffset(EdElemDeadOffsetBuffers offsetBuffers) {
			if (face != -1) {
				face -= offsetBuffers.fBuffer[face];
			}
			if (entryLoop != -1) {
				entryLoop -= offsetBuffers.lBuffer[entryLoop];
			}
			if (nextHole != -1) {
				nextHole -= offsetBuffers.hBuffer[nextHole];
			}
			if (prevHole != -1) {
				prevHole -= offsetBuffers.hBuffer[prevHole];
			}
		}
	}
}
