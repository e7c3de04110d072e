/*
 * Composite command that removes a set of holes from their faces. It optionally runs a selection
 * command first, then runs one KillHoleInFaceCommand per hole ID, in array order, adding each to
 * the composite. BackupData saves each listed hole, so FaceHoleIDs must be set before either step
 * runs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime {
    public class KillHolesInFaceCommand : UMXCompositeCommand {
        public override EdBuildHint BuildHint => EdBuildHint.All;
        protected override void ExecuteCommandsImpl() {
            if (DeselectAll) {
                ExecuteAndAddCommand(new ElemSelectionCommand() { ModelerMesh = GetModeler() });
            }

            foreach (int faceHoleID in FaceHoleIDs) {
                ExecuteAndAddCommand(new KillHoleInFaceCommand() { ModelerMesh = GetModeler(), FaceHoleID = faceHoleID });
            }
        }


        [field: SerializeField]
        public int[] FaceHoleIDs { get; set; }

        [field: SerializeField]
        public bool DeselectAll { get; set; } = true;

        public KillHolesInFaceCommand() {
        }
        public KillHolesInFaceCommand(List<int> inFaceHoleIDs, bool bInDeselectAll) {
            FaceHoleIDs = inFaceHoleIDs.ToArray();
            DeselectAll = bInDeselectAll;
        }

        public override void BackupData() {
            foreach (int it in FaceHoleIDs) {
                EdMeshBackup.SaveFaceHole(it, GetEdMesh());
            }
        }
    }
}
