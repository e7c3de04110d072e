/*
 * Removes a vertex from an editable mesh while keeping the shape around it, as a composite command
 * whose steps are child commands run through ExecuteAndAddCommand. If faces surround the vertex,
 * those faces are killed and rebuilt without it, and the vertex itself is then killed if any of
 * its edges reports IsSingle. If the vertex has exactly two edges and no faces, the two edges are
 * replaced by one edge joining their far ends. Vertices that die along the way are recreated, and
 * their old and new IDs are recorded pairwise in ReviveVertexIDs and ReviveNewVertexIDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
	public class TakeOutVertexCommand : UMXCompositeCommand
	{
		[field: SerializeField]
		public int VertexID { get; set; }

		/// <summary>
		/// Parallel to ReviveNewVertexIDs: entry i is a vertex ID that died during the command, and
		/// entry i of the other list is the ID of its replacement.
		/// </summary>
		[field: SerializeField]
		public List<int> ReviveVertexIDs { get; set; } = new List<int>();

		[field: SerializeField]
		public List<int> ReviveNewVertexIDs { get; set; } = new List<int>();

		public TakeOutVertexCommand()
		{
		}

		public TakeOutVertexCommand(int inVertexID)
		{
			VertexID = inVertexID;
		}

		public override void BackupData()
		{
			EdMeshBackup.SaveVertex(VertexID, GetEdMesh());
		}

		public override EdBuildHint BuildHint
		{
			get { return EdBuildHint.All; }
		}

		protected override void ExecuteCommandsImpl()
		{
			// Cleared so that a re-execution does not append to pairs left from an earlier run.
			ReviveVertexIDs.Clear();
			ReviveNewVertexIDs.Clear();

			var vertex = new EdVertexHelper(GetEdMesh(), VertexID);
			vertex.FindAllFaceIDs(out HashSet<int> surroundFaceIDList);
			vertex.FindAllEdgeIDs(out List<int> surroundEdgeIDList);

			bool bKillVertex = false;
			// One edge reporting IsSingle is enough to mark the vertex for killing once the faces
			// are rebuilt.
			foreach (int eid in surroundEdgeIDList)
			{
				EdEdgeHelper edge = new EdEdgeHelper(GetEdMesh(), eid);
				if (edge.IsSingle())
				{
					bKillVertex = true;
					break;
				}
			}

			// Faces take priority. The two-edge case is tried only when there are no faces, and a
			// vertex matching neither case is left unchanged.
			if (surroundFaceIDList.Count > 0)
			{
				MergeFaceEdges(surroundFaceIDList.ToList());

				if (bKillVertex)
				{
					//killは勝手にできないので、コマンドを実行しておく。
					ExecuteAndAddCommand(new KillVertexCommand() { ModelerMesh = GetModeler(), VertexID = VertexID });
				}
			}
			else if (surroundEdgeIDList.Count == 2 && surroundFaceIDList.Count == 0)
			{
				MergeSingleEdges(surroundEdgeIDList[0], surroundEdgeIDList[1]);
			}
		}

		/// <summary>
		/// Works in four stages: snapshot each face's loops, kill the faces, recreate any vertex,
		/// UV or edge the kill left dead, then recreate each face under its old ID from the
		/// snapshot. Example: a quad looped A, B, C, V keeps A, B, C and returns as a triangle; a
		/// triangle A, B, V keeps two vertices and returns as the edge A–B.
		/// </summary>
		private void MergeFaceEdges(List<int> faceIDs)
		{
			var eidata = new EdVertexHelper(GetEdMesh(), VertexID);

			// For each face, three lists kept in step with its loops, skipping the loop at
			// VertexID: the loop's vertex, its channel-0 UV ID, and an edge ID or -1.
			Dictionary<int, (List<int> srcVertexID, List<int> srcUVID, List<int> srcEdgeID)> processedFaces = new Dictionary<int, (List<int>, List<int>, List<int>)>();

			// Positions and UVs are captured before the faces are killed, because the recreate
			// step reads them from here rather than from the mesh.
			Dictionary<int, Vector3> newVertexPos = new Dictionary<int, Vector3>();
			Dictionary<int, Vector2> uvIDMap = new Dictionary<int, Vector2>();

			foreach (int newfid in faceIDs)
			{
				if (!processedFaces.ContainsKey(newfid))
				{
					List<int> srcVertexID = new List<int>();
					List<int> srcUVID = new List<int>();
					List<int> srcEdgeID = new List<int>();

					foreach (int lid in new FaceLoopIter(GetEdMesh(), newfid))
					{
						var loop = new EdLoopHelper(GetEdMesh(), lid);

						if (!(newVertexPos.ContainsKey(loop.VertexID)))
						{
							newVertexPos.Add(loop.VertexID, loop.VertexPos);
						}

						// Loops whose channel-0 UV ID is -1 are not cached, and a UV shared by
						// several loops is stored once.
						if ((loop.GetUVID(0) != -1))
						{
							if (!uvIDMap.ContainsKey(loop.GetUVID(0)))
							{
								uvIDMap.Add(loop.GetUVID(0), loop.GetUV(0));
							}
						}

						if (eidata.GetID() != loop.VertexID)
						{
							srcVertexID.Add(loop.VertexID);
							srcUVID.Add(loop.GetUVID(0));

							var theFullDefineEdgeV0ID = GetEdMesh().EdgePool.GetV0ID(loop.EdgeID);
							var theFullDefineEdgeV1ID = GetEdMesh().EdgePool.GetV1ID(loop.EdgeID);
							//GetVertexIDtoEdgeIDのEdgeIDは、テイクアウトの対象になっている頂点を含まないEdgeになるので、この頂点を含むのかわからない、フルに定義できるEdgeを調べる必要がある
							//被っちゃった場合、Volume切れちゃうんだよね
							if ((theFullDefineEdgeV0ID == eidata.GetID()) || (theFullDefineEdgeV1ID == eidata.GetID()))
							{
								//SetEdgeにできるエッジがなかったら、-1で入れて
								//CreateFaceする時に張り直す
								srcEdgeID.Add(-1);
							}
							else
							{
								srcEdgeID.Add(loop.EdgeID);
							}
						}
					}
					processedFaces.Add(newfid, (srcVertexID, srcUVID, srcEdgeID));
				}
			}

			// Each face appears once here, because processedFaces is keyed by face ID.
			List<int> deleteFaceID = new List<int>();
			foreach (KeyValuePair<int, (List<int> srcVertexID, List<int> srcUVID, List<int> srcEdgeID)> newFaceData in processedFaces)
			{
				int edFaceID = newFaceData.Key;
				deleteFaceID.Add(edFaceID);
			}

			if (deleteFaceID.Count > 0)
			{

				// Both the smoothing-group change and the kill are recorded as child commands,
				// with the smoothing group set first.
				var edMeshCommand = new SetSmoothingGroupCommand(new RenderableElemIDs(null, null, deleteFaceID, null, null), 0)
				{
					ModelerMesh = GetModeler()
				};

				ExecuteAndAddCommand(edMeshCommand);

				var killFaceCommand = new KillFacesCommand() { ModelerMesh = GetModeler(), FaceIDs = deleteFaceID.ToArray() };
				ExecuteAndAddCommand(killFaceCommand);

			}

			//VertexID、UVID、EdgeIDは、かぶっちゃうかもしれませんので、古いIDと新しいIDを紐付けて管理しておく
			//完全に構成できるならあっていると思います
			Dictionary<int, int> vFaceMap = new Dictionary<int, int>();
			Dictionary<int, int> uvFaceMap = new Dictionary<int, int>();
			Dictionary<int, int> edgeFaceMap = new Dictionary<int, int>();

			// These hold data only for elements that are dead after the kill; live elements keep
			// their IDs and are used unchanged.
			Dictionary<int, Vector3> workVertexPos = new Dictionary<int, Vector3>();
			Dictionary<int, Vector2> workUVPos = new Dictionary<int, Vector2>();
			// Maps a dead UV ID to the vertex of the same loop, found at the same position in the
			// parallel lists, so the new UV can attach to that vertex.
			Dictionary<int, int> pointUvVertexId = new Dictionary<int, int>();

			//IDがなくなっちゃうので、頂点ID、UVID、EdgeIDを次第退避しておく

			Dictionary<int, Tuple<int, int>> edgeIDToVertexID = new Dictionary<int, Tuple<int, int>>();

			foreach (var faceData in processedFaces)
			{
				var vertexIDList = faceData.Value.Item1;
				var uvIDList = faceData.Value.Item2;
				var edgeIDList = faceData.Value.Item3;

				int count = 0;
				foreach (int fvid in vertexIDList)
				{
					// A vertex shared by several faces is collected once.
					if (fvid == -1 || workVertexPos.ContainsKey(fvid))
						continue;

					if (!GetEdMesh().VertexPool.IsAlive(fvid))
					{

						workVertexPos.Add(fvid, newVertexPos[fvid]);
					}
				}
				foreach (int fuvid in uvIDList)
				{
					if (fuvid != -1 && !workUVPos.ContainsKey(fuvid) && !GetEdMesh().UVPool.IsAlive(fuvid))
					{
						workUVPos.Add(fuvid, uvIDMap[fuvid]);
						if (!pointUvVertexId.ContainsKey(fuvid))
						{
							pointUvVertexId.Add(fuvid, vertexIDList[count]);
						}
					}

					// count advances for every entry, skipped ones included, so it stays aligned
					// with vertexIDList.
					count++;
				}


				foreach (int feid in edgeIDList)
				{
					if (feid == -1 || edgeIDToVertexID.ContainsKey(feid))
						continue;

					if (!GetEdMesh().EdgePool.IsAlive(feid))
					{
						// The endpoints of a dead edge are saved so the edge can be recreated
						// between them.
						edgeIDToVertexID.Add(feid, new Tuple<int, int>(GetEdMesh().EdgePool.GetV0ID(feid), GetEdMesh().EdgePool.GetV1ID(feid)));
					}
				}
			}

			foreach (var vd in workVertexPos)
			{
				var createVertexCommand = new CreateVertexCommand(vd.Value) { ModelerMesh = GetModeler() };
				ExecuteAndAddCommand(createVertexCommand);
				// vFaceMap sends each dead vertex ID to its replacement; the UV, edge and face
				// steps below read it.
				vFaceMap.Add(vd.Key, createVertexCommand.NewVertexID);
				ReviveVertexIDs.Add(vd.Key);
				ReviveNewVertexIDs.Add(createVertexCommand.NewVertexID);
			}

			foreach (var ud in workUVPos)
			{
				//頂点IDを変更してるかどうか
				int newVertexID = vFaceMap.ContainsKey(pointUvVertexId[ud.Key]) ? vFaceMap[pointUvVertexId[ud.Key]] : pointUvVertexId[ud.Key];
				var createUVCommand = new CreateUVCommand() { ModelerMesh = GetModeler(), UVPos = ud.Value, VertexID = newVertexID };
				ExecuteAndAddCommand(createUVCommand);
				uvFaceMap.Add(ud.Key, createUVCommand.NewUVID);
			}

			foreach (var ed in edgeIDToVertexID)
			{
				// Each endpoint is swapped for its replacement if it died, so the new edge joins
				// live vertices.
				int v0ID = ed.Value.Item1;
				int v1ID = ed.Value.Item2;
				if (vFaceMap.ContainsKey(v0ID))
				{
					v0ID = vFaceMap[v0ID];
				}
				if (vFaceMap.ContainsKey(v1ID))
				{
					v1ID = vFaceMap[v1ID];
				}
				var createEdgeCommand = new CreateEdgeCommand(v0ID, v1ID, -1) { ModelerMesh = GetModeler() };
				ExecuteAndAddCommand(createEdgeCommand);
				edgeFaceMap.Add(ed.Key, createEdgeCommand.NewEdgeID);
			}

			foreach (var faceData in processedFaces)
			{
				var targetfid = faceData.Key;
				var vertexIDList = faceData.Value.Item1;
				var edgeIDList = faceData.Value.Item3;
				var uvIDList = faceData.Value.Item2;

				// The lists are rewritten in place, so processedFaces ends up holding the new IDs.
				for (int iv = 0; iv < vertexIDList.Count; ++iv)
				{
					if (vFaceMap.ContainsKey(vertexIDList[iv]))
					{
						vertexIDList[iv] = vFaceMap[vertexIDList[iv]];
					}
				}

				for (int iv = 0; iv < uvIDList.Count; ++iv)
				{
					if (uvFaceMap.ContainsKey(uvIDList[iv]))
					{
						uvIDList[iv] = uvFaceMap[uvIDList[iv]];
					}
				}

				for (int ie = 0; ie < edgeIDList.Count; ++ie)
				{
					if (edgeFaceMap.ContainsKey(edgeIDList[ie]))
					{
						edgeIDList[ie] = edgeFaceMap[edgeIDList[ie]];
					}
				}

				if (vertexIDList.Count >= 3)
				{
					// Passes the face's ID from before the kill along with the rewritten vertex
					// and edge lists.
					var createFaceCommand = new CreateFaceCommand(vertexIDList, targetfid, edgeIDList) { ModelerMesh = GetModeler() };
					// UVs are passed only when every vertex has one; a single -1 or a length
					// mismatch drops all of them.
					createFaceCommand.UVIDs = ((vertexIDList.Count == uvIDList.Count) && (!uvIDList.Contains(-1))) ? uvIDList.ToArray() : null;
					ExecuteAndAddCommand(createFaceCommand);
				}
				else if (vertexIDList.Count == 2)
				{
					// A face left with two vertices becomes an edge, using edgeIDList[0] if it is
					// set and otherwise edgeIDList[1], which may itself be -1.
					var createEdgeCommand = new CreateEdgeCommand(vertexIDList[0], vertexIDList[1], edgeIDList[0] != -1 ? edgeIDList[0] : edgeIDList[1]) { ModelerMesh = GetModeler() };
					ExecuteAndAddCommand(createEdgeCommand);
				}
			}
		}

		/// <summary>
		/// Replaces the wire path P–V–Q with a single edge P–Q, where V is VertexID and P and Q are
		/// the far ends of the two edges.
		/// </summary>
		private void MergeSingleEdges(int edgeID0, int edgeID1)
		{
			var eidata = new EdVertexHelper(GetEdMesh(), VertexID);
			var ed0data = new EdEdgeHelper(GetEdMesh(), edgeID0);
			var ed1data = new EdEdgeHelper(GetEdMesh(), edgeID1);
			int v0id = ed0data.GetAnotherVID(eidata.GetID());
			int v1id = ed1data.GetAnotherVID(eidata.GetID());
			// Positions are read before the kills, so an endpoint that dies can be recreated at
			// the same place.
			Vector3 v0pos = ed0data.GetAnotherVertexPosition(eidata.GetID());
			Vector3 v1pos = ed1data.GetAnotherVertexPosition(eidata.GetID());

			//Edgeがなくなるとv0とv1の頂点がKillされてしまう可能性があるそしてVolume崩壊
			//一旦両方のエッジを削除しておき、その後で張り直す
			ExecuteAndAddCommand<KillEdgeCommand>(new KillEdgeCommand() { ModelerMesh = GetModeler(), EdgeID = ed0data.GetID() });
			ExecuteAndAddCommand<KillEdgeCommand>(new KillEdgeCommand() { ModelerMesh = GetModeler(), EdgeID = ed1data.GetID() });

			// Killing both edges is expected to remove VertexID as well.
			Debug.Assert(!eidata.IsAlive);

			// Each far end that did not survive is recreated and recorded in the revive lists, and
			// the joining edge uses its new ID.
			if (!(GetEdMesh().VertexPool.IsAlive(v0id)))
			{
				var createVertexCommand = new CreateVertexCommand(v0pos) { ModelerMesh = GetModeler() };
				ExecuteAndAddCommand(createVertexCommand);

				ReviveVertexIDs.Add(v0id);
				ReviveNewVertexIDs.Add(createVertexCommand.NewVertexID);

				v0id = createVertexCommand.NewVertexID;
			}
			if (!(GetEdMesh().VertexPool.IsAlive(v1id)))
			{
				var createVertexCommand = new CreateVertexCommand(v1pos) { ModelerMesh = GetModeler() };
				ExecuteAndAddCommand(createVertexCommand);

				ReviveVertexIDs.Add(v1id);
				ReviveNewVertexIDs.Add(createVertexCommand.NewVertexID);

				v1id = createVertexCommand.NewVertexID;
			}

			var createEdgeCommand = new CreateEdgeCommand(v0id, v1id, -1) { ModelerMesh = GetModeler() };
			ExecuteAndAddCommand(createEdgeCommand);
		}
	}
}
