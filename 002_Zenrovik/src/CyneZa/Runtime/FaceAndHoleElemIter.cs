/*
 * Base enumerator over the loops of one face: first the outer ring starting at the face's entry
 * loop, then the ring of each hole in turn, yielding for every loop the element that a subclass
 * returns from GetCurrentElem. The object is its own enumerator, so GetEnumerator hands back the
 * same instance and two loops over one instance share position. Dispose calls Reset, so a later
 * foreach starts again from the entry loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
	public abstract class FaceAndHoleElemIter : IEnumerable<int>, IEnumerator<int>
	{
		/// <summary>
		/// Editable Meshのデータを格納する参照
		/// </summary>
		protected readonly EdMesh edMesh;
		/// <summary>
		/// 波及する面ID
		/// </summary>
		protected readonly int faceID = -1;
		protected abstract int GetCurrentElem();
		protected int currentLoopID = -1;
		protected int holeID = -1;

		public FaceAndHoleElemIter(EdMesh inEdMesh, int inFaceID)
		{
			edMesh = inEdMesh;
			faceID = inFaceID;
		}

		/// <summary>
		/// Three states: currentLoopID -1 means not started; holeID -1 means walking the outer
		/// ring; otherwise walking the ring of holeID.
		/// </summary>
		public bool MoveNext()
		{
			// currentを内部で更新し、Current呼び出しはいくらでも呼び出せる
			if (currentLoopID == -1)
			{
				currentLoopID = edMesh.FacePool.GetEntryLoopID(faceID);
				holeID = -1;
				// A first loop that belongs to another face is logged and ends the iteration.
				if (edMesh.LoopPool.GetFaceID(currentLoopID) != faceID)
				{
					Debug.LogError(string.Format("Face {0} Loop {1} Loop's FaceID {2}", faceID, currentLoopID, edMesh.LoopPool.GetFaceID(currentLoopID)));
					return false; 
				}
				if (currentLoopID == -1)
				{
					return false;
				}

				return true;
			}
			else if (holeID == -1)
			{
				currentLoopID = edMesh.LoopPool.GetLoopNextID(currentLoopID);
				// Stepping onto a loop of another face ends the iteration.
				if (edMesh.LoopPool.GetFaceID(currentLoopID) != faceID)
				{
					return false;
				}               
				// Coming back to the entry loop means the outer ring is done; anything else is a
				// new loop to yield.
				if (currentLoopID != edMesh.FacePool.GetEntryLoopID(faceID))
				{
					return true;
				}

				// holeに移行
				holeID = edMesh.FacePool.GetEntryHoleID(faceID);
				if (holeID == -1)
				{
					return false;
				}
				currentLoopID = edMesh.FaceHolePool.GetEntryLoopID(holeID);
				return true;
			}
			else
			{
				currentLoopID = edMesh.LoopPool.GetLoopNextID(currentLoopID);
				// Inside a hole, loops are checked by hole ID rather than face ID.
				if (edMesh.LoopPool.GetFaceHoleID(currentLoopID) != holeID) 
				{
					return false;
				}
				if (currentLoopID != edMesh.FaceHolePool.GetEntryLoopID(holeID))
				{
					return true;
				}

				// 次のholeに移行
				holeID = edMesh.FaceHolePool.GetNextHoleID(holeID);
				if (holeID == -1)
				{
					return false;
				}
				currentLoopID = edMesh.FaceHolePool.GetEntryLoopID(holeID);
				return true;
			}
		}

		public void Reset()
		{
			// Only currentLoopID is cleared; MoveNext sets holeID back to -1 when it starts again.
			currentLoopID = -1;
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this;
		}

		public IEnumerator<int> GetEnumerator()
		{
			return this;
		}
		void IDisposable.Dispose()
		{
			Reset();
		}
		public int Current
		{
			get
			{
				// Computed on each read from currentLoopID; meaningful only after MoveNext
				// returned true.
				return GetCurrentElem();
			}
		}
		object IEnumerator.Current
		{
			get
			{
				return GetCurrentElem();
			}
		}
	}
}
