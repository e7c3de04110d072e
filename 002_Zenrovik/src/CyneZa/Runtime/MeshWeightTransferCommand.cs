/*
 * Copies skin weights from a SkinnedMeshRenderer onto the edited mesh as an undoable command. On
 * the first execution it matches each renderer bone, by name, to a bone index in the source mesh's
 * rigging data. MeshTransferUtil.MeshTransfer then calls TransferWeight for each target vertex,
 * and TransferWeight blends the sampled triangle's weights through MixWeights. An optional single
 * smoothing pass then mixes each vertex's weights with those of its edge neighbours. The final
 * weights and a rigging-data snapshot are stored so that redo replays them without sampling again,
 * while BackupData and RestoreData keep the pre-transfer weights for undo.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Zenrovik.CyneZa.Runtime
{
    // 웨이트 복사
    public class MeshWeightTransferCommand : RiggingCommand
    {
        /// <summary>
        /// Maps a position in the renderer's bones array to the matching bone index in the source
        /// rigging data. It is filled only on a first execution and is read by MixWeights to drop
        /// and renumber sampled bones. It is not serialized, and redo does not need it because redo
        /// replays the stored weights.
        /// </summary>
        private Dictionary<int, int> sourceIndexToIndex = new Dictionary<int, int>();
        /// <summary>
        /// The field: target makes Unity serialize each auto-property's backing field, so the
        /// transfer settings are kept with the command.
        /// </summary>
        [field: SerializeField] public SkinnedMeshRenderer SkinnedMeshRenderer { get; set; }
        [field: SerializeField] public Matrix4x4 LocalToWorldMatrix { get; set; }
        [field: SerializeField] public bool IsRaycast { get; set; } = false;
        [field: SerializeField] public float Range { get; set; }
        /// <summary>
        /// Strength of the smoothing pass: 0 or less skips it; otherwise the neighbours together
        /// contribute BlurWeight and the vertex itself contributes 1 - BlurWeight.
        /// </summary>
        [field: SerializeField] public float BlurWeight { get; set; }

        /// <summary>
        /// Weights from before the first execution, captured once for undo.
        /// </summary>
        [SerializeField]
        BoneWeight[] backupBoneWeights;

        /// <summary>
        /// Clone of the source rigging data taken at the start of the first execution; redo copies
        /// it back.
        /// </summary>
        [SerializeField]
        RiggingData transRiggingData;
        /// <summary>
        /// Final weights of the first execution, replayed on redo; the array is sized to the vertex
        /// pool's weight array at that time.
        /// </summary>
        [SerializeField]
        BoneWeight[] transBoneWeights;

        /// <summary>
        /// Leaves every setting at its default; SkinnedMeshRenderer must be assigned before
        /// execution, because OnExecute reads it without a null check.
        /// </summary>
        public MeshWeightTransferCommand() { }

        public MeshWeightTransferCommand(SkinnedMeshRenderer inSkinnedMeshRenderer, Matrix4x4 inLocalToWorldMatrix, float inRange, bool inIsRaycast, float inBlurWeight)
        {
            SkinnedMeshRenderer = inSkinnedMeshRenderer;
            LocalToWorldMatrix = inLocalToWorldMatrix;
            IsRaycast = inIsRaycast;
            Range = inRange;
            BlurWeight = inBlurWeight;
        }

        public override EdBuildHint BuildHint => EdBuildHint.All;

        public override void BackupData()
        {
            base.BackupData();
            // Only the first backup is kept, so a later BackupData call after the transfer cannot
            // overwrite the original weights.
            if (backupBoneWeights == null)
                backupBoneWeights = (BoneWeight[])base.GetEdMesh().VertexPool.BoneWeights.Clone();
        }

        public override void RestoreData()
        {
            base.RestoreData();
            if (backupBoneWeights != null)
            {
                // Copies into the pool's existing array in place instead of replacing it; that
                // array must be at least as long as the backup.
                System.Array.Copy(backupBoneWeights, base.GetEdMesh().VertexPool.BoneWeights, backupBoneWeights.Length);
            }
        }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            base.OnExecute(commandContext);
            // A first run samples the renderer, while a redo only restores what that run stored.
            if (commandContext.IsRedoing == false)
            {
                transBoneWeights = new BoneWeight[GetEdMesh().VertexPool.BoneWeights.Length];
                // Cloned before any weights change, so redo can return the rigging data to this
                // state.
                transRiggingData = GetModeler().SourceMesh.RiggingData.Clone();
                var sourceMesh = GetModeler().SourceMesh;
                RiggingData riggingData = null;
                RiggingData sourceRiggingData = sourceMesh.RiggingData;
                this.sourceIndexToIndex.Clear();
                // 샘플 됐던 Mesh 에 바운드 된 본 세팅
                riggingData = new RiggingData();
                // Built only to read the renderer's bone names in bones-array order, so index i
                // lines up with the bone indices used in the renderer mesh's BoneWeights.
                riggingData.SetTranform(null, SkinnedMeshRenderer.rootBone);
                riggingData.SetBindBonesName(SkinnedMeshRenderer.bones.ToList());
                List<Transform> bones = new List<Transform>();
                // 새로 입력된 본의 _bindBonesName 을 찾아서 sourceIndex를 찾아낸다. 
                for (int i = 0; i < riggingData.bindBonesName.Length; i++)
                {
                    var bindBoneName = riggingData.bindBonesName[i];
                    int sourceIndex = sourceRiggingData.FindUMXTRSIndex(bindBoneName);
                    // A bone with no name match is logged and left out of the map; MixWeights then
                    // discards its weight and renormalises the rest.
                    if (sourceIndex == -1)
                    {
                        Debug.LogError(string.Format("There is no Bone.[{0}]", bindBoneName));
                        continue;
                    }
                    this.sourceIndexToIndex.Add(i, sourceIndex);
                    bones.Add(sourceRiggingData.AllBonesTransform[sourceIndex]);
                }

                // TransferWeight is invoked once per target vertex and writes straight into the
                // vertex pool, so no result array is returned here.
                MeshTransferUtil.MeshTransfer(SkinnedMeshRenderer, 
                    sourceMesh.GetEdMesh(), 
                    sourceMesh.GetTM().localToWorldMatrix,
                    TransferWeight, 
                    Range, 
                    IsRaycast);

                // The loop body runs at most once, and only when BlurWeight is positive.
                for (int j = 0; BlurWeight > 0f && j < 1; j++)
                {
                    // Neighbours are read from this snapshot, so vertices smoothed earlier in the
                    // loop do not affect the ones that come later.
                    BoneWeight[] tmpBoneWeights = (BoneWeight[])GetEdMesh().VertexPool.BoneWeights.Clone();

                    float selfWeight = 1f - BlurWeight;

                    using (var itr = new VertexIter(GetEdMesh()).GetEnumerator())
                    {
                        while (itr.MoveNext())
                        {
                            var vid = itr.Current;
                            // Parallel lists: tmpIndices holds distinct bone indices and
                            // tmpWeights holds their summed weight.
                            List<int> tmpIndices = new List<int>();
                            List<float> tmpWeights = new List<float>();
                            int tmpVertexNum = 0;
                            // Visits every edge around vid; the far end of each edge is one
                            // neighbour, and tmpVertexNum counts them.
                            using (var itr2 = new DiskEdgeIter(GetEdMesh(), vid).GetEnumerator())
                            {
                                while (itr2.MoveNext())
                                {
                                    var eid = itr2.Current;
                                    EdEdgeHelper edge = new EdEdgeHelper(GetEdMesh(), eid);
                                    var avid = edge.GetAnotherVID(vid);
                                    var weight = tmpBoneWeights[avid];
                                    // A slot with index -1 or no positive weight is skipped; a
                                    // bone that appears again adds to its existing entry.
                                    if (weight.boneIndex0 != -1 && weight.weight0 > 0f)
                                    {
                                        int found = tmpIndices.IndexOf(weight.boneIndex0);
                                        if (found == -1)
                                        {
                                            tmpIndices.Add(weight.boneIndex0);
                                            tmpWeights.Add(weight.weight0);
                                        }
                                        else
                                        {
                                            tmpWeights[found] += weight.weight0;
                                        }
                                    }
                                    if (weight.boneIndex1 != -1 && weight.weight1 > 0f)
                                    {
                                        int found = tmpIndices.IndexOf(weight.boneIndex1);
                                        if (found == -1)
                                        {
                                            tmpIndices.Add(weight.boneIndex1);
                                            tmpWeights.Add(weight.weight1);
                                        }
                                        else
                                        {
                                            tmpWeights[found] += weight.weight1;
                                        }
                                    }
                                    if (weight.boneIndex2 != -1 && weight.weight2 > 0f)
                                    {
                                        int found = tmpIndices.IndexOf(weight.boneIndex2);
                                        if (found == -1)
                                        {
                                            tmpIndices.Add(weight.boneIndex2);
                                            tmpWeights.Add(weight.weight2);
                                        }
                                        else
                                        {
                                            tmpWeights[found] += weight.weight2;
                                        }
                                    }
                                    if (weight.boneIndex3 != -1 && weight.weight3 > 0f)
                                    {
                                        int found = tmpIndices.IndexOf(weight.boneIndex3);
                                        if (found == -1)
                                        {
                                            tmpIndices.Add(weight.boneIndex3);
                                            tmpWeights.Add(weight.weight3);
                                        }
                                        else
                                        {
                                            tmpWeights[found] += weight.weight3;
                                        }
                                    }
                                    ++tmpVertexNum;
                                }
                            }
                            // Turns the neighbour sum into an average scaled by BlurWeight.
                            // Example: with BlurWeight 0.25 and two neighbours fully on bone 5,
                            // bone 5 gets 2 × 0.25 / 2 = 0.25. A vertex with no edges skips this
                            // step and keeps only its own scaled weights.
                            if (tmpVertexNum > 0)
                            {
                                var t = BlurWeight / tmpVertexNum;
                                for (int i = 0; i < tmpWeights.Count; i++)
                                {
                                    tmpWeights[i] *= t;
                                }
                            }
                            {
                                // Adds the vertex's own weights scaled by 1 - BlurWeight.
                                // Continuing the example, an own weight of 1 on bone 7 adds 0.75,
                                // giving bone 5 at 0.25 and bone 7 at 0.75.
                                var weight = tmpBoneWeights[vid];
                                if (weight.boneIndex0 != -1 && weight.weight0 > 0f)
                                {
                                    int found = tmpIndices.IndexOf(weight.boneIndex0);
                                    if (found == -1)
                                    {
                                        tmpIndices.Add(weight.boneIndex0);
                                        tmpWeights.Add(weight.weight0 * selfWeight);
                                    }
                                    else
                                    {
                                        tmpWeights[found] += weight.weight0 * selfWeight;
                                    }
                                }
                                if (weight.boneIndex1 != -1 && weight.weight1 > 0f)
                                {
                                    int found = tmpIndices.IndexOf(weight.boneIndex1);
                                    if (found == -1)
                                    {
                                        tmpIndices.Add(weight.boneIndex1);
                                        tmpWeights.Add(weight.weight1 * selfWeight);
                                    }
                                    else
                                    {
                                        tmpWeights[found] += weight.weight1 * selfWeight;
                                    }
                                }
                                if (weight.boneIndex2 != -1 && weight.weight2 > 0f)
                                {
                                    int found = tmpIndices.IndexOf(weight.boneIndex2);
                                    if (found == -1)
                                    {
                                        tmpIndices.Add(weight.boneIndex2);
                                        tmpWeights.Add(weight.weight2 * selfWeight);
                                    }
                                    else
                                    {
                                        tmpWeights[found] += weight.weight2 * selfWeight;
                                    }
                                }
                                if (weight.boneIndex3 != -1 && weight.weight3 > 0f)
                                {
                                    int found = tmpIndices.IndexOf(weight.boneIndex3);
                                    if (found == -1)
                                    {
                                        tmpIndices.Add(weight.boneIndex3);
                                        tmpWeights.Add(weight.weight3 * selfWeight);
                                    }
                                    else
                                    {
                                        tmpWeights[found] += weight.weight3 * selfWeight;
                                    }
                                }
                            }
                            // Writes to the live pool rather than tmpBoneWeights, so the snapshot
                            // stays unsmoothed for the remaining vertices.
                            GetEdMesh().VertexPool.SetBoneWeight(vid, tmpIndices, tmpWeights);
                        }
                    }
                }
                System.Array.Copy(GetEdMesh().VertexPool.BoneWeights, transBoneWeights, transBoneWeights.Length);
            }
            else
            {
                // undo redo
                GetModeler().SourceMesh.RiggingData.Copy(transRiggingData);
                System.Array.Copy(transBoneWeights, base.GetEdMesh().VertexPool.BoneWeights, transBoneWeights.Length);
            }

            // Both the first run and redo flag the weight data in the mesh cache for a rebuild.
            GetEdMesh().MeshCache.MarkAllHints(EdBuildHint.Weight);
        }

        /// <summary>
        /// Blends the first three boneWeights entries by barycentric x, y and z, keeps only bones
        /// in sourceIndexToIndex, takes the four largest, renumbers them to source indices and
        /// normalises them to sum 1. Example: barycentric (0.5, 0.5, 0), corner 0 fully on bone 2,
        /// and corner 1 half on bone 2 and half on bone 3 give bone 2 = 0.5 + 0.25 = 0.75 and bone
        /// 3 = 0.25.
        /// </summary>
        void MixWeights(BoneWeight[] boneWeights, Vector3 barycentric, out List<int> indices, out List<float> weights)
        {
            Dictionary<int, float> tmpWeights = new Dictionary<int, float>();
            indices = new List<int>();
            weights = new List<float>();
            // Seeds every bone index that appears, including zero-weight slots, so the += steps
            // below never meet a missing key; such zero entries can still fill the remaining of
            // the four slots.
            for (int i = 0; i < 3; i++)
            {
                tmpWeights[boneWeights[i].boneIndex0] = 0;
                tmpWeights[boneWeights[i].boneIndex1] = 0;
                tmpWeights[boneWeights[i].boneIndex2] = 0;
                tmpWeights[boneWeights[i].boneIndex3] = 0;
            }
            for (int i = 0; i < 3; i++)
            {
                float factor = 0;

                switch (i)
                {
                    case 0:
                        factor = barycentric.x;
                        break;
                    case 1:
                        factor = barycentric.y;
                        break;
                    case 2:
                        factor = barycentric.z;
                        break;
                }
                tmpWeights[boneWeights[i].boneIndex0] += factor * boneWeights[i].weight0;
                tmpWeights[boneWeights[i].boneIndex1] += factor * boneWeights[i].weight1;
                tmpWeights[boneWeights[i].boneIndex2] += factor * boneWeights[i].weight2;
                tmpWeights[boneWeights[i].boneIndex3] += factor * boneWeights[i].weight3;
            }
            // The query is lazy and is enumerated twice; the dictionary does not change between
            // the two passes, so both see the same entries in the same order.
            var sorted = tmpWeights.Where((a) => this.sourceIndexToIndex.ContainsKey(a.Key))
                                    .OrderByDescending((x) => x.Value)
                                    .Take(4);
            float sum = 0;
            foreach (var item in sorted)
            {
                sum += item.Value;
            }
            if (sum <= 0f)
                return;
            foreach (var item in sorted)
            {
                indices.Add(this.sourceIndexToIndex[item.Key]);
                weights.Add((float)(item.Value / sum));
            }
        }

        /// <summary>
        /// Callback that MeshTransfer calls for each target vertex. A non-null vertices array marks
        /// a hit on the source mesh, and its weights are blended by MixWeights and applied. A miss,
        /// an empty bone map, or a blend with no kept weight gives the vertex the pool's default
        /// bind weight instead.
        /// </summary>
        void TransferWeight(Vector3[] vertices, Vector3[] normals, Vector4[] tangents, Vector2[] uv, Color[] colors, BoneWeight[] boneWeights, int[] indices, Vector3 barycentric, ref EdVertexHelper targetVertex)
        {
            if (vertices != null && sourceIndexToIndex.Count > 0) // hit vertex
            {
                MixWeights(boneWeights, barycentric, out var resultIndices, out var resultWeights);
                if (resultIndices.Count > 0)
                    this.ModelerMesh.GetEdMesh().VertexPool.ApplyBoneWeight(targetVertex.GetID(), resultIndices, resultWeights);
                else
                    this.ModelerMesh.GetEdMesh().VertexPool.SetBoneWeight(targetVertex.GetID(), this.ModelerMesh.GetEdMesh().VertexPool.defaultBindBoneWeight);
            }
            else
            {
                this.ModelerMesh.GetEdMesh().VertexPool.SetBoneWeight(targetVertex.GetID(), this.ModelerMesh.GetEdMesh().VertexPool.defaultBindBoneWeight);
            }
        }
    }
}
