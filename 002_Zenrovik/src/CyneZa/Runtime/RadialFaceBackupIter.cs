/*
 * Enumerates the face IDs around an edge in an EdMeshPartialBackup by following the radial loop
 * cycle that starts at the edge's first loop. The object is its own enumerator, so the cursor
 * currentLoopID is shared and two enumerations cannot run at once. Dispose, which foreach calls,
 * resets the cursor for the next enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zenrovik.CyneZa.Runtime
{
	public class RadialFaceBackupIter : IEnumerable<int>, IEnumerator<int>
	{
		public static void GetRadialFaces(EdMeshPartialBackup edMesh, int edgeID, List<int> edgeRadialFaces)
		{
			int loopID = edMesh.EdgeGetLoopID(edgeID);
			if (loopID == -1)
				return;

			// Caps the walk, so a radial cycle that never returns to the first loop cannot run
			// forever.
			int kIterationLimit = 1000;
			for (int loopIter = 0; loopIter < kIterationLimit; ++loopIter)
			{

				loopID = edMesh.LoopGetRadialNextID(loopID);
				if (loopID == edMesh.EdgeGetLoopID(edgeID))
					break;

				edgeRadialFaces.Add(edMesh.LoopGetFaceID(loopID));
			}
		}

		protected readonly EdMeshPartialBackup edMesh;
		protected readonly int edgeID = -1;
		protected int currentLoopID = -1;

		public RadialFaceBackupIter(EdMeshPartialBackup inEdMesh, int inEdgeID)
		{
			edMesh = inEdMesh;
			edgeID = inEdgeID;
		}

		public bool MoveNext()
		{
			// -1 marks "not started"; an edge with no loop yields nothing.
			if (currentLoopID == -1)
			{
				currentLoopID = edMesh.EdgeGetLoopID(edgeID);
				return currentLoopID != -1;
			}
			else
			{
				currentLoopID = edMesh.LoopGetRadialNextID(currentLoopID);
				// Stops on returning to the edge's first loop, so each loop in the cycle is
				// yielded once.
				return currentLoopID != edMesh.EdgeGetLoopID(edgeID);
			}
		}

		public void Reset()
		{
			currentLoopID = -1;
		}

		System.Collections.IEnumerator IEnumerable.GetEnumerator()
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
			get { return edMesh.LoopGetFaceID(currentLoopID); }
		}


		object IEnumerator.Current
		{
			get { return edMesh.LoopGetFaceID(currentLoopID); }
		}

	}
}
