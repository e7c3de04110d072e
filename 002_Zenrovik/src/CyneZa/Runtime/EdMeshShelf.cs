/*
 * Records one undoable mesh edit on an EdMesh as a series of stages. It keeps a backup of each
 * touched element as it was before the edit, the IDs it created and killed, and a modified record
 * of the state after the edit. UpdateShelf first rolls back the stages from stageClear onward, and
 * Execute then reruns them through the executor, so lowering stageClear with SetShelfStageClear
 * sets how much is redone. The Create and Kill methods back up an element before changing it, skip
 * backups for elements this shelf created, and record each touched element into modified. Undo
 * kills the created elements and restores the backup, while Redo kills the killed elements and
 * restores modified. Static helpers clean vertex-ID lists before faces are built from them.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using MessagePack;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenrovik.CyneZa.Runtime
{
	[Serializable()]
	public class EdMeshShelf : ScriptableObject
	{
		/// <summary>
		/// The order of these values matters, because stage checks compare with &lt;=: a stage at
		/// or after stageClear is rerun and an earlier one is kept. Backup is never tested on its
		/// own, so a stageClear of Backup behaves like KillElement in both StageClear and Execute.
		/// </summary>
		public enum ShelfStage
		{
			Initailize,
			Backup,
			KillElement,
			CreateElement,
			ModifyElement,
			Done,
		}

		/// <summary>
		/// Classifies the edge leaving a vertex against the edge entering it, for ClearNoArea.
		/// Convex is a real turn, Strait keeps the same direction, Reverse folds straight back, and
		/// Stop is a zero-length edge.
		/// </summary>
		private enum LineFlow
		{
			Convex,
			Strait,
			Reverse,
			Stop,
		}
		
		/// <summary>
		/// Holds each changed or killed element as it was before the edit; StageClear and Undo
		/// restore the mesh from it.
		/// </summary>
		public EdMeshBackup backup = new EdMeshBackup();
		/// <summary>
		/// Holds the IDs this shelf killed; Redo kills them again.
		/// </summary>
		public EdMeshIDSet KillIDSet = new EdMeshIDSet();
		/// <summary>
		/// Holds only the elements this shelf newly made; Undo and StageClear kill them, and the
		/// Backup methods skip them because they have no earlier state.
		/// </summary>
		public EdMeshIDSet CreateIDSet = new EdMeshIDSet();
		
		/// <summary>
		/// Holds the touched elements as they are after the edit; Redo restores the mesh from it.
		/// </summary>
		public EdMeshModified modified = new EdMeshModified();

		public EdMesh edMesh;

		/// <summary>
		/// Marks the lowest stage that must be rerun, and Done means nothing is pending. It is
		/// lowered by SetShelfStageClear and reset to Done by Execute.
		/// </summary>
		[SerializeField] private ShelfStage stageClear;
		[SerializeField] private IEdMeshShelfExecutor edMeshShelfExecutor;

		/// <summary>
		/// Marks mesh-cache hints: every hint for the created IDs (true) or the killed IDs (false),
		/// then every hint except normals for the IDs in the modified record.
		/// </summary>
		public void HintUpdate(bool isCreateUpdate)
		{
			if (isCreateUpdate)
			{
				HintUpdate(CreateIDSet, EdBuildHint.All);
			}
			else
			{
				HintUpdate(KillIDSet, EdBuildHint.All);
			}

			HintUpdate(modified.RecordIDSet, EdBuildHint.MeshAll & ~EdBuildHint.Normals);
		}

		/// <summary>
		/// Only loop and face hints are marked; the other two outputs of BuiltHintToElementHint are
		/// discarded.
		/// </summary>
		private void HintUpdate(EdMeshIDSet meshIDSet, EdBuildHint edBuildHint)
		{
			var meshCache = edMesh.MeshCache;

			EdMeshCache.BuiltHintToElementHint(edBuildHint, out var _, out var loopHints, out var _, out var faceHints);
			
			meshCache.MarkHintLoops(meshIDSet.LoopIDSet, loopHints);
			meshCache.MarkHintFaces(meshIDSet.FaceIDSet, faceHints);
		}


		public ShelfStage GetShelfStageClear()
		{
			return stageClear;
		}


		/// <summary>
		/// Can only lower the stage. With stageClear at ModifyElement, a request for KillElement
		/// lowers it, but a later request for ModifyElement leaves KillElement in place, so the
		/// larger rerun wins until Execute resets to Done.
		/// </summary>
		public void SetShelfStageClear(ShelfStage inShelfStage)
		{
			if (inShelfStage < stageClear)
			{
				stageClear = inShelfStage;
			}
		}


		/// <summary>
		/// Unlike SetShelfStageClear, this can raise the stage as well.
		/// </summary>
		public void InitailizeShelfStageClear(ShelfStage inShelfStage)
		{
			stageClear = inShelfStage;
		}


		public void SetEdMesh(EdMesh inEdMesh)
		{
			edMesh = inEdMesh;			
		}


		public void SetExecutor(IEdMeshShelfExecutor inShelfExecutor)
		{
			Debug.Assert(inShelfExecutor != null);
			edMeshShelfExecutor = inShelfExecutor;
		}
		
		
		public EdMesh GetEdMesh()
		{
			return edMesh;	
		}
		
		
		/// <summary>
		/// Drops every recorded set without touching the mesh.
		/// </summary>
		public void Clear()
		{
			backup.Empty();
			CreateIDSet.Clear();
			KillIDSet.Clear();
			modified.Clear();
		}
		
		
		/// <summary>
		/// Reverts the edit in this order: array capacity is recorded into modified, created
		/// elements are killed, then the backup is restored.
		/// </summary>
		public void Undo()
		{
			modified.RecordArrayCapacity(edMesh);
			CreateIDSet.KillElement(edMesh);
			edMesh.Restore(backup);
			// When any ID was created or killed, the topology changed and every build hint is
			// raised; with only modified elements, the mesh hints are enough.
			if (KillIDSet.HasID || CreateIDSet.HasID)
			{
				GetEdMesh().AddHint(EdBuildHint.All);
				GetEdMesh().BuildVersion.RefreshVersion(EdBuildHint.All);
			}
			else
			{
				GetEdMesh().AddHint(EdBuildHint.MeshAll);
				GetEdMesh().BuildVersion.RefreshVersion(EdBuildHint.MeshAll);
			}

			// Recomputes loop positions and UVs across the whole mesh after the restore.
			GetEdMesh().UpdateAllLoopPosNormalUVs(EdBuildHint.Positions | EdBuildHint.UVs);
		}
		
		
		/// <summary>
		/// Reapplies the edit: modified resets the capacity, the IDs in KillIDSet are killed again,
		/// the modified state is restored, and the arrays' last index is reset. The hint choice
		/// mirrors Undo.
		/// </summary>
		public void Redo()
		{
			modified.ResetCapaticy(edMesh);
			KillIDSet.KillElement(edMesh);
			edMesh.Restore(modified);
			edMesh.ResetArrayLastIndex();
			if (KillIDSet.HasID || CreateIDSet.HasID)
			{
				GetEdMesh().AddHint(EdBuildHint.All);
				GetEdMesh().BuildVersion.RefreshVersion(EdBuildHint.All);
			}
			else
			{
				GetEdMesh().AddHint(EdBuildHint.MeshAll);
				GetEdMesh().BuildVersion.RefreshVersion(EdBuildHint.MeshAll);
			}

			GetEdMesh().UpdateAllLoopPosNormalUVs(EdBuildHint.Positions | EdBuildHint.UVs);
		}
		
		
		// Update으로 Shelf이 업데이트 되었을 때, Executor를 사용하여 Shelf을 실행			
		public void UpdateShelf()
		{
			// The rollback must come first: StageClear undoes the stages from stageClear onward,
			// so Execute reruns them on the mesh as it stood before those stages.
			StageClear();
			Execute();
		}


		/// <summary>
		/// Runs each executor stage at or after stageClear, in the order Initialize, KillElement,
		/// CreateElement, ModifyElement. For example, stageClear = ModifyElement runs only
		/// ModifyElement and refreshes modified with MeshAll, while stageClear = KillElement runs
		/// the last three stages and rebuilds the whole record.
		/// </summary>
		public void Execute()
		{
			if (edMeshShelfExecutor != null)
			{
				if (stageClear <= ShelfStage.Initailize)
					edMeshShelfExecutor.InitailizeShelf();
				if (stageClear <= ShelfStage.KillElement)
					edMeshShelfExecutor.KillElement();
				if (stageClear <= ShelfStage.CreateElement)
					edMeshShelfExecutor.CreateElement();
				if (stageClear <= ShelfStage.ModifyElement)
					edMeshShelfExecutor.ModifyElement();

				// 생성만 된 경우 backup이 없으니 backup이 없는 record 만들어준다
				if (stageClear <= ShelfStage.CreateElement)
				{
					// IsShelfOnly picks RecordEndShelf or RecordEnd to close the rebuilt record.
					UpdateRecord(edMeshShelfExecutor.IsShelfOnly);
					GetEdMesh().BuildVersion.RefreshVersion(EdBuildHint.All);
				}
				// modified만 있는 경우는 modified만 갱신해 준다
				else if (stageClear <= ShelfStage.ModifyElement)
				{
					UpdateModified(EdBuildHint.MeshAll);
					GetEdMesh().BuildVersion.RefreshVersion(EdBuildHint.MeshAll);
				}
				HintUpdate(true);
			}
			
			// Reset to Done even when no executor is set, so a later UpdateShelf with no new
			// SetShelfStageClear reruns no stage.
			stageClear = ShelfStage.Done;
		}


		/// <summary>
		/// Rolls back in reverse stage order. Created elements are killed and modified is cleared
		/// first, then the backup is restored over the kill stage. The backup itself is emptied
		/// only when initialization reruns, so at KillElement the first two blocks run and the
		/// backup is kept.
		/// </summary>
		public void StageClear()
		{
			if (stageClear <= ShelfStage.CreateElement)
			{
				modified.Clear();
				CreateIDSet.KillElement(edMesh);
				CreateIDSet.Clear();
			}

			if (stageClear <= ShelfStage.KillElement)
			{
				KillIDSet.Clear();
				edMesh.Restore(backup);
			}
			
			if (stageClear <= ShelfStage.Initailize)
			{
				backup.Empty();	
			}

			HintUpdate(false);
		}
		
		
		// Element Backup		
		public void BackupVertex(int vertexID)
		{
			// Created vertices are skipped because they did not exist before this shelf; Undo
			// removes them through CreateIDSet rather than the backup.
			if(CreateIDSet.VertexIDSet.Contains(vertexID) == false )
				backup.SaveVertex(vertexID, edMesh);
		}
		
		
		/// <summary>
		/// Applies the BackupVertex rule to each ID in the list.
		/// </summary>
		public void BackupVertices(List<int> vertexIDs)
		{
			foreach (var vertexID in vertexIDs)
			{
				if(CreateIDSet.VertexIDSet.Contains(vertexID) == false )
					backup.SaveVertex(vertexID, edMesh);
			}
		}
		
		
		/// <summary>
		/// Uses the same created-ID guard, but saves through SaveVertexPreCheck.
		/// </summary>
		public void BackupVertexPreCheck(int vertexID)
		{
			if(CreateIDSet.VertexIDSet.Contains(vertexID) == false )
				backup.SaveVertexPreCheck(vertexID, edMesh);
		}
		
		
		/// <summary>
		/// The loop, edge, face, hole and UV backups use the same rule against their own created-ID
		/// set.
		/// </summary>
		public void BackupLoop(int loopID)
		{
			if(CreateIDSet.LoopIDSet.Contains(loopID) == false )
				backup.SaveLoop(loopID, edMesh);
		}


		public void BackupEdge(int edgeID)
		{
			if(CreateIDSet.EdgeIDSet.Contains(edgeID) == false )
				backup.SaveEdge(edgeID, edMesh);
		}


		public void BackupFace(int inFaceID)
		{
			if( CreateIDSet.FaceIDSet.Contains(inFaceID) == false )
				backup.SaveFace(inFaceID, edMesh);
		}


		public void BackupFaceHole(int inFaceHoleID)
		{
			if (CreateIDSet.FaceHoleIDSet.Contains(inFaceHoleID) == false)
				backup.SaveFaceHole(inFaceHoleID, edMesh);
		}
		
		
		public void BackupUV(int inUVID)
		{
			if (CreateIDSet.UVIDSet.Contains(inUVID) == false)
				backup.SaveUV(inUVID, edMesh);
		}
		
		
		// Element Backup 중 데이터 얻기
		public Vector3 GetBackupVertexPos(int vertexID)
		{
			// Returns the saved pre-edit position when the vertex was backed up, and otherwise the
			// current pool value; the other GetBackup methods follow the same pattern.
			if (backup.ContainVertex( vertexID ))
				return backup.GetVertexPos( vertexID );
			return GetEdMesh().VertexPool.GetPos(vertexID);
		}


		public Vector2 GetBackupUVPos(int uvID)
		{
			if (backup.ContainUV( uvID ))
				return backup.GetUVPos( uvID );
			return GetEdMesh().UVPool.GetUV(uvID);
		}


		public EdLoop GetBackupLoop(int loopID)
		{
			if (backup.ContainLoop( loopID ))
				return backup.GetLoop( loopID );
			return GetEdMesh().LoopPool.Get(loopID);
		}


		public EdFace GetBackupFace(int faceID)
		{
			if (backup.ContainFace( faceID ))
				return backup.GetFace( faceID );
			return GetEdMesh().FacePool.Get(faceID);
		}
		

		public BoneWeight GetBackupBoneWeight(int inVertexID)
		{
			// Bone weight is read from the same vertex backup entry as the position.
			if (backup.ContainVertex( inVertexID ))
				return backup.GetVertexBoneWeight( inVertexID );
			return GetEdMesh().VertexPool.GetBoneWeight(inVertexID);
		}
		
		
		// Element 생성
		public int CreateVertex(Vector3 inVertexPos)
		{
			// The new vertex joins CreateIDSet so Undo kills it, and it is recorded so Redo
			// restores it.
			var vid = edMesh.CreateVertex(inVertexPos);
			CreateIDSet.VertexIDSet.Add(vid);
			RecordVertex(vid);
			return vid;
		}
		
		
		public int[] CreateVertices(IEnumerable<Vector3> inVertexPoses)
		{
			// Count() enumerates the sequence once and foreach enumerates it again, so the
			// sequence must yield the same items on both passes.
			var vertexIDs = new int[inVertexPoses.Count()];
			int index = 0;
			foreach (var pos in inVertexPoses)
			{
				vertexIDs[index] = CreateVertex(pos);
				++index;
			}
			return vertexIDs;
		}
		
		
		public int[] CreateVertices(int inVerticeCount)
		{
			var vertexIDs = new int[inVerticeCount];
			for (int i = 0; i < inVerticeCount; i++)
			{
				// Each created vertex starts at Vector3.zero.
				vertexIDs[i] = CreateVertex(Vector3.zero);
			}
			return vertexIDs;
		}


		public int CreateUV(Vector2 inUVPos, int inVertexID)
		{
			// The UV is created with vertex -1 and then linked through the pool; both the UV and
			// the vertex it now points to are recorded.
			var uvID = edMesh.CreateUV(inUVPos, -1);
			CreateIDSet.UVIDSet.Add(uvID);
			edMesh.UVPool.SetVertexID(uvID, inVertexID);
			RecordUV(uvID);
			RecordVertex(inVertexID);
			return uvID;
		}


		public int CreateUV(Vector2 inUVPos)
		{
			var uvID = edMesh.CreateUV(inUVPos, -1);
			CreateIDSet.UVIDSet.Add(uvID);
			// This overload leaves the UV unlinked, with vertex -1.
			edMesh.UVPool.SetVertexID(uvID, -1);
			RecordUV(uvID);
			return uvID;
		}

		
		public int[] CreateUVs(IEnumerable<Vector2> inUVIDs, IEnumerable<int> inVertexIDs)
		{
			var uvIDs = new int[inUVIDs.Count()];
			int index = 0;
			foreach(var uv in inUVIDs)
			{
				// inVertexIDs is read by position, so it needs at least as many items as inUVIDs.
				uvIDs[index] = CreateUV(inUVIDs.ElementAt(index), inVertexIDs.ElementAt(index));
				++index;
			}
			return uvIDs;
		}
		
		
		public int[] CreateUVs(int inUVCount)
		{
			var uvIDs = new int[inUVCount];
			for (int i = 0; i < inUVCount; i++)
			{
				uvIDs[i] = CreateUV(Vector2.zero);
			}
			return uvIDs;
		}


		public int CreateEdge(int inVertexID0, int inVertexID1, int reservedEdgeID = -1)
		{
			// createEdge is false when the mesh returns an existing edge. Only new edges join
			// CreateIDSet, so Undo does not kill a pre-existing edge, but the edge and both
			// endpoints are recorded either way.
			var edgeID = edMesh.CreateEdge(inVertexID0, inVertexID1, reservedEdgeID, out bool createEdge);
			if (createEdge)
			{
				CreateIDSet.EdgeIDSet.Add(edgeID);
			}
			RecordEdge(edgeID);
			RecordVertex(inVertexID0);
			RecordVertex(inVertexID1);
			return edgeID;
		}


		public int[] CreateEdges(IEnumerable<int> inVertexIDs)
		{
			// IDs are consumed in pairs, with an even count expected: {a,b,c,d} gives the edges
			// a-b and c-d.
			var edgeIDs = new int[inVertexIDs.Count() / 2];
			for (int i = 0; i < inVertexIDs.Count(); i += 2)
			{
				edgeIDs[i / 2] = CreateEdge(inVertexIDs.ElementAt(i), inVertexIDs.ElementAt(i + 1));
			}
			return edgeIDs;
		}


		public int CreateHoleInFace(int inFaceID, IEnumerable<int> inVertexIDs, IEnumerable<int> inUVIDs = null, int reservedFaceHoleID = -1)
		{
			Debug.Assert(inFaceID != -1);
			// Face 정보 얻기
			List<int> resVertexID = new List<int>();
			List<int> resEdgeIDs = new List<int>();
			ReservedEdgeLoopIDs reservedEdgeLoopIDs = new ReservedEdgeLoopIDs();
			

			// Face와 FaceHole 생성
			var faceHoleID = edMesh.CreateFaceHole(inVertexIDs.ToArray(), inUVIDs?.ToArray(), reservedFaceHoleID, inFaceID, reservedEdgeLoopIDs, out resEdgeIDs, out var resLoopIDs);
			CreateIDSet.FaceHoleIDSet.Add(faceHoleID);
			CreateIDSet.EdgeIDSet.UnionWith(resEdgeIDs);
			foreach (var loopID in new FaceHoleLoopIter(edMesh, faceHoleID))
			{
				CreateIDSet.LoopIDSet.Add(loopID);
				RecordLoop(loopID);
				RecordEdge(GetEdMesh().LoopPool.GetEdgeID(loopID));
			}
			RecordVertices(inVertexIDs);
			RecordHoleInFace(faceHoleID);
			RecordFace(inFaceID);
			edMesh.MeshCache.MarkHintFace(inFaceID, EdFaceHint.All);
			return faceHoleID;
		}


		public int CreateFace
		(
			IEnumerable<int> inVertexIDs, 
			IEnumerable<int> inUVIDs = null, 
			int inReservedFaceID = -1, 
			IEnumerable<int> inReservedEdgeIDs = null,
			bool hintPlane = false,
			PlaneEx inHintPlane = default)
		{
			// Fewer than three vertices cannot form a face, so -1 is returned and nothing is
			// created or recorded.
			if (inVertexIDs == null || inVertexIDs.Count() < 3)
			{
				return -1;
			}

			// Face 정보 얻기
			var reservedEdgeLoopIDs = new ReservedEdgeLoopIDs();

			// Reserved edge IDs reach the mesh through ReservedEdgeLoopIDs.
			if (inReservedEdgeIDs != null)
				reservedEdgeLoopIDs.edgeIDs = inReservedEdgeIDs.ToArray();

			var faceID = edMesh.CreateFace(inVertexIDs.ToArray(), inUVIDs?.ToArray(), inReservedFaceID, reservedEdgeLoopIDs, out var resEdgeIDs, out var resLoopIDs);
			RecordVertices(inVertexIDs);
			if (inUVIDs != null)
				RecordUVs(inUVIDs);
			RecordFace(faceID);
			
			CreateIDSet.FaceIDSet.Add(faceID);
			CreateIDSet.EdgeIDSet.UnionWith(resEdgeIDs);
			// Each loop of the new face is added to CreateIDSet and recorded along with its edge.
			foreach (var loopID in new FaceLoopIter(GetEdMesh(), faceID))
			{
				CreateIDSet.LoopIDSet.Add(loopID);
				RecordLoop(loopID);
				RecordEdge( GetEdMesh().LoopPool.GetEdgeID(loopID) );
			}
			return faceID;
		}
		
		
		public int[] CreateFaces
		(
			IEnumerable<IEnumerable<int>> inVertexIDses
		)
		{
			var faceIDs = new int[inVertexIDses.Count()];
			int index = 0;
			foreach(var inVertexIDs in inVertexIDses)
			{
				// An entry with fewer than three vertices gives -1 in the returned array.
				faceIDs[index] = CreateFace( inVertexIDs);
				++index;
			}
			return faceIDs;
		}


		public int[] CreateFaces
		(
			List<List<int>> inVertexIDses, 
			List<List<int>> inUVIDses
		)
		{
			var faceIDs = new int[inVertexIDses.Count()];
			for (int i = 0; i < inVertexIDses.Count; i++)
			{
				// UV lists pair with vertex lists by index; a null list or a missing index creates
				// that face without UVs.
				faceIDs[i] = CreateFace( inVertexIDses[i],  inUVIDses != null && i < inUVIDses.Count ? inUVIDses[i] : null);
			}
			return faceIDs;			
		}
		
		
		// Element 제거
		public void KillVertex(int inVertexID)
		{
			// Skips -1 and dead IDs, so a repeated ID in KillVertices is harmless.
			if( inVertexID != -1
				&& edMesh.VertexPool.IsAlive(inVertexID))
			{
				BackupVertex(inVertexID);
				
				EdVertexHelper vertexHelper = new EdVertexHelper(edMesh, inVertexID);
				// A connected vertex is removed by killing each edge in its disk. KillEdge and
				// KillLoop kill a vertex once its last edge is gone, so the direct kill below runs
				// only for a vertex with no edge.
				if (vertexHelper.EdgeID != -1)
				{
					foreach ( var edgeID in new DiskEdgeIter(edMesh, vertexHelper.GetID()))
					{
						if (edgeID != -1 && edMesh.EdgePool.IsAlive(edgeID))
							KillEdge(edgeID);
					}
				}
				else
				{
					KillIDSet.VertexIDSet.Add(inVertexID);
					RecordVertex(inVertexID);
					edMesh.KillVertex(vertexHelper.GetID());
				}
			}
		}
		
		
		public void KillVertices(IEnumerable<int> inVertexIDs)
		{
			foreach (var vertexID in inVertexIDs)
			{
				KillVertex(vertexID);
			}
		}


		public void KillUV(int inUVID)
		{
			// Skips dead UVs; a live UV is backed up before it is marked killed, recorded and
			// removed.
			if(edMesh.UVPool.IsAlive(inUVID))
			{
				BackupUV(inUVID);
				
				KillIDSet.UVIDSet.Add(inUVID);
				RecordUV(inUVID);
				edMesh.KillUV(inUVID);
			}
		}
		
		
		public void KillUVs(IEnumerable<int> inUVIDs)
		{
			foreach (var uvidID in inUVIDs)
			{
				KillUV(uvidID);
			}
		}


		public void KillEdge(int inEdgeID)
		{
			if (inEdgeID != -1
				&& edMesh.EdgePool.IsAlive(inEdgeID))
			{
				//표면과 연결된 엣지의 경우
				BackupEdge(inEdgeID);

				EdEdgeHelper edgeHelper = new EdEdgeHelper(edMesh, inEdgeID);

				// An edge with loops is removed by killing every face around it; KillLoop then
				// kills the edge when it removes that edge's only loop.
				if (edgeHelper.LoopID != -1)
				{	
					//백업 후, Face 지우기
					var lFaceIDs = new List<int>();
					foreach (var faceID in new RadialFaceIter(edMesh, edgeHelper.GetID()))
					{
						if (faceID != -1 && edMesh.FacePool.IsAlive(faceID))
							KillFace(faceID);
					}
				}
				else
				{
					//표면과 연결되지 않은 엣지의 경우
					BackupVertex(edgeHelper.V0ID);
					BackupVertex(edgeHelper.V1ID);
					// A loose edge is unlinked from both endpoint disk cycles first, so an
					// endpoint left with no edge can be killed; endpoints still connected are only
					// recorded.
					edgeHelper.DeleteDiskEdge(edgeHelper.V0ID);
					edgeHelper.DeleteDiskEdge(edgeHelper.V1ID);
					foreach (var vID in new[]{edgeHelper.V0ID, edgeHelper.V1ID})
					{
						// kill vertex
						RecordVertex(vID);
						if (edMesh.VertexPool.GetEdgeID(vID) == -1)
						{
							KillIDSet.VertexIDSet.Add(vID);
							edMesh.KillVertex(vID);
						}
					}
					// kill edge
					KillIDSet.EdgeIDSet.Add(edgeHelper.GetID());
					RecordEdge(edgeHelper.GetID());
					edMesh.KillEdge(edgeHelper.GetID());
				}
			}
		}
		
		
		/// <summary>
		/// Removes the edge but not its endpoints. Faces go through KillOnlyFace, which keeps their
		/// edges, vertices and UVs, and the edge is removed by EdMeshUtility.KillOnlyEdge whether
		/// or not it had faces.
		/// </summary>
		public void KillOnlyEdge(int inEdgeID)
		{
			if (inEdgeID != -1
				&& edMesh.EdgePool.IsAlive(inEdgeID))
			{
				//표면과 연결된 엣지의 경우
				BackupEdge(inEdgeID);
				EdEdgeHelper edgeHelper = new EdEdgeHelper(edMesh, inEdgeID);

				if (edgeHelper.LoopID != -1)
				{	
					//백업 후, Face 지우기
					var faceIDs = EdMeshIter.GetRadialFace(edMesh, edgeHelper.GetID());
					foreach (var faceID in faceIDs)
					{
						if (faceID != -1 && edMesh.FacePool.IsAlive(faceID))
							KillOnlyFace(faceID);
					}
				}
				
				KillIDSet.EdgeIDSet.Add(edgeHelper.GetID());
				RecordEdge(edgeHelper.GetID());
				EdMeshUtility.KillOnlyEdge(edMesh, inEdgeID);
			}
		}
		
		
		public void KillEdges(IEnumerable<int> inEdgeIDs)
		{
			foreach (var edgeID in inEdgeIDs)
			{
				KillEdge(edgeID);
			}
		}
		
		
		public void KillOnlyEdges(IEnumerable<int> inEdgeIDs)
		{
			foreach (var edgeID in inEdgeIDs)
			{
				KillOnlyEdge(edgeID);
			}
		}
		

		/// <summary>
		/// Removes one loop and whatever it leaves unused: the edge if this was its only loop,
		/// endpoints that then have no edge, and UVs that no other loop uses on a channel.
		/// </summary>
		public void KillLoop(int loopID)
		{
			//일단 백업부터
			EdLoopHelper loopHelper = new EdLoopHelper(edMesh, loopID);
			EdEdgeHelper edgeHelper = new EdEdgeHelper(edMesh, loopHelper.EdgeID);
			
			BackupEdge(edgeHelper.GetID());
			BackupLoop(loopHelper.GetID());
			RecordEdge(edgeHelper.GetID());
			
			// A loop whose radial next is itself is the edge's only loop, so the edge is removed
			// with it.
			if (loopHelper.RadialNextID == loopID)
			{
				BackupVertex(edgeHelper.V0ID);
				BackupVertex(edgeHelper.V1ID);
				EdVertexHelper v0 = new EdVertexHelper(edMesh, edgeHelper.V0ID);
				EdVertexHelper v1 = new EdVertexHelper(edMesh, edgeHelper.V1ID);
				edgeHelper.DeleteDiskEdge(edgeHelper.V0ID);
				if (v0.EdgeID == -1)
				{
					KillIDSet.VertexIDSet.Add(v0.GetID());
					edMesh.KillVertex(v0.GetID());
				}
				else
				{
					RecordVertex(v0.GetID());
				}

				edgeHelper.DeleteDiskEdge(edgeHelper.V1ID);
				if (v1.EdgeID == -1)
				{
					KillIDSet.VertexIDSet.Add(v1.GetID());
					edMesh.KillVertex(v1.GetID());
				}
				else
				{
					RecordVertex(v1.GetID());
				}
				KillIDSet.EdgeIDSet.Add(edgeHelper.GetID());
				edMesh.KillEdge(edgeHelper.GetID());
			}
			else
			{
				//loop edge를 찢어줘야 됨
				EdLoopHelper prevLoopHelper = new EdLoopHelper(edMesh, loopHelper.RadialPrevID);
				EdLoopHelper nextLoopHelper = new EdLoopHelper(edMesh, loopHelper.RadialNextID);
				// Unlinks the loop from the radial cycle around its edge, and moves the edge's
				// loop link to the next loop so the edge does not keep pointing at the removed
				// one.
				prevLoopHelper.RadialNextID = loopHelper.RadialNextID;
				nextLoopHelper.RadialPrevID = loopHelper.RadialPrevID;
                
				if (edgeHelper.LoopID == loopID)
				{
					edgeHelper.LoopID = loopHelper.RadialNextID;
				}
			}

			var loopPool = edMesh.LoopPool;
			// Each enabled UV channel is detached. A UV is killed only when CountLoops reports no
			// loop still using it on that channel; otherwise it is recorded.
			for (int i = 0; i < EdLoopPool.MaxMultiUVCount; ++i)
			{
				if (loopPool.GetMultiUVEnabled(i))
				{
					int uvID = loopHelper.GetUVID(i);
					if (uvID != -1)
					{
						EdUVHelper uvHelper = new EdUVHelper(edMesh, uvID);
						
						BackupUV(uvHelper.GetID());
						loopHelper.SetUVID(-1, i);
						if (uvHelper.CountLoops(i) == 0)
						{
							KillIDSet.UVIDSet.Add(uvHelper.GetID());
							edMesh.KillUV(uvHelper.GetID());
						}
						else
						{
							RecordUV(uvHelper.GetID());
						}
					}
				}
			}

			// kill loop
			KillIDSet.LoopIDSet.Add(loopID);
			edMesh.KillLoop(loopID);
		}
		
		
		/// <summary>
		/// Works like KillLoop but keeps the edge, its endpoints and every UV. A sole loop only
		/// clears the edge's loop link, and detached UVs are recorded rather than killed.
		/// </summary>
		public void KillOnlyLoop(int loopID)
		{
			//일단 백업부터
			EdLoopHelper loopHelper = new EdLoopHelper(edMesh, loopID);
			EdEdgeHelper edgeHelper = new EdEdgeHelper(edMesh, loopHelper.EdgeID);
			
			BackupEdge(edgeHelper.GetID());
			BackupVertex(edgeHelper.V0ID);
			BackupVertex(edgeHelper.V1ID);
			RecordEdge(edgeHelper.GetID());
			
			if (loopHelper.RadialNextID == loopID)
			{
				edgeHelper.LoopID = -1;
			}
			else
			{
				//loop edge를 찢어줘야 됨
				EdLoopHelper prevLoopHelper = new EdLoopHelper(edMesh, loopHelper.RadialPrevID);
				EdLoopHelper nextLoopHelper = new EdLoopHelper(edMesh, loopHelper.RadialNextID);
				prevLoopHelper.RadialNextID = loopHelper.RadialNextID;
				nextLoopHelper.RadialPrevID = loopHelper.RadialPrevID;

				if (edgeHelper.LoopID == loopID)
				{
					edgeHelper.LoopID = loopHelper.RadialNextID;
				}
			}

			var loopPool = edMesh.LoopPool;
			for (int i = 0; i < EdLoopPool.MaxMultiUVCount; ++i)
			{
				if (loopPool.GetMultiUVEnabled(i))
				{
					int uvID = loopHelper.GetUVID(i);
					if (uvID != -1)
					{
						EdUVHelper uvHelper = new EdUVHelper(edMesh, uvID);
						
						BackupUV(uvHelper.GetID());
						loopHelper.SetUVID(-1, i);
						RecordUV(uvHelper.GetID());
					}
				}
			}

			// kill loop
			KillIDSet.LoopIDSet.Add(loopID);
			edMesh.KillLoop(loopID);
		}
		
		
		/// <summary>
		/// Removes the hole and its loops through KillOnlyLoop, so the hole's edges, vertices and
		/// UVs remain.
		/// </summary>
		public void KillOnlyHoleInFace(int inFaceHoleID)
		{
			if (inFaceHoleID != -1
				&& edMesh.FaceHolePool.IsAlive(inFaceHoleID))
			{
				BackupFaceHole(inFaceHoleID);
				foreach (var loopID in new FaceHoleLoopIter(edMesh, inFaceHoleID))
				{
					KillOnlyLoop(loopID);
				}
				KillIDSet.FaceHoleIDSet.Add(inFaceHoleID);
				RecordHoleInFace(inFaceHoleID);
				edMesh.KillFaceHole(inFaceHoleID);
			}
		}


		/// <summary>
		/// Removes the hole like KillOnlyHoleInFace, but its loops go through KillLoop, so edges,
		/// vertices and UVs left unused are removed too.
		/// </summary>
		public void KillHoleInFace(int inFaceHoleID)
		{
			if (edMesh.FaceHolePool.IsAlive(inFaceHoleID))
			{
				BackupFaceHole(inFaceHoleID);
				foreach (var loopID in new FaceHoleLoopIter(edMesh, inFaceHoleID))
				{
					KillLoop(loopID);
				}
				KillIDSet.FaceHoleIDSet.Add(inFaceHoleID);
				RecordHoleInFace(inFaceHoleID);
				edMesh.KillFaceHole(inFaceHoleID);
			}
		}
		
		
		public void KillHolesInFace(IEnumerable<int> inFaceHoleIDs)
		{
			foreach (var faceHoleID in inFaceHoleIDs)
			{
				KillHoleInFace(faceHoleID);
			}
		}


		/// <summary>
		/// Kills the boundary loops, then the holes, then the face, backing up each and adding each
		/// to KillIDSet.
		/// </summary>
		public void KillFace(int inFaceID)
		{
			if (inFaceID != -1 && edMesh.FacePool.IsAlive(inFaceID))
			{
				BackupFace(inFaceID);
				foreach (var loopID in new FaceLoopIter(edMesh, inFaceID))
				{
					KillLoop(loopID);
				}

				foreach (var holeID in new FaceHoleInFaceIter(edMesh, inFaceID))
				{
					KillHoleInFace(holeID);
				}
				KillIDSet.FaceIDSet.Add(inFaceID);
				RecordFace(inFaceID);
				edMesh.KillFace(inFaceID);
			}
		}
		
		
		public void KillOnlyFace(int inFaceID)
		{
			if (inFaceID != -1 && edMesh.FacePool.IsAlive(inFaceID))
			{
				BackupFace(inFaceID);
				foreach (var loopID in new FaceLoopIter(edMesh, inFaceID))
				{
					KillOnlyLoop(loopID);
				}
				foreach(var holeID in new FaceHoleInFaceIter(edMesh, inFaceID))
				{
					KillOnlyHoleInFace(holeID);
				}

				KillIDSet.FaceIDSet.Add(inFaceID);
				RecordFace(inFaceID);
				// Before the face is killed, its smoothing group is reset to 0 and all its face
				// hints are marked.
				edMesh.FacePool.SetSmoothingGroup(inFaceID, 0);
				edMesh.MeshCache.MarkHintFace(inFaceID, EdFaceHint.All);
				edMesh.KillFace(inFaceID);
			}
		}
		
		
		public void KillFaces(IEnumerable<int> inFaceIDs)
		{
			foreach (var faceID in inFaceIDs)
			{
				KillFace(faceID);
			}
		}
		
		
		public void KillOnlyFaces(IEnumerable<int> inFaceIDs)
		{
			foreach (var faceID in inFaceIDs)
			{
				KillOnlyFace(faceID);
			}
		}


		public void KillOnlyFaceHoles(IEnumerable<int> inFaceHoleIDs)
		{
			foreach (var faceHoleID in inFaceHoleIDs)
			{
				KillOnlyHoleInFace(faceHoleID);
			}
		}


		public void RecordVertex(int inVertexID)
		{
			// Only RecordVertex passes the mesh along; the other Record methods pass just the ID.
			modified.RecordVertex(inVertexID, edMesh);
		}
		
		
		public void RecordVertices(IEnumerable<int> inVertexIDs)
		{
			foreach (var vertexID in inVertexIDs)
			{
				RecordVertex(vertexID);	
			}
		}


		public void RecordUV(int inUVID)
		{
			modified.RecordUV(inUVID);
		}

		
		public void RecordUVs(IEnumerable<int> inUVIDs)
		{
			foreach (var uvID in inUVIDs)
			{
				RecordUV(uvID);	
			}
		}

		
		public void RecordLoop(int inLoopID)
		{
			modified.RecordLoop(inLoopID);
		}


		public void RecordEdge(int inEdgeID)
		{
			modified.RecordEdge(inEdgeID);
		}


		public void RecordEdges(IEnumerable<int> inEdgeIDs)
		{
			foreach (var edgeID in inEdgeIDs)
			{
				RecordEdge(edgeID);	
			}
		}


		public void RecordHoleInFace(int inFaceHoleID)
		{
			modified.RecordFaceHole(inFaceHoleID);
		}
		
		
		public void RecordHolesInFace(IEnumerable<int> inFaceHoleIDs)
		{
			foreach (var faceHoleID in inFaceHoleIDs)
			{
				RecordHoleInFace(faceHoleID);
			}
		}


		public void RecordFace(int inFaceID)
		{
			modified.RecordFace(inFaceID);
		}
		
		
		public void RecordFaces(IEnumerable<int> inFaceIDs)
		{
			foreach (var faceID in inFaceIDs)
			{
				RecordFace(faceID);
			}
		}
		

		public void UpdateRecord(bool isShelfOnly )
		{
			if (isShelfOnly)
			{
				modified.RecordEndShelf(edMesh);				
			}
			else
			{
				modified.RecordEnd(edMesh);
			}
		}


		public void UpdateModified(EdBuildHint hint)
		{
			// Refreshes the modified record from the mesh for the given hint, which Execute uses
			// when only ModifyElement reruns.
			modified.UpdateModified(edMesh, hint);
		}


		/// <summary>
		/// Scratch sets shared by every instance; each check clears them first, so calls must not
		/// overlap.
		/// </summary>
		private static HashSet<int> vertexChecker = new HashSet<int>();
		private static HashSet<int> uvChecker = new HashSet<int>();


		/// <summary>
		/// Returns false for fewer than three IDs, after emptying the list, or for any repeated ID,
		/// leaving the list as it is. For example, {4,7,4} fails on the second 4.
		/// </summary>
		public static bool CheckFaces(ref List<int> vertexIDs)
		{
			if (vertexIDs.Count < 3)
			{
				vertexIDs.Clear();
				return false;
			}

			vertexChecker.Clear();
			var log = string.Empty;
			for (int i = 0; i < vertexIDs.Count; i++)
			{
				log += $"{vertexIDs[i]} ";
				if (!vertexChecker.Add(vertexIDs[i]))
				{
					return false;
				}
			}

			return true;
		}


		public static bool CheckFaces(ref List<int> vertexIDs, ref List<int> uvIDS)
		{
			if (vertexIDs.Count < 3)
			{
				vertexIDs.Clear();
				return false;
			}

			vertexChecker.Clear();
			uvChecker.Clear();
			var log = string.Empty;
			for (int i = 0; i < vertexIDs.Count; i++)
			{
				log += $"{vertexIDs[i]} ";
				if (!vertexChecker.Add(vertexIDs[i]))
				{
					return false;
				}
			}

			// A UV list whose length differs from the vertex list is emptied, yet the check still
			// returns true.
			if (uvIDS.Count != vertexIDs.Count)
			{
				uvIDS.Clear();
			}

			return true;
		}


		public static List<List<int>> RemoveDuplicates(List<List<int>> elemIDs)
		{
			for (int i = 0; i < elemIDs.Count; ++i)
			{
				elemIDs[i] = RemoveDuplicate(elemIDs[i]);
			}
			return elemIDs;
		}


		/// <summary>
		/// Collapses runs of equal IDs and, for a closed list, drops the repeated closing ID:
		/// {1,1,2,3,3,1} becomes {1,2,3,1} and then {1,2,3}. Returns a new list, except that null
		/// or one-item input comes back unchanged.
		/// </summary>
		public static List<int> RemoveDuplicate(List<int> elemIDs)
		{
			if (elemIDs == null || elemIDs.Count <= 1)
				return elemIDs;

			bool isCloseLoop = elemIDs[0] == elemIDs[elemIDs.Count - 1];
			
			var cleanLoopIDs = new List<int>();
			int stored = elemIDs[0];
			cleanLoopIDs.Add( stored );
			for (int i = 1; i < elemIDs.Count; ++i)
			{
				if (elemIDs[i] != stored)
				{
					cleanLoopIDs.Add( elemIDs[i] );
					stored = elemIDs[i];
				}
			}

			if (isCloseLoop && cleanLoopIDs.Count > 1 && cleanLoopIDs[0] == cleanLoopIDs[cleanLoopIDs.Count - 1])
			{
				cleanLoopIDs.RemoveAt( cleanLoopIDs.Count - 1);
			}
			
			return cleanLoopIDs;
		}


		/// <summary>
		/// Pairs vertexPoses[i] with facesVertexIDs[i] and replaces each entry in place; an entry
		/// becomes null when its polygon has no turn.
		/// </summary>
		public static List<List<int>> ClearNoAreas(List<List<Vector3>> vertexPoses, List<List<int>> facesVertexIDs)
		{
			for (int i = 0; i < facesVertexIDs.Count; i++)
			{
				facesVertexIDs[i] = ClearNoArea(vertexPoses[i], facesVertexIDs[i]);
			}

			return facesVertexIDs;
		}



		/// <summary>
		/// Needs positions aligned with the IDs, one per vertex. The first pass tags each vertex by
		/// comparing its outgoing edge with the incoming one, starting with last-to-first. The
		/// second pass walks once around from the first Convex vertex plus one step, and between
		/// two Convex corners separated by non-Convex vertices it removes those that lie outside
		/// the segment joining the corners.
		/// </summary>
		public static List<int> ClearNoArea(List<Vector3> vertexPoses, List<int> vertexIDs)
		{
			var lineFlows = new List<(LineFlow lineFlow, Vector3 dir)>();
			var preDir = vertexPoses[0] - vertexPoses[vertexPoses.Count - 1];
			var preNormalizedDir = preDir.normalized;
			int foundConvexIndex = -1;
			for (int i = 0; i < vertexIDs.Count; i++)
			{
				var p = vertexPoses[i];
				var dir = vertexPoses[(i + 1) % vertexIDs.Count] - p;
				var normalizedDir = dir.normalized;
				if(normalizedDir == Vector3.zero)
				{
					lineFlows.Add((LineFlow.Stop, dir));
				}
				else
				{
					var dot = Vector3.Dot(preNormalizedDir, normalizedDir);
					// Counts directions as equal or opposite within Comparer's tolerance rather
					// than exactly.
					if(Comparer.IsEquivalent(dot, 1.0f))
					{
						lineFlows.Add((LineFlow.Strait, dir));
					}
					else if(Comparer.IsEquivalent(dot, -1.0f))
					{
						lineFlows.Add((LineFlow.Reverse, dir));
					}
					else
					{
						if (foundConvexIndex == -1)
							foundConvexIndex = lineFlows.Count;
						lineFlows.Add((LineFlow.Convex, dir));
					}
				}
				// After a Stop the previous direction is zero, so the next non-zero edge gets dot
				// 0 and is tagged Convex.
				preNormalizedDir = normalizedDir;
				preDir = dir;
			}
			// With no turn anywhere, the points lie on one line or coincide, and null signals
			// there is no face.
			if (foundConvexIndex == -1)
				return null;

			var state = LineFlow.Convex;
			var lastConvexIndex = foundConvexIndex;			
			for (int i = 0; i < lineFlows.Count + 1; i++)
			{
				if (lineFlows[foundConvexIndex].lineFlow == LineFlow.Convex)
				{
					if (state == LineFlow.Convex)
					{
						lastConvexIndex = foundConvexIndex;
					}
					else
					{
						// For example, corners at (0,0) and (2,0) give convex (2,0) with squared
						// length 4. A vertex between them at (1,0) stays, (3,0) is removed because
						// its squared distance 9 exceeds 4, and (-1,0) is removed because its dot
						// is -2.
						int beginIndex = foundConvexIndex - 1;
						var lastConvex = vertexPoses[lastConvexIndex];
						var convex = vertexPoses[foundConvexIndex] - lastConvex;
						var convexSqrDist = convex.sqrMagnitude;
						if (beginIndex < 0)
							beginIndex = lineFlows.Count - 1;
						// Walks backward, wrapping from 0 to the last index, until it reaches the
						// earlier corner, which itself is not tested.
						while (beginIndex != lastConvexIndex)
						{
							var next = vertexPoses[beginIndex] - lastConvex;
							var dot = Vector3.Dot(convex, next);
							if (dot < 0.0f || next.sqrMagnitude > convexSqrDist)
							{
								vertexIDs[beginIndex] = -1;
							}

							if (beginIndex == 0)
								beginIndex = lineFlows.Count;
							beginIndex--;
						}

						state = LineFlow.Convex;
					}
				}
				else
				{
					state = lineFlows[foundConvexIndex].lineFlow;
				}
				
				foundConvexIndex++;
				if (foundConvexIndex >= lineFlows.Count)
					foundConvexIndex = 0;
			}

			// Marked IDs are removed in place, so the caller's list is changed and then returned.
			vertexIDs.RemoveAll((a) => a == -1);
			return vertexIDs;
		}


		/// <summary>
		/// Splits a vertex-ID cycle that revisits vertices into faces cut at each repeated ID,
		/// dropping pieces of two or fewer IDs. For example, {1,2,3,1,4,5} starts at index 3 and
		/// yields {1,4,5} and then {1,2,3}. A list with no repeat comes back as the only entry, as
		/// the same instance.
		/// </summary>
		public static List<List<int>> SplitFaces(List<int> vertexIDs)
		{
			var facesVertexIDs = new List<List<int>>();
			var tempFaceVertexIDs = new List<int>();
			var hashsetVertexIDs = new HashSet<int>();
			var overlapVertexIDs = new HashSet<int>();
			int firstOverlapIndex = -1;

			for (int i = 0; i < vertexIDs.Count; i++)
			{
				if (!hashsetVertexIDs.Contains(vertexIDs[i]))
				{
					hashsetVertexIDs.Add(vertexIDs[i]);
				}
				else
				{
					overlapVertexIDs.Add(vertexIDs[i]);
					if (firstOverlapIndex == -1)
						firstOverlapIndex = i;
				}
			}

			if (firstOverlapIndex == -1)
			{
				facesVertexIDs.Add(vertexIDs);
				return facesVertexIDs;
			}

			tempFaceVertexIDs.Add(vertexIDs[firstOverlapIndex]);
			// The walk wraps to index 0 and stops on reaching firstOverlapIndex again; that index
			// is never 0, because a first occurrence is not counted as a repeat.
			for (int i = firstOverlapIndex + 1; i != firstOverlapIndex; i++)
			{
				if (i >= vertexIDs.Count)
					i = 0;
				int vertexID = vertexIDs[i];
				if (overlapVertexIDs.Contains(vertexID))
				{
					// A repeated ID closes the current piece and opens the next one, so it appears
					// in both.
					if (!tempFaceVertexIDs.Contains(vertexID))
						tempFaceVertexIDs.Add(vertexID);
					if (tempFaceVertexIDs.Count > 2)
						facesVertexIDs.Add(tempFaceVertexIDs);
					tempFaceVertexIDs = new List<int>() {vertexID};
				}
				else
				{
					tempFaceVertexIDs.Add(vertexID);
				}
			}

			// Adds the piece still open when the walk ends.
			if (tempFaceVertexIDs.Count > 2)
				facesVertexIDs.Add(tempFaceVertexIDs);
			
			return facesVertexIDs;
		}
	}
}
