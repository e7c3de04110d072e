/*
 * Merges the listed UVs that belong to the same mesh vertex into one UV per vertex.
 * ExecuteCommandsImpl groups the distinct UV IDs by vertex. For each group it keeps the first UV
 * as the anchor, repoints every loop using any UV in the group to it through SetLoopUVIDCommand,
 * and removes the rest with KillUVsCommand. The touched loops and faces are recorded so that
 * execute and undo can re-mark UV mapping hints and rebuild the UV islands.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class MergeUVCommand : UVEditorCompositeCommand
    {
        protected override void ExecuteCommandsImpl()
        {
            Dictionary<int, List<int>> vertexToUV = new Dictionary<int, List<int>>();
            LoopIDList = new List<int>();
            // Distinct keeps a UV listed twice from forming a group of two on its own.
            foreach (int uvid in UVIDList.Distinct())
            {
                int vertexID = GetEdMesh().UVPool.GetVertexID(uvid);
                if (!vertexToUV.ContainsKey(vertexID))
                {
                    vertexToUV.Add(vertexID, new List<int>());
                }
                vertexToUV[vertexID].Add(uvid);
            }
            HashSet<int> updatedFaces = new HashSet<int>();
            foreach (var mergedUVs in vertexToUV)
            {
                // A vertex with only one listed UV has nothing to merge and is skipped.
                if (mergedUVs.Value.Count > 1)
                {
                    List<int> mergedUVIDs = new List<int>(mergedUVs.Value);
                    HashSet<int> targetLoopIDs = new HashSet<int>();
                    int anchorUVID = mergedUVs.Value.First();
                    EdUVHelper uvHelper = new EdUVHelper(GetEdMesh(), anchorUVID);
                    int uvChannel = uvHelper.GetUVChannel();
                    // For example, the group [7, 9, 12] keeps 7 as the anchor, and the kill list
                    // becomes [9, 12].
                    mergedUVIDs.RemoveAt(0);
                    // This loop runs over the whole group, including the anchor, so the anchor's
                    // own loops are also put in the target set.
                    foreach (var mergeUID in mergedUVs.Value)
                    {
                        EdUVHelper uvHelper2 = new EdUVHelper(GetEdMesh(), mergeUID);
                        uvHelper2.AddAllLoopIDs(ref targetLoopIDs, uvChannel);
                    }

                    foreach (var loopID in targetLoopIDs)
                    {
                        updatedFaces.Add(GetEdMesh().LoopPool.GetFaceID(loopID));
                        LoopIDList.Add(loopID);
                    }

                    // Loops are repointed to the anchor before the other UVs are killed.
                    ExecuteAndAddCommand(new SetLoopUVIDCommand(uvChannel, targetLoopIDs, anchorUVID) { ModelerMesh = GetModeler() });
                    ExecuteAndAddCommand(new KillUVsCommand() { ModelerMesh = GetModeler(), UVIDs = mergedUVIDs.ToArray() });
                }
            }
            LoopIDList = LoopIDList.Distinct().ToList();
            // The touched faces are kept in a serialized field for UpdateIslands.
            faceUpdateBackup = updatedFaces.ToList();
            UpdateLoops();

        }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            base.OnExecute(commandContext);
            UpdateIslands();
        }

        private void UpdateIslands() {
            GetEdMesh().MeshCache.UpdateAllUVIslandNew();
            foreach (var faceID in faceUpdateBackup)
            {
                GetEdMesh().MeshCache.MarkHintFace(faceID, EdFaceHint.UVIsland);
            }
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            base.OnUndo(commandContext);
            UpdateLoops();
            UpdateIslands();
        }

        protected void UpdateLoops() {
            // LoopIDList is assigned only in ExecuteCommandsImpl, so it can be null here. SetDirty
            // runs in either case.
            if (LoopIDList != null && LoopIDList.Count > 0)
            {
                GetEdMesh().MeshCache.MarkHintLoops(LoopIDList, EdLoopHint.UVMapping);
            }
            GetModeler().SetDirty(UMXCommandModificationType.EdMesh, EdBuildHint.UVs, GetEdMesh());
        }

        [field: SerializeField]
        public List<int> UVIDList { get; set; }
        public List<int> LoopIDList { get; set; }

        [SerializeField]
        private List<int> faceUpdateBackup = new List<int>();

        public MergeUVCommand() {

        }

        public MergeUVCommand(IEnumerable<int> inUVIDList) {
            this.UVIDList = new List<int>(inUVIDList);
        }
    }
}
