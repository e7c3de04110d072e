/*
 * Editor command that gives every vertex in VertexIDs the same BoneIndex and BoneWeight through
 * VertexPool.ControlBoneWeight. It then marks those vertices' loops in MeshCache with
 * EdLoopHint.BoneWeight, once for the whole list. BackupData records each listed vertex through
 * EdMeshBackup.SaveVertex. The parameterless constructor leaves VertexIDs null until it is
 * assigned.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class BoneWeightCommand : UMXModelerCommandBase
    {
        public override EdBuildHint BuildHint => EdBuildHint.Weight;

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            foreach (var v in VertexIDs)
            {
                GetEdMesh().VertexPool.ControlBoneWeight(v, BoneIndex, BoneWeight);
            }
            GetEdMesh().MeshCache.MarkHintVerticesLoops(VertexIDs, EdLoopHint.BoneWeight);
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
        }

        [field: UnityEngine.SerializeField]
        public List<int> VertexIDs { get; set; }
        [field: UnityEngine.SerializeField]
        public int BoneIndex { get; set; }
        [field: UnityEngine.SerializeField]
        public float BoneWeight { get; set; }

        public BoneWeightCommand() { }
        public BoneWeightCommand(IEnumerable<int> inVertexIDs, int inBoneIndex, float inBoneWeight)
        {
            // ToList copies the sequence, so later changes to the caller's collection do not alter
            // the command.
            VertexIDs = inVertexIDs.ToList();
            BoneIndex = inBoneIndex;
            BoneWeight = inBoneWeight;
        }

        public override void BackupData()
        {
            foreach (var vid in VertexIDs)
            {
                EdMeshBackup.SaveVertex(vid, GetEdMesh());
            }
        }
    }
}
