/*
 * Sets the rigging's model transform and root bone. Undo comes from the base class restoring its
 * rigging snapshot, and the build hint asks for a full rebuild.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
	public class RiggingRootChangeCommand : RiggingCommand
	{
		public override EdBuildHint BuildHint
		{
			get
			{
				return EdBuildHint.All;
			}
		}

		[field: SerializeField]
		public Transform ModelTransform { get; set; }

		[field: SerializeField]
		public Transform RootBone { get; set; }

		public RiggingRootChangeCommand()
		{
		}

		public RiggingRootChangeCommand(Transform inModelTransform, Transform inRootBone)
		{
			ModelTransform = inModelTransform;
			RootBone = inRootBone;
		}

		protected override void OnExecute(UMXCommandContext commandContext)
		{
			GetModeler().SourceMesh.RiggingData.SetTranform(ModelTransform, RootBone);
		}
	}
}
