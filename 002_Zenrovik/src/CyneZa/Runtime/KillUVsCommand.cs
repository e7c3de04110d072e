/*
 * Removes a list of UVs as one composite command. It first runs an ElemSelectionCommand, then adds
 * a KillUVCommand for each listed UV that is alive when it is reached. The build hint requests a
 * full rebuild.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class KillUVsCommand : UMXCompositeCommand
    {
        [field: SerializeField]
        public int[] UVIDs { get; set; }

        public override EdBuildHint BuildHint => EdBuildHint.All;

        public KillUVsCommand() { }

        public KillUVsCommand(List<int> inUVIDs)
        {
            // Copies the IDs into an array, so later changes to the caller's list have no effect;
            // a null list throws.
            UVIDs = inUVIDs.ToArray();
        }

        protected override void ExecuteCommandsImpl()
        {
			ExecuteAndAddCommand(new ElemSelectionCommand { ModelerMesh = GetModeler() });
            foreach (int uvid in UVIDs)
            {
                EdUVHelper uvHelper = new EdUVHelper(GetEdMesh(), uvid);
                if (uvHelper.IsAlive)
                {
                    ExecuteAndAddCommand(new KillUVCommand(uvid) { ModelerMesh = GetModeler() });
                }
            }
        }
    }
}
