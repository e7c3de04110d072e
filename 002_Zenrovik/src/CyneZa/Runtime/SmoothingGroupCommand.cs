/*
 * Base for commands that change face smoothing masks: execute saves each target face's current
 * mask and then calls the subclass's SetSmoothingMask, and undo writes the saved masks back. The
 * targets are FaceIDs, and the command reports both a selection and a mesh change.
 */
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
	public abstract class SmoothingGroupCommand : ElemSelectionCommand
	{
		[field: SerializeField]
		public int SmoothingGroupMask { get; set; }

		[UnityEngine.SerializeField]
		protected int[] originalFaceIDs;
		[UnityEngine.SerializeField]
		protected int[] originalFaceSmoothingMasks;

		public SmoothingGroupCommand()
		{
		}

		public SmoothingGroupCommand(RenderableElemIDs inDeselectedElems, int mask)
			: base(inDeselectedElems)
		{
			SmoothingGroupMask = mask;
		}

		public override UMXCommandModificationType ModificationType
		{
			get
			{
				return base.ModificationType | UMXCommandModificationType.EdMesh;
			}
		}

		public override EdBuildHint BuildHint
		{
			get
			{
				return EdBuildHint.All;
			}
		}

		protected void StoreSmoothingGroup()
		{
			// Cloned so later changes to FaceIDs cannot alter which faces undo restores; the masks
			// are read in the same order, so index i pairs up.
			originalFaceIDs = (FaceIDs.Clone() as int[]);
			originalFaceSmoothingMasks = originalFaceIDs.Select((int a) => GetEdMesh().FacePool.Get(a).smoothingMask).ToArray();
		}

		private void RevertSmoothingMask()
		{
			for (int i = 0; i < originalFaceIDs.Length; i++)
			{
				GetEdMesh().FacePool.SetSmoothingGroup(originalFaceIDs[i], originalFaceSmoothingMasks[i]);
			}
		}

		protected override void OnExecute(UMXCommandContext commandContext)
		{
			StoreSmoothingGroup();
			SetSmoothingMask();
		}

		protected abstract void SetSmoothingMask();

		protected override void OnUndo(UMXCommandContext commandContext)
		{
			RevertSmoothingMask();
		}
	}
}
