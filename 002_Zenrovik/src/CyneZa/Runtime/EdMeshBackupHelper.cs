/*
 * Wraps a partial mesh backup and, for a set of faces, gathers the IDs of the loops bounding them,
 * including the loops of their holes, together with every face found on those loops' edges. For
 * each face the outer loops come first, then each hole's loops in iterator order. The loop IDs go
 * into a list in visit order, while the touching faces are merged into one set shared across all
 * input faces.
 */
using System.Collections.Generic;

namespace Zenrovik.CyneZa.Runtime
{
	public struct EdMeshBackupHelper
	{
		private readonly EdMeshPartialBackup edMeshBackup;

		public EdMeshPartialBackup GetEdMeshBackup()
		{
			return edMeshBackup;
		}

		public EdMeshBackupHelper(EdMeshPartialBackup inEdMesh)
		{
			edMeshBackup = inEdMesh;
		}

		public void FindAllLoops(int[] collectFaceIDs, out HashSet<int> faceUpdateList, out List<int> loopsList)
		{
			// Four loops per face is only a starting capacity and the list grows past it. Loop IDs
			// are not deduplicated, so a face listed twice yields its loops twice.
			loopsList = new List<int>(collectFaceIDs.Length * 4);
			faceUpdateList = new HashSet<int>();
			foreach (int faceID in collectFaceIDs)
			{
				using (IEnumerator<int> enumerator = new FaceLoopBackupIter(GetEdMeshBackup(), faceID, false).GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						int loopID = enumerator.Current;
						EdLoopBackupHelper edLoopBackupHelper = new EdLoopBackupHelper(GetEdMeshBackup(), loopID);
						EdEdgeBackupHelper edEdgeBackupHelper = new EdEdgeBackupHelper(GetEdMeshBackup(), edLoopBackupHelper.EdgeID);
						loopsList.Add(loopID);
						// The set is passed by ref and shared across every face and loop, so a
						// face reached through several edges is recorded once.
						edEdgeBackupHelper.JoinAllFaceIDs(ref faceUpdateList);
					}
				}
				using (IEnumerator<int> enumerator = new FaceHoleInFaceBackupIter(GetEdMeshBackup(), faceID).GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						int faceHoleID = enumerator.Current;
						using (IEnumerator<int> enumerator2 = new FaceHoleLoopBackupIter(GetEdMeshBackup(), faceHoleID).GetEnumerator())
						{
							while (enumerator2.MoveNext())
							{
								int holeLoopID = enumerator2.Current;
								EdLoopBackupHelper edLoopBackupHelper2 = new EdLoopBackupHelper(GetEdMeshBackup(), holeLoopID);
								EdEdgeBackupHelper edEdgeBackupHelper2 = new EdEdgeBackupHelper(GetEdMeshBackup(), edLoopBackupHelper2.EdgeID);
								loopsList.Add(holeLoopID);
								edEdgeBackupHelper2.JoinAllFaceIDs(ref faceUpdateList);
							}
						}
					}
				}
			}
		}
	}
}
