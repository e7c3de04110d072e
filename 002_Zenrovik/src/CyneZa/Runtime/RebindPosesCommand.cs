/*
 * Rebuilds the source mesh's bind poses, then fully rebuilds the mesh, while backup and restore
 * are left to RiggingCommand.
 */
using Zenrovik.UModeler;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{

    public class RebindPosesCommand : RiggingCommand
    {
        public Vector3[] backupPositions;

        public override EdBuildHint BuildHint => EdBuildHint.All;

        public override void BackupData()
        {
            base.BackupData();
        }

        public override void RestoreData()
        {
            base.RestoreData();
        }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            // The bind poses are rebuilt before Build(true), so the build already uses the new
            // poses.
            GetModeler().SourceMesh.BuildBindPoses();
            GetModeler().SourceMesh.Build(true);
        }
    }

}
