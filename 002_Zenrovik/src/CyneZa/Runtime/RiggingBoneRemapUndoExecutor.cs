/*
 * Rebuilds a mesh's rigging data from the current transform hierarchy and remaps every vertex's
 * bone indices to the new bone order, recording undo first. Remap picks the root bone, builds the
 * new bone tree and asks Remapping for an old-to-new index table against the existing data. It
 * applies that table through RemapVertexPool and only then copies the new data over the old, since
 * Remapping needs the old data intact.
 */
using System;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class RiggingBoneRemapUndoExecutor
    {
        public static void Remap(CyneZaEditableMesh modelerMesh, Transform changeRoot = null)
        {
            GameObjectDelegate.RecordCompleteObject(modelerMesh.SourceMesh, "RemapRiggingTree");
            // The root is the given changeRoot, else the current rigging root bone, else the
            // mesh's own transform. Unity's bool conversion for objects makes a destroyed
            // changeRoot count as absent.
            var changeRootPath = changeRoot ? changeRoot : modelerMesh.SourceMesh.RiggingData?.RootBone;
            var smrPath = modelerMesh.SourceMesh.RiggingData?.GetSkinnedMeshRendererRootBoneName();


            if (changeRootPath == null)
            {
                changeRootPath = modelerMesh.transform;
            }

            var riggingData = new RiggingData();
            riggingData.SetTranform(modelerMesh.transform, changeRootPath);

            // The skinned mesh renderer root is applied only if its stored path still resolves
            // under the mesh transform.
            if (smrPath != null)
            {
                var smrRootBone = PathData.FindRelativeTransform(modelerMesh.transform, smrPath.Value);
                if (smrRootBone != null)
                {
                    riggingData.SetSkinnedMeshRendererRootTranform(smrRootBone);
                }
            }
            riggingData.BuildBoneTree();
            riggingData.RebindDefaultPoses();

            // Remapping must run against the old data before Copy below replaces it.
            var renamp = riggingData.Remapping(modelerMesh.SourceMesh.RiggingData);
            riggingData.RebindDefaultPoses();

            RemapVertexPool(modelerMesh.GetEdMesh(), renamp);

            modelerMesh.SourceMesh.RiggingData.Copy(riggingData);
            modelerMesh.SourceMesh.RiggingData.LoadRiggingData(modelerMesh.transform);

            modelerMesh.SourceMesh.OnRiggingActivated(EventArgs.Empty);
        }

        /// <summary>
        /// Bone Index 를 재정렬하는 경우 VertexPool 역시 같이 수정해줘야 한다.
        /// </summary>
        private static void RemapVertexPool(EdMesh edMesh, int[] BindBoneIndexModify)
        {
            GameObjectDelegate.RecordCompleteObject(edMesh, "RemapVertexPool");
            foreach (var edVertex in new VertexIter(edMesh))
            {
                BoneWeight boneWeight = edMesh.VertexPool.GetBoneWeight(edVertex);
                // The table maps old bone indices to new ones: with the map [0,3,1], index 2
                // becomes 1. Negative indices are left unchanged. A null or empty table resets
                // each vertex to the pool's default bind weight instead.
                if (BindBoneIndexModify != null && BindBoneIndexModify.Length != 0)
                {
                    boneWeight.boneIndex0 = boneWeight.boneIndex0 >= 0 ? BindBoneIndexModify[boneWeight.boneIndex0] : boneWeight.boneIndex0;
                    boneWeight.boneIndex1 = boneWeight.boneIndex1 >= 0 ? BindBoneIndexModify[boneWeight.boneIndex1] : boneWeight.boneIndex1;
                    boneWeight.boneIndex2 = boneWeight.boneIndex2 >= 0 ? BindBoneIndexModify[boneWeight.boneIndex2] : boneWeight.boneIndex2;
                    boneWeight.boneIndex3 = boneWeight.boneIndex3 >= 0 ? BindBoneIndexModify[boneWeight.boneIndex3] : boneWeight.boneIndex3;
                }
                else
                {
                    // reset binding
                    boneWeight = edMesh.VertexPool.defaultBindBoneWeight;
                }
                edMesh.VertexPool.SetBoneWeight(edVertex, boneWeight);
            }
            // ValidateBoneWeight runs once, after every vertex has been written.
            edMesh.VertexPool.ValidateBoneWeight();
        }
    }
}
