/*
 * Walks the loops of one face in a partial mesh backup and yields each loop's edge ID. It starts
 * at the face's entry loop and follows next or previous links. The walk ends on returning to the
 * entry loop or on reaching a loop owned by another face. The object is its own enumerator, so
 * each instance supports only one pass at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime {
	public class FaceEdgeBackupIter : IEnumerable<int>, IEnumerator<int> {

		protected readonly EdMeshPartialBackup edMesh;
		readonly bool reverseBackupIter;

		protected readonly int faceID = -1;
		protected int currentLoopID = -1;

		public FaceEdgeBackupIter(EdMeshPartialBackup inEdMesh, int inFaceID, bool inReverseBackupIter = false) {
			edMesh = inEdMesh;
			faceID = inFaceID;
			reverseBackupIter = inReverseBackupIter;
		}

		/// <summary>
		/// The first call jumps to the entry loop and fails, with an error log, if that loop claims
		/// a different face. Later calls step forward or backward and stop when the cycle closes.
		/// </summary>
		public bool MoveNext() {
			if (currentLoopID == -1) {
				currentLoopID = edMesh.FaceGetEntryLoopID(faceID);
				int _faceID = edMesh.LoopGetFaceID(currentLoopID);
				if (edMesh.LoopGetFaceID(currentLoopID) != faceID) {
					Debug.LogError($"Face {faceID} Loop {currentLoopID} Loop's FaceID {_faceID}");
					return false;
				}
				return currentLoopID != -1;
			} else {
				currentLoopID = reverseBackupIter ? edMesh.LoopGetLoopPrevID(currentLoopID) : edMesh.LoopGetLoopNextID(currentLoopID);
				if (edMesh.LoopGetFaceID(currentLoopID) != faceID) {
					return false;
				}
				return currentLoopID != edMesh.FaceGetEntryLoopID(faceID);
			}
		}

		public void Reset() {
			currentLoopID = -1;
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return this;
		}

		public IEnumerator<int> GetEnumerator() {
			return this;
		}

		/// <summary>
		/// Resetting here means a foreach over the same instance starts again from the entry loop.
		/// </summary>
		void IDisposable.Dispose() {
			Reset();
		}
		public int Current {
			get { return GetCurrentElem(); }
		}

		/// <summary>
		/// Maps the current loop to its edge, so the sequence is edges, not loops.
		/// </summary>
		protected int GetCurrentElem() {
			return edMesh.LoopGetEdgeID(currentLoopID);
		}

		object IEnumerator.Current {
			get { return GetCurrentElem(); }
		}

	}
}
