/*
 * Composite command that extrudes a set of faces. When SelectFaces is set, it then selects the
 * faces the extrude detached. Each step is executed and added to the composite, and BackupData
 * saves every input face.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Zenrovik.CyneZa.Runtime
{
    public class PreExtrudeFacesCommand : UMXCompositeCommand
    {
        [field: SerializeField]
        public int[] FaceIDs { get; set; }

        [field: SerializeField]
        public bool SelectFaces { get; set; } = true;

        public override EdBuildHint BuildHint => EdBuildHint.All;

        public PreExtrudeFacesCommand(List<int> inFaceIDs, bool bInSelectFaces = true)
        {
            FaceIDs = inFaceIDs.ToArray();
            SelectFaces = bInSelectFaces;
        }

        protected override void ExecuteCommandsImpl()
        {
            // A separate list is passed to Assign, so FaceIDs is not handed over directly.
            List<int> selected = new List<int>(FaceIDs);

            ExtrudeCommand extrudeCommand = new ExtrudeCommand() { ModelerMesh = GetModeler() };
            // Assign and UpdateMesh run after the extrude has been executed and added.
            // DetachedFaceIDs is read below only after UpdateMesh.
            ExecuteAndAddCommand(extrudeCommand);
            extrudeCommand.Assign(selected);
            extrudeCommand.UpdateMesh();

            if (SelectFaces)
            {
                ElemSelectionCommand elemCommand = new ElemSelectionCommand(
                    new RenderableElemIDs(null, null, extrudeCommand.DetachedFaceIDs, null, null)) { ModelerMesh = GetModeler() };
                ExecuteAndAddCommand(elemCommand);
            }
        }

        public override void BackupData()
        {
            foreach (int eachFaceID in FaceIDs)
            {
                EdMeshBackup.SaveFace(eachFaceID, GetEdMesh());
            }
        }
    }
}
