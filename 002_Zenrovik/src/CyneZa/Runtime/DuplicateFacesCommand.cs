/*
 * Copies the given faces, holes included, as new faces built from new vertices and, where a face
 * is unwrapped, new UVs. Each step is a child command added to this composite through
 * ExecuteAndAddCommand. Two dictionaries remember the copy made for each original vertex and UV
 * during a run, so an element shared by several selected faces, or by a face and its hole, is
 * copied once. The copied faces therefore stay joined to each other but not to the originals. New
 * face IDs are appended to DuplicatedFaceIDs, and when SelectFaces is set those faces are selected
 * by a last child command.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
	/// <summary>
	/// 指定されたFaceを複製するCommand
	/// </summary>
	public class DuplicateFacesCommand : UMXCompositeCommand
	{
		[field: SerializeField]
		public int[] FaceIDs { get; set; }

		[field: SerializeField]
		public bool SelectFaces { get; set; } = true;

		[field: SerializeField]
		public List<int> DuplicatedFaceIDs { get; private set; } = new List<int>();

		public DuplicateFacesCommand() { }
		public DuplicateFacesCommand(List<int> inFaceIDs, bool bInSelectFaces = true)
		{
			// inFaceIDs must not be null; ToArray copies it, so later edits to the caller's list
			// don't reach the command.
			FaceIDs = inFaceIDs.ToArray();
			SelectFaces = bInSelectFaces;
		}

		// 複製したデータを入れておくのに使う
		private Dictionary<int, int> duplicateVertexIDDictionary = new Dictionary<int, int>();
		/// <summary>
		/// Both map an original ID to the ID of its copy made in the current run.
		/// </summary>
		private Dictionary<int, int> duplicateUVIDDictionary = new Dictionary<int, int>();

		protected override void ExecuteCommandsImpl()
		{
			// dictionaryをクリア
			duplicateVertexIDDictionary.Clear();
			// Cleared first so a second run can't return IDs created by an earlier run.
			duplicateUVIDDictionary.Clear();

			foreach (int faceID in FaceIDs)
			{
				// FaceVertex
				List<int> duplicatedVertexIDsInFace = new List<int>();

				foreach (int vertexID in new FaceVertexIter(GetEdMesh(), faceID, false))
				{
					// Example: two selected quads sharing an edge list 8 corners, but only 6
					// vertices are created, because the 2 shared ones are found in the dictionary
					// the second time.
					int duplicatedVertexID = DuplicateVertex(vertexID);
					Debug.Assert(duplicatedVertexID != -1);
					duplicatedVertexIDsInFace.Add(duplicatedVertexID);
				}

				CreateFaceCommand createFaceCommand;
				// FaceUV
				if (GetEdMesh().FacePool.GetUnwrapFlag(faceID))
				{
					// UV
					List<int> duplicatedUVIDsInFace = new List<int>();
					foreach (int uvID in new FaceUVIter(GetEdMesh(), faceID, 0, false))
					{
						int duplicatedUVID = DuplicateUV(uvID);
						Debug.Assert(duplicatedUVID != -1);
						duplicatedUVIDsInFace.Add(duplicatedUVID);
					}
					// Create Face
					createFaceCommand = new CreateFaceCommand(duplicatedVertexIDsInFace, duplicatedUVIDsInFace);
					createFaceCommand.ModelerMesh = GetModeler();
					ExecuteAndAddCommand(createFaceCommand);
				}
				else
				{
					// Create Face
					createFaceCommand = new CreateFaceCommand(duplicatedVertexIDsInFace);
					createFaceCommand.ModelerMesh = GetModeler();
					ExecuteAndAddCommand(createFaceCommand);
				}

				// Create Hole
				foreach (int holeID in new FaceHoleInFaceIter(GetEdMesh(), faceID))
				{
					// Hole
					List<int> duplicatedVertexIDsInHole = new List<int>();
					// Hole vertices share the same dictionary as the outline, so a vertex used by
					// both is copied once.
					foreach (int vertexID in new FaceHoleVertexIter(GetEdMesh(), holeID))
					{
						int duplicatedVertexID = DuplicateVertex(vertexID);
						Debug.Assert(duplicatedVertexID != -1);
						duplicatedVertexIDsInHole.Add(duplicatedVertexID);
					}
					// Whether hole UVs are copied depends on the parent face's unwrap flag, not on
					// the hole.
					if (GetEdMesh().FacePool.GetUnwrapFlag(faceID))
					{
						List<int> duplicatedUVIDsInHole = new List<int>();
						foreach (int uvID in new FaceHoleUVIter(GetEdMesh(), holeID, 0))
						{
							int duplicatedUVID = DuplicateUV(uvID);
							Debug.Assert(duplicatedUVID != -1);
							duplicatedUVIDsInHole.Add(duplicatedUVID);
						}
						// Create Hole
						CreateFaceHoleCommand createFaceHoleCommand = new CreateFaceHoleCommand();
						createFaceHoleCommand.ModelerMesh = GetModeler();
						// The hole is attached to the face just created, so createFaceCommand must
						// have run before this line.
						createFaceHoleCommand.FaceID = createFaceCommand.NewFaceID;
						createFaceHoleCommand.VertexIDs = duplicatedVertexIDsInHole.ToArray();
						createFaceHoleCommand.UVIDs = duplicatedUVIDsInHole.ToArray();
						ExecuteAndAddCommand(createFaceHoleCommand);
					}
					else
					{
						// Create Hole
						CreateFaceHoleCommand createFaceHoleCommand = new CreateFaceHoleCommand();
						createFaceHoleCommand.ModelerMesh = GetModeler();
						createFaceHoleCommand.FaceID = createFaceCommand.NewFaceID;
						createFaceHoleCommand.VertexIDs = duplicatedVertexIDsInHole.ToArray();
						ExecuteAndAddCommand(createFaceHoleCommand);
					}
				}

				// Add DuplicatedFaceIDs
				DuplicatedFaceIDs.Add(createFaceCommand.NewFaceID);
			}

			// 選択状態に戻す
			if (SelectFaces)
			{
				// Only the face slot is filled; the other element lists are null.
				var renderableElemIDs = new RenderableElemIDs(null, null, DuplicatedFaceIDs, null, null);
				ExecuteAndAddCommand(new ElemSelectionCommand(renderableElemIDs) { ModelerMesh = GetModeler() });
			}
		}

		/// <summary>
		/// Returns the copy of vertexID, creating it on first request: a CreateVertexCommand at the
		/// original position, then InheritVertex on the copy with the original as its source.
		/// </summary>
		private int DuplicateVertex(int vertexID)
		{
			if (!duplicateVertexIDDictionary.TryGetValue(vertexID, out int newVertexID))
			{
				EdVertexHelper originalVertex = new EdVertexHelper(GetEdMesh(), vertexID);
				CreateVertexCommand createVertexCommand = new CreateVertexCommand();
				createVertexCommand.ModelerMesh = GetModeler();
				createVertexCommand.Pos = originalVertex.Pos;
				ExecuteAndAddCommand(createVertexCommand);
				newVertexID = createVertexCommand.NewVertexID;

				EdVertexHelper duplicatedVertex = new EdVertexHelper(GetEdMesh(), newVertexID);
				duplicatedVertex.InheritVertex(originalVertex);
				// 頂点は作ったので辞書に入れる
				duplicateVertexIDDictionary.Add(vertexID, newVertexID);
			}
			return newVertexID;
		}

		private int DuplicateUV(int uvID)
		{
			if (!duplicateUVIDDictionary.TryGetValue(uvID, out int newUVID))
			{
				EdUVHelper originalUV = new EdUVHelper(GetEdMesh(), uvID);
				// Holds because each face's or hole's vertices are copied before its UVs, so the
				// UV's vertex is already in the vertex dictionary.
				Debug.Assert(duplicateVertexIDDictionary.ContainsKey(originalUV.VertexID));
				// UVの中で参照するVertexIDは複製したものに変える。
				// mapを使って、setpositionをしてもダメな理由は、Indirect Destroyと
				// Command間の繋ぎが考慮されないことより、再構築の必要がある。
				CreateUVCommand createUVCommand = new CreateUVCommand();
				createUVCommand.ModelerMesh = GetModeler();
				// The new UV hangs on the copied vertex, not the original one.
				createUVCommand.VertexID = duplicateVertexIDDictionary[originalUV.VertexID];
				createUVCommand.UVPos = originalUV.UV;
				ExecuteAndAddCommand(createUVCommand);
				newUVID = createUVCommand.NewUVID;
				// UVは作ったので辞書に入れる
				duplicateUVIDDictionary.Add(uvID, newUVID);
			}
			return newUVID;
		}
	}
}
