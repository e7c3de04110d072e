/*
 * Mirrors skin weights across MirrorPlane. A vertex on the non-positive side of the plane,
 * including one on it, looks for the vertex at its reflected position on the other side, within
 * 0.01. If one is found, the vertex takes that vertex's bone weight, with each bone index swapped
 * for its mirror bone. Mirror bones are paired by scanning later bones for one that shares a
 * parent path and passes UMXUtility.MirrorBone on the names. The first execution computes the
 * result and stores the new weights plus a clone of the rigging data; redo copies those back
 * instead of recomputing. BackupData and RestoreData handle undo with a full bone-weight snapshot.
 */
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class WeightMirrorCommand : RiggingCommand
    {
        [field: SerializeField]
        public PlaneEx MirrorPlane { get; set; }

        public WeightMirrorCommand()
        {
        }

        public WeightMirrorCommand(PlaneEx inMirrorPlane)
        {
            MirrorPlane = inMirrorPlane;
        }

        [SerializeField] 
        private UnityEngine.BoneWeight[] backupBoneWeights;
        /// <summary>
        /// Requests a full mesh rebuild when this command is applied.
        /// </summary>
        public override EdBuildHint BuildHint => EdBuildHint.MeshAll;

        public override void BackupData()
        {
            base.BackupData();
            // The snapshot is taken only once, so calling BackupData again keeps the earliest
            // weights.
            if (backupBoneWeights == null)
            {
                backupBoneWeights = (BoneWeight[]) GetEdMesh().VertexPool.BoneWeights.Clone();
            }
        }

        public override void RestoreData()
        {
            base.RestoreData();
            if (backupBoneWeights != null)
            {
                // Copies into the existing pool array instead of replacing it, so holders of that
                // array see the restored weights.
                System.Array.Copy(backupBoneWeights, GetEdMesh().VertexPool.BoneWeights, backupBoneWeights.Length);
            }
        }

        [SerializeField]
        private RiggingData transRiggingData;

        [SerializeField] 
        private BoneWeight[] transBoneWeights;
        
        protected override void OnExecute(UMXCommandContext commandContext)
        {
            base.OnExecute(commandContext);

            if (!commandContext.IsRedoing)
            {
                //미러 net 만들기
                transBoneWeights = new UnityEngine.BoneWeight[GetEdMesh().VertexPool.BoneWeights.Length];
                // Starts as a copy of the current weights, so vertices without a mirror match keep
                // their weights in the stored redo result.
                System.Array.Copy(GetEdMesh().VertexPool.BoneWeights, transBoneWeights,
                    GetEdMesh().VertexPool.BoneWeights.Length);
                // The field keeps a clone for redo. The local declared next shadows it and refers
                // to the live rigging data.
                this.transRiggingData = GetModeler().SourceMesh.RiggingData.Clone();
                
                var transRiggingData = GetModeler().SourceMesh.RiggingData;

                // boneNetMap records each mirror pair in both directions, so any bone index can be
                // swapped in one lookup.
                Dictionary<int, int> boneNetMap = new Dictionary<int, int>();
                List<int> minusVertexIDs = new List<int>();
                Dictionary<int, float> distDic = new Dictionary<int, float>();
                foreach (var vertexID in new VertexIter(GetEdMesh()))
                {
                    EdVertexHelper vh = new EdVertexHelper(GetEdMesh(), vertexID);
                    var plane = MirrorPlane;
                    // Vertices with dist > 0 become candidates to copy from. All others, including
                    // those with dist 0 on the plane, are targets that receive weights.
                    plane.Rayhit(new Ray(vh.Pos, MirrorPlane.Normal), out var dist);
                    if (dist > 0)
                    {
                        minusVertexIDs.Add(vertexID);
                    }
                    else
                    {
                        distDic.Add(vertexID, dist);
                    }
                }

                // Pairing searches only later indices, and the first match wins. The last bone is
                // skipped because nothing follows it. Example: if bones 2 and 5 match, the map
                // gets 2→5 and 5→2, and index 5 is skipped when reached.
                for (int index = 0; index < transRiggingData.AllBonesTransform.Length - 1; index++)
                {
                    if (!boneNetMap.ContainsKey(index))
                    {
                        Transform transform = transRiggingData.AllBonesTransform[index];
                        string name = transRiggingData.AllTransformNames.allBonesPoseName[index].TransformName;
                        int mirrorIndex = -1;
                        for (int nextindex = index + 1; nextindex < transRiggingData.AllBonesTransform.Length; nextindex++)
                        {
                            if (PathData.GetSharedParentPath(transRiggingData.AllBonesTransform[nextindex], transform, true) != -1 &&
                                UMXUtility.MirrorBone(name, transRiggingData.AllTransformNames.allBonesPoseName[nextindex].TransformName))
                            {
                                mirrorIndex = nextindex;
                                break;
                            }
                        }
                        
                        
                        if (mirrorIndex != -1)
                        {
                            boneNetMap.Add(index,mirrorIndex);
                            boneNetMap.Add(mirrorIndex, index);
                        }
                    }
                    
                }

                foreach (var source in distDic)
                {
                    int sourceVertexID = source.Key;
                    EdVertexHelper svh = new EdVertexHelper(GetEdMesh(), sourceVertexID);
                    // Offsets the vertex by twice its dist along Normal. For example, a dist of
                    // -0.5 gives Pos - Normal, the point then sought among the candidates.
                    var pos = svh.Pos + MirrorPlane.Normal * (source.Value * 2);
                    int nearVertexID = -1;
                    float nearestDistance = float.MaxValue;
                    foreach (var target in minusVertexIDs)
                    {
                        EdVertexHelper tvh = new EdVertexHelper(GetEdMesh(), target);
                        // A match within 0.001 ends the search at once with a distance of zero.
                        if (Comparer.IsEquivalent(tvh.Pos, pos, 0.001f))
                        {
                            nearVertexID = target;
                            nearestDistance = 0;
                            break;
                        }
                        
                        var dist = (tvh.Pos - pos).sqrMagnitude;
                        
                        if (nearestDistance > dist)
                        {
                            nearestDistance = dist;
                            nearVertexID = target;
                        }
                    }

                    // Distances were compared as squared values, so the root is taken before
                    // testing. For example, a best squared distance of 0.0004 gives 0.02, which
                    // exceeds 0.01, so the vertex is left unchanged.
                    if (Mathf.Sqrt(nearestDistance) > 0.01f)
                    {
                        nearVertexID = -1;
                    }

                    if (nearVertexID != -1)
                    {
                        var boneWeight = GetEdMesh().VertexPool.GetBoneWeight(nearVertexID);

                        // Only the bone indices are swapped, and the weights are copied as they
                        // are. An index with no mirror pair stays the same.
                        if (boneNetMap.TryGetValue(boneWeight.boneIndex0, out var index0))
                        {
                            boneWeight.boneIndex0 = index0;
                        }
                        if (boneNetMap.TryGetValue(boneWeight.boneIndex1, out var index1))
                        {
                            boneWeight.boneIndex1 = index1;
                        }
                        if (boneNetMap.TryGetValue(boneWeight.boneIndex2, out var index2))
                        {
                            boneWeight.boneIndex2 = index2;
                        }
                        if (boneNetMap.TryGetValue(boneWeight.boneIndex3, out var index3))
                        {
                            boneWeight.boneIndex3 = index3;
                        }
                        
                        // The weight is written both to the live pool and to transBoneWeights, so
                        // a redo reproduces exactly this result.
                        GetEdMesh().VertexPool.SetBoneWeight(sourceVertexID, boneWeight);
                        transBoneWeights[sourceVertexID] = boneWeight;
                    }
                }
            }
            else
            {
                // On redo, both the rigging data and the weights saved by the first execution are
                // restored instead of being recomputed.
                GetModeler().SourceMesh.RiggingData.Copy(transRiggingData);
                System.Array.Copy(transBoneWeights, GetEdMesh().VertexPool.BoneWeights, transBoneWeights.Length);
            }
            // Runs on both the first execution and a redo, so weight-dependent data is rebuilt
            // either way.
            GetEdMesh().MeshCache.MarkAllHints(EdBuildHint.Weight);
        }
    }
}
