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
			loopsList = new List<int>(collectFaceIDs.Length * 4);
			faceUpdateList = new HashSet<int>();
			foreach (int num in collectFaceIDs)
			{
				using (IEnumerator<int> enumerator = new FaceLoopBackupIter(GetEdMeshBackup(), num, false).GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						int current = enumerator.Current;
						EdLoopBackupHelper edLoopBackupHelper = new EdLoopBackupHelper(GetEdMeshBackup(), current);
						EdEdgeBackupHelper edEdgeBackupHelper = new EdEdgeBackupHelper(GetEdMeshBackup(), edLoopBackupHelper.EdgeID);
						loopsList.Add(current);
						edEdgeBackupHelper.JoinAllFaceIDs(ref faceUpdateList);
					}
				}
				using (IEnumerator<int> enumerator = new FaceHoleInFaceBackupIter(GetEdMeshBackup(), num).GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						int current2 = enumerator.Current;
						using (IEnumerator<int> enumerator2 = new FaceHoleLoopBackupIter(GetEdMeshBackup(), current2).GetEnumerator())
						{
							while (enumerator2.MoveNext())
							{
								int current3 = enumerator2.Current;
								EdLoopBackupHelper edLoopBackupHelper2 = new EdLoopBackupHelper(GetEdMeshBackup(), current3);
								EdEdgeBackupHelper edEdgeBackupHelper2 = new EdEdgeBackupHelper(GetEdMeshBackup(), edLoopBackupHelper2.EdgeID);
								loopsList.Add(current3);
								edEdgeBackupHelper2.JoinAllFaceIDs(ref faceUpdateList);
							}
						}
					}
				}
			}
		}
	}
}
