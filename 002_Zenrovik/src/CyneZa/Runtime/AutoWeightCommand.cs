/*
 * Computes automatic skin weights for the edited mesh and stores them so the command can be undone
 * and redone. Vertices and normals are transformed by LocalToWorldMatrix, and faces are flattened
 * into a triangle index list. Parent–child bone pairs become segments, and each vertex is given
 * the bone of its nearest segment, with a penalty when the vertex faces away from that segment.
 * The weights are then blended across the boundaries between bone regions, normalized and written
 * into the vertex pool. OnExecute computes this once and keeps a rigging snapshot and the
 * resulting weights for redo, while BackupData and RestoreData keep the weights from before the
 * command for undo.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenrovik.CyneZa.Runtime;
using System.Linq;
using static Zenrovik.CyneZa.Runtime.AutoWeightCommand;

namespace Zenrovik.CyneZa.Runtime
{
    public class AutoWeightCommand : RiggingCommand
    {
        private Dictionary<int, int> sourceIndexToIndex = new Dictionary<int, int>();


        public override EdBuildHint BuildHint
        {
            get
            {
                return EdBuildHint.All;
            }
        }

        public AutoWeightCommand()
        {
        }

        /// <summary>
        /// Stores the world transform and the two tuning values that OnExecute later passes to
        /// ApplyAutoWeight.
        /// </summary>
        public AutoWeightCommand(Matrix4x4 inLocalToWorldMatrix, float blendWidth, float normalBias)
        {
            LocalToWorldMatrix = inLocalToWorldMatrix;
            BlendWidth = blendWidth;
            NormalBias = normalBias;
        }

        //VertexPool.BoneWeightsをbackupしておく
        [UnityEngine.SerializeField]
        private UnityEngine.BoneWeight[] backupBoneWeights;

        [field: SerializeField]
        public Matrix4x4 LocalToWorldMatrix { get; set; }

        [field: SerializeField]
        public float BlendWidth { get; set; }

        [field: SerializeField]
        public float NormalBias { get; set; }

        /// <summary>
        /// Clone of the rigging data taken on the first execution. IsExcludeWeight reads exclusion
        /// flags from it, and redo copies it back into the source mesh.
        /// </summary>
        [SerializeField]
        private RiggingData transRiggingData;

        /// <summary>
        /// Bone weights as they were after the first execution, copied back on redo so the weights
        /// are not computed again.
        /// </summary>
        [SerializeField]
        private BoneWeight[] transBoneWeights;
        /// <summary>
        /// The null check means only the first call takes a snapshot, so later calls keep the
        /// weights from before this command ran.
        /// </summary>
        public override void BackupData()
        {
            base.BackupData();
            if (this.backupBoneWeights == null)
            {
                this.backupBoneWeights = (UnityEngine.BoneWeight[])(this.GetEdMesh().VertexPool.BoneWeights.Clone());
            }
        }
        /// <summary>
        /// Copies the snapshot into the pool's existing array in place, so that array must be at
        /// least as long as the snapshot.
        /// </summary>
        public override void RestoreData()
        {
            base.RestoreData();
            if (this.backupBoneWeights != null)
            {
                Array.Copy(this.backupBoneWeights, this.GetEdMesh().VertexPool.BoneWeights, this.backupBoneWeights.Length);
            }
        }

        /// <summary>
        /// `lines` holds segments as consecutive (parent, child) pairs. Each vertex is projected
        /// onto each segment, and the projection parameter is clamped to the segment. When the
        /// vertex lies on the side its normal points away from, the distance is scaled up. For
        /// example, with dist 2, d -0.5 and normalBias 2, diff is 1 and the distance becomes 4. The
        /// returned value is an index into `bindbones`, which grows in the order bones are first
        /// chosen.
        /// </summary>
        private static int FindNearestBone(Vector3 p, Vector3 n, List<RiggingBoneTree.RiggingBone> lines, List<RiggingBoneTree.RiggingBone> bindbones, float normalBias)
        {
            float mindist = -1.0f;
            RiggingBoneTree.RiggingBone nearbone = null;

            for (int i = 0; i < lines.Count; i += 2)
            {
                Vector3 p0 = lines[i].pos;
                Vector3 p1 = lines[i + 1].pos;
                Vector3 pd = p1 - p0;
                // pd cannot be zero here because ApplyAutoWeight drops zero-length segments, so
                // this division is defined.
                float t = Vector3.Dot(p - p0, pd) / Vector3.Dot(pd, pd);
                Vector3 nearestpoint = Vector3.Lerp(p0, p1, Mathf.Clamp01(t));
                float dist = Vector3.Distance(nearestpoint, p);
                float d = Vector3.Dot(Vector3.Normalize(p - nearestpoint), n);
                float diff = Mathf.Max(0, -d) * normalBias;
                dist *= 1.0f + diff;

                if (nearbone == null || dist < mindist)
                {
                    mindist = dist;
                    // A projection past the child end picks the child bone; otherwise the segment
                    // is credited to the parent.
                    nearbone = (t >= 1.0f ? lines[i + 1] : lines[i]);
                }
            }

            var idx = bindbones.IndexOf(nearbone);
            if (idx == -1)
            {
                bindbones.Add(nearbone);
                return bindbones.Count - 1;
            }

            return idx;
        }

        /// <summary>
        /// Orders the pair so the smaller value sits in the low 32 bits. For example, (7,3) and
        /// (3,7) both give 3 + (7 &lt;&lt; 32), so an undirected pair has a single key.
        /// </summary>
        static ulong Hash(int idx1, int idx2)
        {
            if (idx1 <= idx2)
                return ((ulong)idx1) + (((ulong)idx2) << 32);
            else
                return Hash(idx2, idx1);
        }

        /// <summary>
        /// Triangles that share an edge produce the same key, so each undirected edge ends up in
        /// the set only once.
        /// </summary>
        static void AddEdge(HashSet<ulong> list, int idx1, int idx2)
        {
            ulong h = Hash(idx1, idx2);
            if (!list.Contains(h))
            {
                list.Add(h);
            }
        }

        /// <summary>
        /// Needs at least one point. The point lists built in BlurBlendWeights always receive a
        /// point when they are created.
        /// </summary>
        static float MinDistance(Vector3 v, List<Vector3> point)
        {
            float dist = Vector3.Distance(v, point[0]);
            for (int i = 1; i < point.Count; i++)
            {
                dist = Mathf.Min(dist, Vector3.Distance(v, point[i]));
            }
            return dist;
        }

        /// <summary>
        /// For vertices of one bone region that lie within `length` of a boundary midpoint, adds a
        /// weight toward `bone` in the first empty slot. A vertex that already has `bone` is
        /// skipped. When all four slots are used, nothing is added.
        /// </summary>
        static void SpreadWeight(Vector3[] vertices, BoneWeight[] boneweight, List<int> vtx, List<Vector3> point, int bone, float length)
        {
            for (int i = 0; i < vtx.Count; i++)
            {
                int j = vtx[i];
                float dist = MinDistance(vertices[j], point);
                if (dist <= length)
                {
                    if (boneweight[j].weight0 > 0f && boneweight[j].boneIndex0 == bone) continue;
                    if (boneweight[j].weight1 > 0f && boneweight[j].boneIndex1 == bone) continue;
                    if (boneweight[j].weight2 > 0f && boneweight[j].boneIndex2 == bone) continue;
                    if (boneweight[j].weight3 > 0f && boneweight[j].boneIndex3 == bone) continue;
                    // The falloff is cubic. For example, dist 0.5 with length 1 gives (0.5)^3 =
                    // 0.125, and dist equal to length gives 0, which leaves that slot counted as
                    // empty.
                    float w = Mathf.Pow(1.0f - dist / length, 3.0f);
                    if (boneweight[j].weight0 == 0f)
                    {
                        boneweight[j].boneIndex0 = bone;
                        boneweight[j].weight0 = w;
                    }
                    else if (boneweight[j].weight1 == 0f)
                    {
                        boneweight[j].boneIndex1 = bone;
                        boneweight[j].weight1 = w;
                    }
                    else if (boneweight[j].weight2 == 0f)
                    {
                        boneweight[j].boneIndex2 = bone;
                        boneweight[j].weight2 = w;
                    }
                    else if (boneweight[j].weight3 == 0f)
                    {
                        boneweight[j].boneIndex3 = bone;
                        boneweight[j].weight3 = w;
                    }
                }
            }
        }

        /// <summary>
        /// Every entry in `boneindex` must be below `boundcount`, because it indexes `bonelist`.
        /// Each vertex starts fully bound to its own bone. Edges whose endpoints belong to
        /// different bones contribute their midpoints to a list keyed by that bone pair, and
        /// weights are spread from those midpoints into both regions.
        /// </summary>
        static BoneWeight[] BlurBlendWeights(Vector3[] vertices, int[] boneindex, int boundcount, int[] triangles, float blendlength)
        {
            var bonelist = new List<int>[boundcount];
            for (int i = 0; i < boundcount; i++)
            {
                bonelist[i] = new List<int>();
            }

            var boneweight = new BoneWeight[vertices.Length];

            for (int i = 0; i < vertices.Length; i++)
            {
                bonelist[boneindex[i]].Add(i);
                boneweight[i].weight0 = 1f;
                boneweight[i].boneIndex0 = boneindex[i];
            }

            if (blendlength > 0f)
            {
                HashSet<ulong> edgelist = new HashSet<ulong>();
                for (int i = 0; i < triangles.Length; i += 3)
                {
                    AddEdge(edgelist, triangles[i], triangles[i + 1]);
                    AddEdge(edgelist, triangles[i + 1], triangles[i + 2]);
                    AddEdge(edgelist, triangles[i + 2], triangles[i]);
                }

                var pointlist = new Dictionary<ulong, List<Vector3>>();
                foreach (ulong edge in edgelist)
                {
                    // Decodes the edge key back into its two vertex indices, with the smaller
                    // index in the low half.
                    int idx1 = (int)(edge & 0xffffffff);
                    int idx2 = (int)(edge >> 32);
                    if (boneindex[idx1] != boneindex[idx2])
                    {
                        List<Vector3> v;
                        ulong h = Hash(boneindex[idx1], boneindex[idx2]);
                        if (!pointlist.TryGetValue(h, out v))
                        {
                            v = new List<Vector3>();
                            pointlist.Add(h, v);
                        }

                        var pointInBetween = (vertices[idx1] + vertices[idx2]) * 0.5f;
                        v.Add(pointInBetween);
                    }
                }

                foreach (KeyValuePair<ulong, List<Vector3>> p in pointlist)
                {
                    // The key is a bone pair here, so each side of the boundary receives weight
                    // toward the other side's bone.
                    int idx1 = (int)(p.Key & 0xffffffff);
                    int idx2 = (int)(p.Key >> 32);

                    SpreadWeight(vertices, boneweight, bonelist[idx1], p.Value, idx2, blendlength);
                    SpreadWeight(vertices, boneweight, bonelist[idx2], p.Value, idx1, blendlength);
                }
            }

            // weight0 starts at 1 and no spread weight is negative, so total is at least 1 and the
            // division is defined. For example, weights 1 and 0.125 become about 0.889 and 0.111.
            for (int i = 0; i < boneweight.Length; i++)
            {
                var bw = boneweight[i];
                float total = bw.weight0 + bw.weight1 + bw.weight2 + bw.weight3;
                bw.weight0 /= total;
                bw.weight1 /= total;
                bw.weight2 /= total;
                bw.weight3 /= total;
                boneweight[i] = bw;
            }

            return boneweight;
        }

        /// <summary>
        /// Reads the snapshot field, so OnExecute must have set transRiggingData before this
        /// overload is used.
        /// </summary>
        private bool IsExcludeWeight(RiggingBoneTree.RiggingBone bone)
        {
            return IsExcludeWeight(bone, this.transRiggingData);
        }

        /// <summary>
        /// Finds the bone by its transform in AllBonesTransform and reads the extra data at the
        /// same index. A bone that is not found, or that has no AutoWeightBoneExtraData, counts as
        /// not excluded.
        /// </summary>
        private bool IsExcludeWeight(RiggingBoneTree.RiggingBone bone, RiggingData transRiggingData)
        {
            int index = Array.IndexOf(transRiggingData.AllBonesTransform, bone.transform);
            if (index != -1)
            {
                AutoWeightBoneExtraData boneTransform = transRiggingData.RiggingExtraDataCollection[index].GetExtraData<AutoWeightBoneExtraData>();

                if (boneTransform != null)
                {
                    return boneTransform.IsExclude;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns false and leaves the weights untouched only when every bone is excluded and no
        /// segment could be formed.
        /// </summary>
        private bool ApplyAutoWeight(float blurrange, float normalBias)
        {
            SourceMesh sourceMesh = GetModeler().SourceMesh;
            EdMesh edmesh = sourceMesh.GetEdMesh();
            RiggingData rigginData = sourceMesh.RiggingData;

            // The first pass counts vertices so the arrays can be sized. `vertindex` then maps
            // each vertex ID to its compact position in that iteration order.
            int vcount = 0;
            foreach (int _ in new VertexIter(edmesh))
            {
                vcount++;
            }

            Vector3[] vertices = new Vector3[vcount];
            Vector3[] normals = new Vector3[vcount];
            Dictionary<int, int> vertindex = new Dictionary<int, int>();
            int idx = 0;
            foreach (int i in new VertexIter(edmesh))
            {
                EdVertexHelper vertice = new EdVertexHelper(edmesh, i);
                Vector3 v = LocalToWorldMatrix.MultiplyPoint3x4(vertice.Pos);
                Vector3 n = LocalToWorldMatrix.MultiplyVector(vertice.GetVertexNormal());
                vertices[idx] = v;
                normals[idx] = n;
                vertindex.Add(i, idx);
                idx++;
            }

            // Counts the triangle indices first so the flat index array can be allocated at its
            // exact size.
            int tcount = 0;
            foreach (int f in new FaceIter(edmesh))
            {
                EdFaceHelper face = new EdFaceHelper(edmesh, f);
                int triangleCount = edmesh.MeshCache.GetTriangleCount(edmesh, f);
                tcount += triangleCount * 3;
            }

            int[] triangles = new int[tcount];
            idx = 0;
            foreach (int f in new FaceIter(edmesh))
            {
                EdFaceHelper face = new EdFaceHelper(edmesh, f);
                int triangleCount = edmesh.MeshCache.GetTriangleCount(edmesh, f);
                if (triangleCount > 0)
                {
                    // Writes the face's loop indices at offset idx. The loop below converts each
                    // loop to its vertex ID and then to its compact index.
                    edmesh.MeshCache.GetTriangeIndexRange(f, ref triangles, idx);
                    idx += triangleCount * 3;
                }
            }
            for (int i = 0; i < tcount; i++)
            {
                triangles[i] = vertindex[edmesh.LoopPool.GetVertexID(triangles[i])];
            }


            // Builds segments from each parent–child pair. Pairs with an excluded end, and pairs
            // whose ends share a position, are left out.
            RiggingBoneTree.RiggingBone[] bones = rigginData.BoneTree.RiggingBones.ToArray();
            List<RiggingBoneTree.RiggingBone> lines = new List<RiggingBoneTree.RiggingBone>();
            for (int i = 0; i < bones.Length; i++)
            {
                for (int j = 0; j < bones[i].childrenIndex.Count; j++)
                {
                    RiggingBoneTree.RiggingBone child = bones[i].GetChildren(rigginData.BoneTree.RiggingBones, j);

                    if (
                        !IsExcludeWeight(bones[i])
                        && !IsExcludeWeight(child)
                        && Vector3.Distance(bones[i].pos, child.pos) != 0.0f)
                    {
                        lines.Add(bones[i]);
                        lines.Add(child);
                    }
                }
            }
            List<RiggingBoneTree.RiggingBone> bindbones = new List<RiggingBoneTree.RiggingBone>();
            int[] boneindex = new int[vertices.Length];

            // Without any segment, the first non-excluded bone takes every vertex, giving it local
            // index 0.
            if (lines.Count > 0)
            {
                for (int i = 0; i < vertices.Length; i++)
                {
                    boneindex[i] = FindNearestBone(vertices[i], Vector3.Normalize(normals[i]), lines, bindbones, normalBias);
                }
            }
            else
            {
                for (int i = 0; i < bones.Length; i++)
                {
                    if (!IsExcludeWeight(bones[i]))
                    {
                        bindbones.Add(bones[i]);
                        break;
                    }
                }
                if (bindbones.Count == 0)
                {
                    return false;
                }
                for (int i = 0; i < vertices.Length; i++)
                {
                    boneindex[i] = 0;
                }
            }

            List<Transform> bonetransform = new List<Transform>();
            for (int i = 0; i < bindbones.Count; i++)
            {
                bonetransform.Add(bindbones[i].transform);
            }

            rigginData.RebindDefaultPoses();

            // Maps local bindbone indices to rigging bone indices. boundcount ends as the largest
            // index, and the +1 below turns it into a size. For example, indices 4 and 1 give 5
            // region lists.
            int[] boneindex2 = new int[bindbones.Count];
            int boundcount = 0;
            for (int i = 0; i < bindbones.Count; i++)
            {
                boneindex2[i] = rigginData.GetBoneIndex(bindbones[i].transform);
                boundcount = Mathf.Max(boundcount, boneindex2[i]);
            }
            for (int i = 0; i < vertices.Length; i++)
            {
                boneindex[i] = boneindex2[boneindex[i]];
            }

            BoneWeight[] bw = BlurBlendWeights(vertices, boneindex, boundcount + 1, triangles, blurrange);

            // Walks vertices in the same VertexIter order used to fill `vertices`, so idx lines up
            // with the computed weights.
            idx = 0;
            foreach (int i in new VertexIter(edmesh))
            {
                edmesh.VertexPool.SetBoneWeight(i, bw[idx++]);
            }

            GetEdMesh().MeshCache.MarkAllHints(EdBuildHint.Weight);

            return true;
        }

        /// <summary>
        /// On the first run, the rigging snapshot must be cloned before ApplyAutoWeight, because
        /// exclusion checks read it. The result is then copied into transBoneWeights. If
        /// ApplyAutoWeight returns false, the copy holds the unchanged weights. Redo restores both
        /// stored values instead of computing again.
        /// </summary>
        protected override void OnExecute(UMXCommandContext commandContext)
        {
            base.OnExecute(commandContext);
            if (!commandContext.IsRedoing)
            {
                this.transRiggingData = GetModeler().SourceMesh.RiggingData.Clone();

                this.transBoneWeights = new UnityEngine.BoneWeight[this.GetEdMesh().VertexPool.BoneWeights.Length];
                this.ApplyAutoWeight(this.BlendWidth, this.NormalBias);

                Array.Copy(this.GetEdMesh().VertexPool.BoneWeights, this.transBoneWeights, this.transBoneWeights.Length);
            }
            else
            {
                GetModeler().SourceMesh.RiggingData.Copy(this.transRiggingData);
                Array.Copy(this.transBoneWeights, this.GetEdMesh().VertexPool.BoneWeights, this.transBoneWeights.Length);
            }

            this.GetEdMesh().MeshCache.MarkAllHints(EdBuildHint.Weight);
        }

        /// <summary>
        /// Counts non-excluded bones using the live rigging data rather than the snapshot, so it
        /// can be called before the command executes.
        /// </summary>
        public int CountBones()
        {
            SourceMesh sourceMesh = this.GetModeler().SourceMesh;
            EdMesh edmesh = sourceMesh.GetEdMesh();

            RiggingData rigginData = sourceMesh.RiggingData;

            RiggingBoneTree.RiggingBone[] bones = rigginData.BoneTree.RiggingBones.ToArray();

            int count = 0;
            for (int i = 0; i < bones.Length; i++)
            {
                if (!this.IsExcludeWeight(bones[i], rigginData))
                {
                    count++;
                }
            }

            return count;
        }
    }
}
