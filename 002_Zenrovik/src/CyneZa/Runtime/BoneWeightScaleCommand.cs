/*
 * Multiplies one bone's weight by a fixed factor on a set of vertices, as a modeler command.
 * BackupData saves each listed vertex into EdMeshBackup, OnExecute scales the weights, and the
 * loops of those vertices are then flagged with the BoneWeight hint. BuildHint reports Weight.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class BoneWeightScaleCommand : UMXModelerCommandBase
    {
        public BoneWeightScaleCommand() { }

        public BoneWeightScaleCommand(IEnumerable<int> inVertexIDs, int inBoneIndex, float inBoneScale)
        {
            // ToList copies the caller's sequence, so later changes to it don't reach the command.
            this.VertexIDs = inVertexIDs.ToList();
            this.BoneIndex = inBoneIndex;
            this.BoneScale = inBoneScale;
        }

        [field: SerializeField]
        public List<int> VertexIDs { get; set; }
        [field: SerializeField]
        public int BoneIndex { get; set; }
        [field: SerializeField]
        public float BoneScale { get; set; }

        public override EdBuildHint BuildHint => EdBuildHint.Weight;

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            foreach (int vertexID in this.VertexIDs)
            {
                float boneWeight = this.GetEdMesh().VertexPool.GetBoneWeight(vertexID, this.BoneIndex);
                // A weight of -1 marks a vertex with no weight for this bone, and such vertices
                // are left untouched. Otherwise, for example, a weight of 0.4 with BoneScale 0.5
                // is passed on as 0.2.
                if(boneWeight != -1)
                {
                    this.GetEdMesh().VertexPool.ControlBoneWeight(vertexID, BoneIndex, boneWeight * this.BoneScale);
                }
            }
            // Marking happens once, after the loop, and covers every listed vertex, including the
            // skipped ones.
            this.GetEdMesh().MeshCache.MarkHintVerticesLoops(this.VertexIDs, EdLoopHint.BoneWeight);
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
        }

        public override void BackupData()
        {
            foreach (int vertexID in this.VertexIDs)
            {
                this.EdMeshBackup.SaveVertex(vertexID, this.GetEdMesh());
            }
        }
    }
}
