/*
 * Gives the selected faces new UVs at (0, 0) on one UV channel and marks the faces unwrapped, each
 * step as a child command of this composite. Individual mode gives every face corner its own UV.
 * Collective mode shares one UV per vertex across the selected faces and gives a vertex several
 * UVs when edges flagged as UV seams meet at it. Faces already unwrapped on the channel are logged
 * and skipped. After execute and undo the UV islands are rebuilt and the loops found at
 * construction are marked changed in the mesh cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
	/// <summary>
	/// 指定した面をunwrapするコマンド
	/// </summary>
	public class UVUnwrapCommand : UVEditorCompositeCommand
	{
		public override EdBuildHint BuildHint => EdBuildHint.All;

		[field: SerializeField]
		public int[] SelectedFaceIDs { get; set; } // 指定されたUV更新する面

		[field: SerializeField]
		public bool Individual { get; set; } // 一つ一つにするかどうか

		[field: SerializeField]
		public int[] LoopIDs { get; set; } // 今回Unwrapした影響を受けるループのセット

		[field: SerializeField]
		public int[] UnwrappedUVIDs { get; private set; } // Unwrapにより更新されたUV。Undoではビルドで裏に作られたUV以外が消えるので大丈夫。

		[SerializeField]
		public int UVChannel;

		private UVUnwrapCommand() { }
		/// <summary>
		/// Takes the UV channel currently set on the modeler's selection.
		/// </summary>
		public UVUnwrapCommand(CyneZaEditableMesh modelerMesh, IEnumerable<int> inSelectedFaceIDs, bool inIndividual) : this(modelerMesh, inSelectedFaceIDs, modelerMesh.GetSelection().UVChannel, inIndividual) { }

		public UVUnwrapCommand(CyneZaEditableMesh modelerMesh, IEnumerable<int> inSelectedFaceIDs, int uvChannel, bool inIndividual)
		{
			// A null modeler throws at once, since the steps below read its mesh and selection.
			ModelerMesh = modelerMesh ?? throw new ArgumentNullException(nameof(modelerMesh));
			if (inSelectedFaceIDs == null)
			{
				// A null face list means the modeler's current face selection.
				SelectedFaceIDs = GetModeler().GetSelection().GetSelectedFaceIDs().ToArray();
			}
			else
			{
				SelectedFaceIDs = inSelectedFaceIDs.ToArray();
			}
			Individual = inIndividual;
			EdMeshHelper edMeshHelper = new EdMeshHelper(GetEdMesh());
			// LoopIDs is fixed here from the faces at construction; UpdateLoops marks these same
			// loops after both execute and undo.
			edMeshHelper.FindAllLoops(SelectedFaceIDs, out HashSet<int> _, out List<int> loops);
			LoopIDs = loops.ToArray();
			UVChannel = uvChannel;
		}

		protected override void ExecuteCommandsImpl()
		{
			if (Individual)
			{
				IndividualUnwrap();
			}
			else
			{
				CollectiveUnwrap();
			}
			UpdateIslands();
		}

		private void IndividualUnwrap()
		{
			List<int> unwrapLoopIDs = new List<int>();
			List<int> unwrapNewUVIDs = new List<int>();
			List<int> unwrapFaceIDs = new List<int>();
			for (int i = 0; i < SelectedFaceIDs.Length; i++)
			{
				EdFaceHelper faceHelper = new EdFaceHelper(GetEdMesh(), SelectedFaceIDs[i]);
				if (faceHelper.GetUnwrappedChannel(UVChannel))
				{
					Debug.LogError("Wrong Command. Not working UnwrapCancel before Unwrap.");
					continue;
				}

				// Hole loops are included, and each loop gets its own CreateUVCommand, so two
				// quads sharing an edge get 8 UVs, none shared.
				foreach (int loopID in new FaceAndHoleLoopIter(GetEdMesh(), faceHelper.GetID()))
				{
					EdLoopHelper loopHelper = new EdLoopHelper(GetEdMesh(), loopID);

					CreateUVCommand createUVCommand = new CreateUVCommand(loopHelper.VertexID, Vector2.zero);
					createUVCommand.ModelerMesh = GetModeler();
					ExecuteAndAddCommand(createUVCommand);
					unwrapLoopIDs.Add(loopID);
					unwrapNewUVIDs.Add(createUVCommand.NewUVID);
				}
				unwrapFaceIDs.Add(faceHelper.GetID());
			}
			// loopに新しいUVを設定する。
			ExecuteAndAddCommand(new SetLoopUVIDCommand(UVChannel, unwrapLoopIDs, unwrapNewUVIDs) { ModelerMesh = GetModeler() });
			ExecuteAndAddCommand(new UVFaceCommand(unwrapFaceIDs, true) { ModelerMesh = GetModeler(), UVChannel = UVChannel });
			UnwrappedUVIDs = unwrapNewUVIDs.ToArray();
		}

		/// <summary>
		/// faceIDにまとめてUnwrapが起こるのでfaceごとに繋がりを作れるためこのメソッドを呼び出す。
		/// </summary>
		private void CollectiveUnwrap()
		{
			Dictionary<int, int> unwrapVertexID2UVID = new Dictionary<int, int>();
			Dictionary<int, int> unwrapLoopID2UVID = new Dictionary<int, int>();

			// A set, so a vertex shared by several selected faces is handled once.
			HashSet<int> wrapVertices = new HashSet<int>();
			for (int i = 0; i < SelectedFaceIDs.Length; i++)
			{
				EdFaceHelper faceHelper = new EdFaceHelper(GetEdMesh(), SelectedFaceIDs[i]);
				if (faceHelper.GetUnwrappedChannel(UVChannel))
				{
					Debug.LogError("Wrong Command. Not working UnwrapCancel before Unwrap.");
					continue;
				}

				foreach (int vertexID in new FaceAndHoleVertexIter(GetEdMesh(), faceHelper.GetID()))
				{
					wrapVertices.Add(vertexID);
				}
			}

			EdEdgeFlagPool edgeFlagPool = GetEdMesh().GetExtraPool<EdEdgeFlagPool>();
			foreach (int vertexID in wrapVertices)
			{
				// 通過した全てのLoop
				HashSet<int> passingLoops = new HashSet<int>();
				// UV作成対象のLoop
				HashSet<int> targetLoops = new HashSet<int>();
				// Seam+Border
				HashSet<int> setSeamBorder = new HashSet<int>();
				int seamCount = 0;

				// VertexLoopIter yields every loop of the vertex, including loops of faces outside
				// the selection.
				foreach (int loopID in new VertexLoopIter(GetEdMesh(), vertexID))
				{
					EdLoopHelper loopHelper = new EdLoopHelper(GetEdMesh(), loopID);
					EdEdgeHelper edgeHelper = new EdEdgeHelper(GetEdMesh(), loopHelper.EdgeID);

					// An edge counts as a seam only when the flag pool exists, has an entry for
					// the edge and that entry has UVSeam set.
					if (edgeFlagPool != null && edgeFlagPool.TryExtraID(edgeHelper.GetID(), out int edgeFlagID) && edgeFlagPool.CheckFlag(edgeFlagID, EdgeFlag.UVSeam))
					{
						targetLoops.Add(loopID);
						setSeamBorder.Add(edgeHelper.GetID());
						seamCount++;
					}
					else if (edgeHelper.IsBorder())
					{
						// 単純なボーダー
						targetLoops.Add(loopID);
						setSeamBorder.Add(edgeHelper.GetID());
					}
					passingLoops.Add(loopID);
				}
				// マークしたUVSeam
				if (seamCount == 0)
				{
					// seamがない単純なケースだから1つ追加してEnd
					CreateUVCommand createUVCommand = new CreateUVCommand(vertexID, Vector2.zero);
					createUVCommand.ModelerMesh = GetModeler();
					ExecuteAndAddCommand(createUVCommand);
					// With no seam at the vertex one UV, keyed by the vertex, serves all its
					// loops; border edges alone never split a vertex.
					unwrapVertexID2UVID.Add(vertexID, createUVCommand.NewUVID);
				}
				else
				{
					foreach (int loopID in targetLoops)
					{
						CreateUVCommand createUVCommand = new CreateUVCommand(vertexID, Vector2.zero);
						createUVCommand.ModelerMesh = GetModeler();
						ExecuteAndAddCommand(createUVCommand);
						// Each seam or border loop starts a walk that gives this UV to consecutive
						// loops around the vertex. It crosses each non-seam edge to an unvisited
						// loop of the neighbouring face, and stops at a seam or border edge, when
						// no such loop exists, or after 300 steps.
						int ptr = loopID;
						// seamの始点を作成
						for (int i = 0; i < 300; i++)
						{
							EdLoopHelper loopHelper = new EdLoopHelper(GetEdMesh(), ptr);
							unwrapLoopID2UVID.Add(loopHelper.GetID(), createUVCommand.NewUVID);
							// Removing the loop from passingLoops keeps any later walk at this
							// vertex from stepping back onto it.
							passingLoops.Remove(loopHelper.GetID());

							EdLoopHelper nextLoopHelper = new EdLoopHelper(GetEdMesh(), loopHelper.LoopNextID);
							// seamにきたらこれ以上作っても仕方ないので終了。
							if (setSeamBorder.Contains(nextLoopHelper.EdgeID))
							{
								break;
							}

							// 次の終端loopに移動
							ptr = -1;
							foreach (int nextLoopID in new RadialLoopIter(GetEdMesh(), nextLoopHelper.EdgeID))
							{
								if (passingLoops.Contains(nextLoopID))
								{
									ptr = nextLoopID;
									break;
								}
							}
							if (ptr == -1)
							{
								break;
							}
						}
					}
				}
			}

			List<int> unwrapLoopIDs = new List<int>();
			List<int> unwrapNewUVIDs = new List<int>();
			List<int> unwrapFaceIDs = new List<int>();
			for (int i = 0; i < SelectedFaceIDs.Length; i++)
			{
				EdFaceHelper faceHelper = new EdFaceHelper(GetEdMesh(), SelectedFaceIDs[i]);
				// Skips the same already unwrapped faces as the first pass, without logging again.
				if (faceHelper.GetUnwrappedChannel(UVChannel))
				{
					continue;
				}

				foreach (int loopID in new FaceAndHoleLoopIter(GetEdMesh(), faceHelper.GetID()))
				{
					EdLoopHelper loopHelper = new EdLoopHelper(GetEdMesh(), loopID);
					// Loopの場合
					if (unwrapLoopID2UVID.TryGetValue(loopID, out int loopUVID))
					{
						unwrapLoopIDs.Add(loopID);
						unwrapNewUVIDs.Add(loopUVID);
						continue;
					}
					// 頂点からの場合
					if (unwrapVertexID2UVID.TryGetValue(loopHelper.VertexID, out int vertexUVID))
					{
						unwrapLoopIDs.Add(loopID);
						unwrapNewUVIDs.Add(vertexUVID);
						continue;
					}
					// Neither map has a UV for this loop, so it is left out of SetLoopUVIDCommand
					// while its face is still marked unwrapped.
					Debug.LogError($"There is no UV in {loopID}");
				}
				unwrapFaceIDs.Add(faceHelper.GetID());
			}

			ExecuteAndAddCommand(new SetLoopUVIDCommand(UVChannel, unwrapLoopIDs, unwrapNewUVIDs) { ModelerMesh = GetModeler() });
			ExecuteAndAddCommand(new UVFaceCommand(unwrapFaceIDs, true) { ModelerMesh = GetModeler(), UVChannel = UVChannel });
			UnwrappedUVIDs = unwrapNewUVIDs.ToArray();
		}

		protected override void OnExecute(UMXCommandContext commandContext)
		{
			// Islands and loop hints are refreshed after the base execute, and the same is done
			// after undo below.
			base.OnExecute(commandContext);
			UpdateIslands();
			UpdateLoops();
		}

		protected override void OnUndo(UMXCommandContext commandContext)
		{
			base.OnUndo(commandContext);
			UpdateIslands();
			UpdateLoops();
		}

		protected void UpdateLoops()
		{
			GetEdMesh().MeshCache.MarkHintLoops(LoopIDs, EdLoopHint.UnwrapChanged | EdLoopHint.IndirectChanged);
		}

		private void UpdateIslands()
		{
			GetEdMesh().MeshCache.UpdateAllUVIslandNew();
		}
	}
}
