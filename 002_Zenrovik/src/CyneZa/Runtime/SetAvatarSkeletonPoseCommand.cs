/*
 * A command bound to a CyneZaEditableMesh. The two-argument constructor stores the modeler mesh
 * and reads its SourceMesh, discarding the value.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime 
{
    public class SetAvatarSkeletonPoseCommand : UMXModelerCommandBase
    {
        protected override void OnExecute(UMXCommandContext commandContext)
        {
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
        }

        public SetAvatarSkeletonPoseCommand() { }
        public SetAvatarSkeletonPoseCommand(CyneZaEditableMesh modelerMesh, int inBoneIndex)
        {
            base.ModelerMesh = modelerMesh;
            _ = base.ModelerMesh.SourceMesh;
        }
    }
}
