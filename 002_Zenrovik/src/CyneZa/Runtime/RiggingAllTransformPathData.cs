/*
 * Serializable snapshot of a rig's bone transforms as PathData values: one per bone of a bone
 * tree, plus paths to the root bone and to the skinned mesh renderer's root bone, both relative to
 * the modeler root. It is built from transforms or a bone tree, copied with Copy and Clone, and
 * compared with Equal, which logs the first difference under the Rigging category. IndexOf looks a
 * bone up by path or by transform name.
 */
using System;
using UnityEngine;
using Zenrovik.UModeler.Loggings;


namespace Zenrovik.CyneZa.Runtime
{

    [System.Serializable]
    public struct RiggingAllTransformPathData
    {
        [SerializeField]
        public PathData[]                            allBonesPoseName;
        [SerializeField]                           
        public PathData                              rootBoneName;
        [SerializeField]                           
        public PathData                              skinnedMeshRendererRootBoneName;

        /// <summary>
        /// Takes both root paths relative to inModelerRootTransform; the bone list comes from a
        /// tree built under inRootBone, in that tree's own order.
        /// </summary>
        public void MakeAllBoneNames(Transform inModelerRootTransform, Transform inRootBone, Transform inSkinnedMeshRendererRootBoneName)
        {
            RiggingBoneTree boneTree = new RiggingBoneTree();
            rootBoneName = PathData.GetRelativePath(inModelerRootTransform, inRootBone);
            skinnedMeshRendererRootBoneName = PathData.GetRelativePath(inModelerRootTransform, inSkinnedMeshRendererRootBoneName);
            boneTree.BuildBoneTree(inRootBone);
            SetAllBoneNames(boneTree);
        }

        public void Clear()
        {
            // Uses an empty array, not null, so ToString reports an empty string rather than
            // "Empty Bone".
            allBonesPoseName = new PathData[0];
            rootBoneName.Reset();
            skinnedMeshRendererRootBoneName.Reset();
        }

        public RiggingAllTransformPathData Clone()
        {
            RiggingAllTransformPathData clone = new RiggingAllTransformPathData();
            clone.Copy(this);
            return clone;
        }

        /// <summary>
        /// A null source array resets this value to empty instead of copying. Otherwise the array
        /// is cloned so the two values don't share one array, and both root paths are cloned.
        /// </summary>
        public void Copy(RiggingAllTransformPathData source)
        {
            if (source.allBonesPoseName != null)
            {
                allBonesPoseName = (PathData[])source.allBonesPoseName.Clone();
                rootBoneName = source.rootBoneName.Clone();
                skinnedMeshRendererRootBoneName = source.skinnedMeshRendererRootBoneName.Clone();
            }
            else
            {
                allBonesPoseName = new PathData[0];
                rootBoneName.Reset();
                skinnedMeshRendererRootBoneName.Reset();
            }
        }

        public void SetAllBoneNames(RiggingBoneTree boneTree)
        {
            // Array size and order follow boneTree.RiggingBones, and each path is derived with the
            // full bone list.
            allBonesPoseName = new PathData[boneTree.RiggingBones.Count];

            for (int i = 0; i < boneTree.RiggingBones.Count; i++)
            {
                allBonesPoseName[i] = boneTree.RiggingBones[i].GetPathData(boneTree.RiggingBones);
            }
        }

        public void SetRootBoneName(PathData inRootBoneName, 
            PathData inSkinnedMeshRendererRootBoneName)
        {
            rootBoneName = inRootBoneName.Clone();
            skinnedMeshRendererRootBoneName = inSkinnedMeshRendererRootBoneName.Clone();    
        }
        
        /// <summary>
        /// Compares the root path, the renderer root path, the bone count and then each bone path
        /// in order, stopping at the first difference. A null array matches only another null
        /// array; null against an empty array counts as a length change.
        /// </summary>
        public bool Equal(RiggingAllTransformPathData target)
        {

            if (target.rootBoneName != rootBoneName)
            {
                UMLogger.Debug($"rootbone changed [{target.rootBoneName}] [{rootBoneName}]", "Rigging");
                return false;
            }

            if(target.skinnedMeshRendererRootBoneName != skinnedMeshRendererRootBoneName)
            {
                UMLogger.Debug($"skinnedMeshRendererRootBoneName changed [{target.skinnedMeshRendererRootBoneName}] [{skinnedMeshRendererRootBoneName}]", "Rigging");
                return false;
            }

            if (target.allBonesPoseName?.Length != allBonesPoseName?.Length)
            {
                UMLogger.Debug($"lenge changed {target.allBonesPoseName?.Length} / {allBonesPoseName?.Length}", "Rigging");
                return false;
            }

            // When target's array is null, the lifted comparison is false and the loop is skipped.
            for (int i = 0; i < target.allBonesPoseName?.Length; i++)
            {
                if(target.allBonesPoseName[i] != allBonesPoseName[i])
                {
                    UMLogger.Debug($"bone changed {target.allBonesPoseName[i]} {allBonesPoseName[i]}", "Rigging");
                    return false;
                }
            }
                            
            return true;
        }


        public override string ToString()
        {
            string desc = string.Empty;
            if (allBonesPoseName != null)
            {
                foreach ( var bone in allBonesPoseName)
                {
                    desc += string.Format("\"{0}\" ", bone);
                }
            }
            else
            {
                desc = "Empty Bone";
            }

            return desc;
        }

        /// <summary>
        /// Linear search by full path; returns -1 when the path is absent.
        /// </summary>
        internal int IndexOf(PathData boneName)
        {
            for (int i = 0; i < allBonesPoseName.Length; i++)
            {
                if (allBonesPoseName[i] == boneName)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Matches by transform name only. The root bone's name gives 0, other entries are searched
        /// from index 1, and -1 means no match.
        /// </summary>
        internal int IndexOf(string boneName)
        {
            if (rootBoneName.TransformName == boneName)
                return 0;

            for (int i = 1; i < allBonesPoseName.Length; i++)
            {
                if (allBonesPoseName[i].TransformName == boneName)
                    return i;
            }

            return -1;
        }
    }
}
