/*
 * Walks an edge loop outward from an initial edge, one edge per StepNext, using one of three
 * modes. If the edge borders exactly two faces and the larger has five or more vertices, the walk
 * steps around that hub face's loops. Otherwise a border edge follows neighbouring border edges
 * around the last vertex, and an inner edge follows EdMeshUtility.FindNextLoopEdge while each
 * vertex passed has exactly four edges. The walk starts from the V0 side; when it is blocked, it
 * restarts once from the initial edge toward V1, unless the blocking vertex already is V1.
 */
using Debug = UnityEngine.Debug;

namespace Zenrovik.CyneZa.Runtime
{
	public class EdgeLoopTracker : UMXTracker
	{
		/// <summary>
		/// 0 while walking from the V0 side; 1 for the reversed pass from V1 and for hub mode,
		/// which never reverses.
		/// </summary>
		byte stepDir;
		/// <summary>
		/// The vertex the walk is leaving from, shared by the current edge and the next one.
		/// </summary>
		int lastVID = -1;
		readonly int hubFaceID = -1;
		
		public EdgeLoopTracker(EdMesh inEdMesh, int inEdgeID)
			: base(inEdMesh, inEdgeID)
		{
			lastVID = edMesh.EdgePool.GetV0ID(initElemID);

			EdEdgeHelper edge = new EdEdgeHelper(edMesh, initElemID);
			// Only edges with exactly two faces can have a hub face, which is why faceIDs holds
			// two entries.
			if (edge.CountConnectedFaces() == 2)
			{
				int[] faceIDs = new int[2];

				int i = 0;
				foreach (int faceID in new RadialFaceIter(edMesh, initElemID))
				{
					faceIDs[i++] = faceID;
				}
				
				EdFaceHelper[] efh = new[] {new EdFaceHelper(edMesh, faceIDs[0]), new EdFaceHelper(edMesh, faceIDs[1])};
				// Prefers the face with more vertices: 6 and 5 picks the first, 4 and 5 picks the
				// second, a tie of 5 and 5 picks the first, and 4 and 4 leaves hubFaceID at -1.
				if (efh[0].VertexNum >= efh[1].VertexNum && efh[0].VertexNum >= 5)
				{
					hubFaceID = efh[0].GetID();
					stepDir = 1;
				}
				else if (efh[1].VertexNum >= 5)
				{
					hubFaceID = efh[1].GetID();
					stepDir = 1;
				}
			}
		}

		protected override bool StepNext()
		{

			EdEdgeHelper initEdge = new EdEdgeHelper(edMesh, initElemID);
			if (hubFaceID != -1)
			{
				EdFaceHelper hubFace = new EdFaceHelper(edMesh, hubFaceID);
				int loopID = hubFace.FindLoopByEdgeID(Current);
				// In hub mode the next edge belongs to the next loop around the hub face, and
				// lastVID is not advanced.
				Current = edMesh.LoopPool.GetEdgeID(edMesh.LoopPool.GetLoopNextID(loopID));
			}
			else if (initEdge.IsBorder())
			{
				EdEdgeHelper currEdge = new EdEdgeHelper(edMesh, Current);
				int currFaceID = edMesh.LoopPool.GetFaceID(currEdge.LoopID);
				// Turns around lastVID looking for another border edge whose loop lies on a
				// different face from the current edge's loop.
				foreach (int edgeID in new DiskEdgeIter(edMesh, lastVID))
				{
					if (Current == edgeID)
						continue;

					EdEdgeHelper skipEdge = new EdEdgeHelper(edMesh, edgeID);
					if (skipEdge.IsBorder() && edMesh.LoopPool.GetFaceID(skipEdge.LoopID)!= currFaceID)
					{
						Current = edgeID;
						break;
					}	
				}
			}
			else
			{
				Current = EdMeshUtility.FindNextLoopEdge(edMesh, Current, lastVID);
			}

			// Holds the vertex passed on this step, used for the four-edge test and the closure
			// check.
			int vertexID = lastVID;
			if (Current != -1)
			{
				if (hubFaceID == -1)
				{
					EdEdgeHelper edge = new EdEdgeHelper(edMesh, Current);
					lastVID = edge.GetAnotherVID(lastVID);
				}
			}

			if (stepDir == 0)
			{
				if (CanStepNext(vertexID))
				{
					return true;
				}
				else
				{
					// Blocked at the initial edge's V1 means the walk already came all the way
					// round, so it stops instead of retracing the loop from the other side.
					if (edMesh.EdgePool.GetV1ID(initElemID) == vertexID)
					{
						return false;
					}

					// Restarts from the initial edge with lastVID set to V1 and lets MoveNext take
					// the first step the other way.
					stepDir = 1;
					Current = initElemID;
					lastVID = edMesh.EdgePool.GetV1ID(initElemID);
					return MoveNext();
				}
			}
			else
			{
				return CanStepNext(vertexID);
			}
		}

		/// <summary>
		/// Stops in hub mode when back at the initial edge; on a border at a dead end or back at
		/// the start; and inside the mesh also when the vertex just passed does not have exactly
		/// four edges.
		/// </summary>
		bool CanStepNext(int inLastVID)
		{
			EdEdgeHelper initEdge = new EdEdgeHelper(edMesh, initElemID);
			if (hubFaceID != -1)
			{
				return Current != initElemID;
			}
			else if (initEdge.IsBorder())
			{
				return Current != -1 && initElemID != Current;
			}
			else
			{
				EdVertexHelper lastVertex = new EdVertexHelper(edMesh, inLastVID);
				return Current != -1 && initElemID != Current && lastVertex.CountConnectedEdges() == 4;
			}
		}
	}
}
