/*
 * Detaches UV coordinates from the selected faces that are unwrapped in one UV channel, as an
 * undoable composite of sub-commands. The constructor fixes the face list, taking the current
 * selection when none is given, and records every loop of those faces. Execution first points
 * those loops at UV ID -1, then passes the changed faces to a face-unwrap update, then deletes
 * each old UV that no loop still uses. Undo and redo replay the sub-commands, then rebuild the UV
 * islands and refresh the recorded loops' cache hints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime {
	/// <summary>
	/// UVのUnwrapを解除する
	/// </summary>
	public class UVUnwrapCancelCommand : UVEditorCompositeCommand {
		[field: SerializeField] public int[] SelectedFaceIDs { get; set; }
		[SerializeField] public int UVChannel;
		[field: SerializeField] public int[] LoopIDs { get; set; }

		public override EdBuildHint BuildHint => EdBuildHint.UVs;

		private UVUnwrapCancelCommand() {
		}

		public UVUnwrapCancelCommand(CyneZaEditableMesh modelerMesh) 
			: this(modelerMesh, null) { }

		public UVUnwrapCancelCommand(CyneZaEditableMesh modelerMesh, IEnumerable<int> inFaceIDs) 
			: this(modelerMesh, inFaceIDs, modelerMesh.GetSelection().UVChannel) { }

		public UVUnwrapCancelCommand(CyneZaEditableMesh modelerMesh, IEnumerable<int> inFaceIDs, int uvChannel) {
			ModelerMesh = modelerMesh ?? throw new ArgumentNullException(nameof(modelerMesh));
			SelectedFaceIDs = inFaceIDs == null ? GetModeler().GetSelection().GetSelectedFaceIDs().ToArray() : inFaceIDs.ToArray();
			UVChannel = uvChannel;

			EdMeshHelper meshHelper = new EdMeshHelper(GetEdMesh());
			// LoopIDs covers every loop found for the selected faces, including faces that
			// ExecuteCommandsImpl later skips because they are not unwrapped, so UpdateLoops marks
			// them all.
			meshHelper.FindAllLoops(SelectedFaceIDs, out _, out var loopIDs);
			LoopIDs = loopIDs.ToArray();
		}

		protected override void ExecuteCommandsImpl() {
			List<int> faceIDs = new List<int>();
			List<int> loopIDs = new List<int>();
			List<int> uvIDs = new List<int>();
			// A set is used because several loops can share one UV ID, and each UV must be checked
			// for deletion only once.
			HashSet<int> killUV = new HashSet<int>();
			foreach (var faceID in SelectedFaceIDs) {
				EdFaceHelper faceHelper = new EdFaceHelper(GetEdMesh(), faceID);

				if (faceHelper.GetUnwrappedChannel(UVChannel)) {
					foreach (var loopID in new FaceAndHoleLoopIter(GetEdMesh(), faceHelper.GetID())) {
						EdLoopHelper loopHelper = new EdLoopHelper(GetEdMesh(), loopID);
						var uvID = loopHelper.GetUVID(UVChannel);
						killUV.Add(uvID);

						loopIDs.Add(loopID);
						// The -1 entries run in parallel with loopIDs, so every collected loop is
						// detached from its UV in this channel.
						uvIDs.Add(-1);
					}

					faceIDs.Add(faceHelper.GetID());
				}

			}

			ExecuteAndAddCommand(new SetLoopUVIDCommand(UVChannel, loopIDs, uvIDs) {ModelerMesh = GetModeler()});
			ExecuteAndAddCommand(new UVUpdateFaceUnwrapCommand(faceIDs) {ModelerMesh = GetModeler()});

			// This runs after SetLoopUVIDCommand so that CountLoops no longer counts the detached
			// loops. A UV that is still used by a loop outside these faces survives.
			foreach (var uvID in killUV) {
				KillUV(uvID);
			}

			UpdateIslands();
			UpdateLoops();
		}

		private void KillUV(int uvID) {
			EdUVHelper uvHelper = new EdUVHelper(GetEdMesh(), uvID);
			if (uvHelper.CountLoops(UVChannel) == 0) {
				KillUVCommand killUVCommand = new KillUVCommand(uvID) {ModelerMesh = GetModeler()};
				ExecuteAndAddCommand(killUVCommand);
			}
		}

		protected override void OnExecute(UMXCommandContext commandContext) {
			base.OnExecute(commandContext);
			UpdateIslands();
			UpdateLoops();
		}

		protected override void OnUndo(UMXCommandContext commandContext) {
			base.OnUndo(commandContext);
			UpdateIslands();
			UpdateLoops();
		}

		protected void UpdateLoops() {
			GetEdMesh().MeshCache.MarkHintLoops(LoopIDs, EdLoopHint.All);
		}

		private void UpdateIslands() {
			GetEdMesh().MeshCache.UpdateAllUVIslandNew();
		}
	}
}
