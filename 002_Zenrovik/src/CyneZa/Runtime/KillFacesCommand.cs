/*
 * Deletes a set of faces as one composite command. If DeselectAll is set, it first runs an
 * ElemSelectionCommand given only the modeler. It then runs one KillFaceCommand per face ID, in
 * array order, and adds each to the composite.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class KillFacesCommand : UMXCompositeCommand
    {
        public KillFacesCommand() { }

        public KillFacesCommand(IEnumerable<int> inFaceIDs, bool bInDeselectAll)
        {
            this.FaceIDs = inFaceIDs.ToArray();
            this.DeselectAll = bInDeselectAll;
        }

        [field: SerializeField]
        public int[] FaceIDs { get; set; }
        /// <summary>
        /// DeselectAll stays true unless the second constructor sets it; the parameterless
        /// constructor keeps the default.
        /// </summary>
        public bool DeselectAll = true;

        public override EdBuildHint BuildHint => EdBuildHint.All;

        protected override void ExecuteCommandsImpl()
        {
            if (this.DeselectAll)
            {
                ExecuteAndAddCommand(new ElemSelectionCommand { ModelerMesh = this.GetModeler() });
            }

            foreach (int faceID in this.FaceIDs)
            {
                ExecuteAndAddCommand(new KillFaceCommand(faceID) { ModelerMesh = this.GetModeler() });
            }
        }
    }
}
