/*
 * Prepares edges for an extrude by copying them with DuplicateEdgesCommand and then joining every
 * original edge to its copy with a new four-vertex face. The corner order of that face depends on
 * the direction in which a loop of the original edge walks it, or on V0 to V1 for an edge without
 * a loop. BackupData saves every listed edge through EdMeshBackup.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
	/// <summary>
	/// Extrudeの前に1つの面になるようにする編集を行います。
	/// 要素の処理にはCreateImpl系呼び出しを使いません。（複数を選択した場合に失敗するのを避けるため）
	/// </summary>
	public class PreExtrudeEdgesCommand : UMXCompositeCommand
	{
		[field: SerializeField]
		public int[] EdgeIDs { get; set; }

		[field: SerializeField]
		public bool SelectEdges { get; set; } = true;

		protected override void ExecuteCommandsImpl()
		{
			// Edgeを2倍にする作業としてDuplicateEdgesCommand
			DuplicateEdgesCommand duplicateEdgesCommand = new DuplicateEdgesCommand(new List<int>(EdgeIDs));
			duplicateEdgesCommand.ModelerMesh = GetModeler();
			ExecuteAndAddCommand(duplicateEdgesCommand);
			// 1つの面を作るCreateFaceCommand
			foreach (KeyValuePair<int, int> pair in duplicateEdgesCommand.DictFromNewEdgeIDToOriginalEdgeID)
			{
				int newEdgeID = pair.Key;
				EdEdgeHelper newEdge = new EdEdgeHelper(GetEdMesh(), newEdgeID);
				int originalEdgeID = pair.Value;
				EdEdgeHelper originalEdge = new EdEdgeHelper(GetEdMesh(), originalEdgeID);
				int originalV0ID;
				int originalV1ID;
				// For an edge with a loop, that loop's vertex and its previous loop's vertex give
				// the direction the adjacent face walks the edge.
				if (originalEdge.LoopID != -1)
				{
					EdLoopHelper inletLoop = new EdLoopHelper(GetEdMesh(), originalEdge.LoopID);
					originalV1ID = inletLoop.VertexID;
					originalV0ID = GetEdMesh().LoopPool.GetVertexID(inletLoop.LoopPrevID);
				}
				else
				{
					originalV0ID = originalEdge.V0ID;
					originalV1ID = originalEdge.V1ID;
				}
				List<int> vertexIDs;
				// Same direction gives new0, new1, orig1, orig0; reversed gives new1, new0, orig0,
				// orig1. In both cases the quad walks the original edge opposite to the adjacent
				// face.
				if (originalV0ID == originalEdge.V0ID && originalV1ID == originalEdge.V1ID)
				{
					// 向きが合っている場合
					vertexIDs = new List<int> { newEdge.V0ID, newEdge.V1ID, originalEdge.V1ID, originalEdge.V0ID };
				}
				else
				{
					// 向きが合っていない場合（鏡映）
					Debug.Assert(originalV0ID == originalEdge.V1ID && originalV1ID == originalEdge.V0ID);
					vertexIDs = new List<int> { newEdge.V1ID, newEdge.V0ID, originalEdge.V0ID, originalEdge.V1ID };
				}
				CreateFaceCommand createFaceCommand = new CreateFaceCommand(vertexIDs);
				createFaceCommand.ModelerMesh = GetModeler();
				ExecuteAndAddCommand(createFaceCommand);
			}
		}

		public PreExtrudeEdgesCommand() { }

		public PreExtrudeEdgesCommand(List<int> inEdgeIDs, bool bInSelectEdges = true)
		{
			EdgeIDs = inEdgeIDs.ToArray();
			SelectEdges = bInSelectEdges;
		}

		public override void BackupData()
		{
			foreach (int edgeID in EdgeIDs)
			{
				// 記録する
				EdMeshBackup.SaveEdge(edgeID, GetEdMesh());
			}
		}
	}
}
