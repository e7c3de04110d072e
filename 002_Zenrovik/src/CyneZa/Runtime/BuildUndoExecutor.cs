/*
 * Builds an editable mesh for a given build hint and records a small undo object that keeps only
 * the mesh's build version from before and after the build, rather than a full composite command.
 * When the recorded object is later deserialized, it invalidates the EdMesh cache and queues a
 * late EdMesh rebuild at whichever of the two versions its isUndo flag selects.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
	/// <summary>
	/// UMXCompositeCommandと異なり、一部のみを記録するBuildUndoを採用する。
	/// </summary>
	internal sealed class BuildUndoExecutor : ScriptableObject, ISerializationCallbackReceiver
	{
		[field: SerializeField]
		CyneZaEditableMesh modelerMesh { get; set; }

		[field: SerializeField]
		private EdBuildHint buildHint { get; set; }

		/// <summary>
		/// Build version of SourceMesh taken before SetDirty and Build; OnAfterDeserialize asks for
		/// it when isUndo is true.
		/// </summary>
		[field: SerializeField]
		private EdBuildVersion backupBuildVersion { get; set; }

		/// <summary>
		/// Set to true only around the recording call in Build and false afterwards, so a state
		/// captured during recording carries true and later states carry false.
		/// </summary>
		[field: SerializeField]
		private bool isUndo { get; set; }

		[field: SerializeField]
		private EdBuildVersion redoBuildVersion { get; set; }

		/// <summary>
		/// 呼び出して、modelerMeshのEdMeshをbuildHintでビルドする。
		/// undoはBuildUndoを利用する。
		/// </summary>
		/// <param name="inModelerMesh"></param>
		/// <param name="inBuildHint"></param>
		/// <param name="topologyChanged"></param>
		public static void Build(CyneZaEditableMesh inModelerMesh, EdBuildHint inBuildHint, bool topologyChanged = false)
		{
			BuildUndoExecutor undoExecutor = ScriptableObject.CreateInstance<BuildUndoExecutor>();
			undoExecutor.modelerMesh = inModelerMesh;
			undoExecutor.buildHint = inBuildHint;
			// Read before SetDirty and Build so it holds the pre-build version; the post-build one
			// is read after Build.
			undoExecutor.backupBuildVersion = inModelerMesh.SourceMesh.GetBuildVersion();
			undoExecutor.isUndo = true;
			inModelerMesh.SourceMesh.SetDirty(UMXCommandModificationType.EdMesh, inBuildHint);
			inModelerMesh.Build(topologyChanged);
			undoExecutor.redoBuildVersion = inModelerMesh.SourceMesh.GetBuildVersion();
			GameObjectDelegate.RecordCompleteObject(undoExecutor, "Build");
			undoExecutor.isUndo = false;
		}

		void ISerializationCallbackReceiver.OnAfterDeserialize()
		{
			// EdMeshビルドを行う。Undo処理の最後のビルドであり、SourceMeshに適合する状態にしなければならない。
			// モデラーメッシュがない状態のビルドは起き得ないので、必ずメッシュのビルドが可能であることを信用する。
			if (modelerMesh != null && modelerMesh.SourceMesh != null && modelerMesh.GetEdMesh() != null)
			{
				modelerMesh.GetEdMesh().InvalidateCache();
				// The rebuild is queued through UMXLateProcessor, not run inside the callback:
				// backupBuildVersion when isUndo is true, redoBuildVersion otherwise.
				UMXLateProcessor.EnqueueLateEdMeshBuilding(modelerMesh, modelerMesh.SourceMesh, UMXCommandModificationType.EdMesh, buildHint, isUndo ? backupBuildVersion : redoBuildVersion);
			}
		}

		void ISerializationCallbackReceiver.OnBeforeSerialize()
		{
		}
	}
}
