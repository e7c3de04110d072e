/*
 * Applies one brush stroke of bone-weight painting for a single bone as a shelf command.
 * StartModify is called once for each touched vertex. It captures that vertex's original weight
 * for SelectedBoneIndex and, for Blur, the average of its neighbours' backed-up weights. Assign
 * then recomputes target weights from those captured values and stages them in the parallel
 * VertexIDs and VertexWeights lists. When the shelf runs ModifyElement, UpdateBoneWeight backs up
 * and writes each staged weight to the vertex pool, then empties both lists, so each run applies
 * only what was staged since the previous one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class BoneWeightBrushCommand : EdMeshShelfCommand, IEdMeshShelfExecutor
    {
        public enum WeightBrushType
        {
            Mix,
            Add,
            Subtract,
            Blur,
            Lighten,
            Darken,
        }
        public override EdBuildHint BuildHint { get { return EdBuildHint.Weight; } }
        /// <summary>
        /// Parallel to VertexWeights: entry i of each list describes the same vertex, and both are
        /// emptied after every UpdateBoneWeight.
        /// </summary>
        public List<int> VertexIDs { get; set; } = new List<int>();
        public List<float> VertexWeights { get; set; } = new List<float>();

        public int SelectedBoneIndex { get; set; }
        public WeightBrushType BrushType { get; set; }
        /// <summary>
        /// Weight each vertex had for the selected bone when StartModify saw it. Assign always
        /// blends from this value, so repeated Assign calls in one stroke recompute the result
        /// rather than compound it.
        /// </summary>
        public Dictionary<int, float> startValue = new Dictionary<int, float>();
        /// <summary>
        /// Blur target for each vertex, the averaged neighbour weight computed in StartModify; it
        /// is filled only for the Blur brush.
        /// </summary>
        public Dictionary<int, float> endValue = new Dictionary<int, float>();
        public BoneWeightBrushCommand(WeightBrushType inBrushType, int inSelectedBoneIndex)
        {
            BrushType = inBrushType;
            SelectedBoneIndex = inSelectedBoneIndex;
        }
        /// <summary>
        /// newVertices maps a vertex ID to a per-vertex strength, and inWeight is the brush target
        /// weight. Every key must already have gone through StartModify, or the startValue lookup
        /// throws.
        /// </summary>
        public void Assign(Dictionary<int, float> newVertices, float inWeight, int inSelectedBoneIndex)
        {
            GetShelf().SetShelfStageClear(EdMeshShelf.ShelfStage.ModifyElement);
            SelectedBoneIndex = inSelectedBoneIndex;
            foreach (var item in newVertices)
            {
                float orgWeight = startValue[item.Key];
                // Linear search; -1 means the vertex is not staged yet and is appended below.
                int listIndex = VertexIDs.IndexOf(item.Key);
                float newWeight = orgWeight;
                switch (BrushType)
                {
                    case WeightBrushType.Add:
                        // Example: inWeight 0.5, strength 0.4 and original 0.9 give 0.2 + 0.9 =
                        // 1.1, which is clamped to 1.
                        newWeight = (inWeight * item.Value) + orgWeight;
                        if (newWeight > 1)
                            newWeight = 1;
                        break;
                    case WeightBrushType.Subtract:
                        newWeight = orgWeight - (inWeight * item.Value);
                        if (newWeight < 0)
                            newWeight = 0;
                        break;
                    case WeightBrushType.Blur: 
                        // Moves the original weight toward the neighbour average by the strength:
                        // average 0.4, original 0.8 and strength 0.5 give 0.2 + 0.4 = 0.6.
                        newWeight = (endValue[item.Key] * item.Value) + (orgWeight * (1 - item.Value));
                        break;
                    case WeightBrushType.Mix:
                        // Linear blend toward inWeight: inWeight 1, strength 0.25 and original 0.2
                        // give 0.25 + 0.15 = 0.4.
                        newWeight = (inWeight* item.Value) + (orgWeight * (1 - item.Value));
                        break;
                    case WeightBrushType.Lighten:
                        // Only raises weights that are below the target, and never past it: target
                        // 0.6, strength 0.5 and original 0.2 give 0.5, while an original of 0.7
                        // stays 0.7.
                        if (inWeight > newWeight)
                        {
                            newWeight = (inWeight * item.Value) + orgWeight;
                            if (newWeight > inWeight)
                                newWeight = inWeight;
                        }
                        break;
                    case WeightBrushType.Darken:
                        // Only lowers weights that are above the target, and clamps at it: target
                        // 0.3, strength 0.5 and original 0.8 give 0.8 - 0.15 = 0.65, while an
                        // original of 0.2 stays 0.2.
                        if (inWeight < newWeight)
                        {
                            newWeight = orgWeight - (inWeight * item.Value);
                            if (newWeight < inWeight)
                                newWeight = inWeight;
                        }
                        break;
                }
                if (listIndex != -1)
                {
                    VertexWeights[listIndex] = newWeight;
                }
                else
                {
                    VertexIDs.Add(item.Key);
                    VertexWeights.Add(newWeight);
                }
            }

        }
        /// <summary>
        /// Call this once for each vertex per command, before Assign touches that vertex. A second
        /// call with the same ID throws, because Dictionary.Add rejects duplicates.
        /// </summary>
        public void StartModify(int vertexID)
        {
            float selectedBoneWeight = GetEdMesh().VertexPool.GetBoneWeight(vertexID, SelectedBoneIndex);
            // A result of -1 is stored as 0.
            startValue.Add(vertexID, selectedBoneWeight == -1 ? 0 : selectedBoneWeight);



            float totalWeight = 0;
            int totalCount = 0;
            
                
            if (BrushType == WeightBrushType.Blur)
            {
                // For each edge the iterator yields at vertexID, reads the other endpoint's
                // backed-up weights, so the average uses weights captured before this stroke wrote
                // anything.
                foreach (var item in new DiskEdgeIter(GetEdMesh(), vertexID))
                {
                    EdEdgeHelper edge = new EdEdgeHelper(GetEdMesh(), item);
                    int UVAnotherVID = edge.GetAnotherVID(vertexID);
                    var backupWeight = GetShelf().GetBackupBoneWeight(UVAnotherVID);
                    // All four influence slots are checked, and only slots bound to the selected
                    // bone with a positive weight count. Example: neighbours holding 0.2 and 0.6,
                    // plus one without the bone, average to 0.8 / 2 = 0.4.
                    if (backupWeight.boneIndex0 == SelectedBoneIndex)
                    {
                        if(backupWeight.weight0 > 0)
                        {
                            totalWeight += backupWeight.weight0;
                            totalCount++;
                        }
                    }
                    if (backupWeight.boneIndex1 == SelectedBoneIndex)
                    {
                        if (backupWeight.weight1 > 0)
                        {
                            totalWeight += backupWeight.weight1;
                            totalCount++;
                        }
                    }
                    if (backupWeight.boneIndex2 == SelectedBoneIndex)
                    {
                         if (backupWeight.weight2 > 0)
                        {
                            totalWeight += backupWeight.weight2;
                            totalCount++;
                        }
                    }
                    if (backupWeight.boneIndex3 == SelectedBoneIndex)
                    {
                         if (backupWeight.weight3 > 0)
                        {
                            totalWeight += backupWeight.weight3;
                            totalCount++;
                        }
                    }
                }
                // With no qualifying neighbour, the Blur target is 0.
                if(totalCount != 0)
                    totalWeight /= totalCount;
                else
                    totalWeight = 0;
                endValue.Add(vertexID, totalWeight);
            }
        }
        /// <summary>
        /// Builds a command whose final weights are already known. Values are stored as given, with
        /// no brush math or clamping, and BrushType keeps its default value, Mix.
        /// </summary>
        public BoneWeightBrushCommand(Dictionary<int, float> inNewVertices, int inSelectedBoneIndex)
        {
            SelectedBoneIndex = inSelectedBoneIndex;
            foreach (var item in inNewVertices)
            {
                int listIndex = VertexIDs.IndexOf(item.Key);
                if (listIndex != -1)
                {
                    VertexWeights[listIndex] = item.Value;
                }
                else
                {
                    VertexIDs.Add(item.Key);
                    VertexWeights.Add(item.Value);
                }
            }
        }
        void IEdMeshShelfExecutor.KillElement()
        {
        }
        void IEdMeshShelfExecutor.CreateElement()
        {
        }
        void IEdMeshShelfExecutor.ModifyElement()
        {
            UpdateBoneWeight();
        }
        /// <summary>
        /// Returns true; of the executor steps, only ModifyElement does any work here.
        /// </summary>
        bool IEdMeshShelfExecutor.IsShelfOnly { get { return true; } }
        void IEdMeshShelfExecutor.InitailizeShelf() { }
        /// <summary>
        /// Each vertex is backed up on the shelf before its weight changes. Clearing the lists at
        /// the end means a later ModifyElement does nothing until Assign stages more weights.
        /// </summary>
        private void UpdateBoneWeight()
        {
            EdMeshShelf shelf = GetShelf();
            EdVertexPool vertexPool = shelf.GetEdMesh().VertexPool;
            shelf.RecordVertices(VertexIDs);
            for (int i = 0; i < VertexIDs.Count; i++)
            {
                shelf.BackupVertex(VertexIDs[i]);
                vertexPool.ControlBoneWeight(VertexIDs[i], SelectedBoneIndex, VertexWeights[i]);
            }
            // Flags the loops of the affected vertices with the BoneWeight hint once all writes
            // are done.
            GetEdMesh().MeshCache.MarkHintVerticesLoops(VertexIDs, EdLoopHint.BoneWeight);
            VertexIDs.Clear();
            VertexWeights.Clear();
        }
    }
}
