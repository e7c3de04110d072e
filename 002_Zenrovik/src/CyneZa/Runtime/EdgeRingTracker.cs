/*
 * Walks an edge ring. From the start edge it repeatedly crosses the next four-sided face to the
 * edge opposite the current one, first through the start edge's own face. When that direction
 * stops, it walks back out from the start edge through another face.
 */
namespace Zenrovik.CyneZa.Runtime
{
	public class EdgeRingTracker : UMXTracker
	{
		private byte	stepDir = 0;
		/// <summary>
		/// Face of the start edge's loop; the first direction enters it, and the second direction
		/// avoids it.
		/// </summary>
		private readonly int	initFaceID = -1;
		private int	currentFaceID = -1;
		private int	prevFaceID = -1;

		public EdgeRingTracker(EdMesh inEdMesh, int inEdgeID) : base(inEdMesh, inEdgeID)
		{
			initFaceID = edMesh.LoopPool.GetFaceID(edMesh.EdgePool.GetLoopID(inEdgeID));
		}

		protected override bool StepNext()
		{
			// Holds the face from before this step, so a step that finds no new face is recognised
			// below.
			int faceIDBeforeStep = currentFaceID;
			if(currentFaceID == -1)
			{
				if(stepDir == 0)
				{
					prevFaceID = currentFaceID;
					currentFaceID = initFaceID;
				}
				else
				{
					using (var itr = new RadialFaceIter(edMesh, Current).GetEnumerator())
					{
						while (itr.MoveNext())
						{
							var findFaceID = itr.Current;
							if(findFaceID != initFaceID && findFaceID != prevFaceID)
							{
								prevFaceID = currentFaceID;
								currentFaceID = findFaceID;
								break;
							}
						}
					}
				}
			}
			else
			{
				using (var itr = new RadialFaceIter(edMesh, Current).GetEnumerator())
				{
					while (itr.MoveNext())
					{
						var findFaceID = itr.Current;
						if(currentFaceID != findFaceID && findFaceID != prevFaceID)
						{
							prevFaceID = currentFaceID;
							currentFaceID = findFaceID;
							break;
						}
					}
				}
			}

			if(currentFaceID != -1)
			{
				EdFaceHelper face = new EdFaceHelper(edMesh, currentFaceID);
				// if target face is 4-gon.
				if(faceIDBeforeStep != currentFaceID && face.VertexNum == 4)
				{
					Current = face.FindOppositeEdge(Current);
					// Reaching the start edge again means the ring is closed, so the walk ends
					// without trying the second direction.
					if(Current != initElemID)
						return true;
				}
				else if(stepDir == 0)
				{
					// A non-quad face or a boundary ends the first direction; the walk restarts
					// from the start edge with no current face and steps once more in the second
					// direction.
					stepDir = 1;
					Current = initElemID;
					currentFaceID = -1; // reset
					return StepNext();
				}
			}

			return false;
		}
	}
}
