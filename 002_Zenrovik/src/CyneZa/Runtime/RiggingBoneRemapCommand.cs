/*
 * An undoable command that rebuilds a mesh's rigging data from a root bone and remaps every
 * vertex's bone indices to the new bone order. On first execution it backs up the current rigging,
 * builds a new RiggingData and computes an index map; redo reloads the stored new data. BackupData
 * saves vertex bone weights and RestoreData copies them back, while OnUndo restores the rigging
 * backup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class RiggingBoneRemapCommand : UMXModelerCommandBase
    {
        [field: SerializeField]
        public Transform ModelTransform { get; set; }
        [field: SerializeField]
        public Transform RootBone { get; set; }
        [field: SerializeField]
        public BoneWeight[] BackupBoneWeights { get; set; }

        [field: SerializeField]
        public RiggingData newRiggingData { get; set; }

        [field: SerializeField]
        public RiggingDataBackup backupRiggingData { get; set; }

        [field: SerializeField]
        public int[] BindBoneIndexModify { get; set; }

        public List<int> weightIndexChanged;

        public RiggingBoneRemapCommand(CyneZaEditableMesh inModeler, Transform rootBone)
        {
            ModelerMesh = inModeler;
            ModelTransform = inModeler.transform;
            RootBone = rootBone;
            // A null rootBone falls back to the model's own transform.
            if (RootBone == null)
            {
                RootBone = ModelTransform;
            }
        }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            // Only the first run builds the new data and the index map. On redo, newRiggingData
            // and BindBoneIndexModify are reused as stored.
            if (commandContext.IsRedoing == false)
            {
                if (RootBone == null)
                {
                    RootBone = GetModeler().transform;
                }

                backupRiggingData = GetModeler().SourceMesh.RiggingData.GetBackupRiggingData();

                newRiggingData = new RiggingData();
                newRiggingData.SetTranform(GetModeler().transform, RootBone,
                    GetModeler().SourceMesh.RiggingData.SkinnedMeshRendererRootBone);
                newRiggingData.BuildBoneTree();
                newRiggingData.RebindDefaultPoses();

                // The returned array maps an old bone index to its new one, as the vertex loop
                // below uses it.
                BindBoneIndexModify = newRiggingData.Remapping(GetModeler().SourceMesh.RiggingData);
            }
            else
            {
                newRiggingData.LoadRiggingData(GetModeler().transform);
            }

            foreach (var vi in new VertexIter(GetEdMesh()))
            {
                var boneWeight = GetEdMesh().VertexPool.GetBoneWeight(vi);
                // With a map, each non-negative index is replaced, and negative indices are kept.
                // For example, old index 2 with the map {0,3,1} becomes 1. With a null or empty
                // map, every vertex gets the default bind weight instead.
                if (BindBoneIndexModify is { } && BindBoneIndexModify.Length > 0)
                {
                    boneWeight.boneIndex0 =
                        boneWeight.boneIndex0 >= 0 ? BindBoneIndexModify[boneWeight.boneIndex0] : boneWeight.boneIndex0;
                    boneWeight.boneIndex1 =
                        boneWeight.boneIndex1 >= 0 ? BindBoneIndexModify[boneWeight.boneIndex1] : boneWeight.boneIndex1;
                    boneWeight.boneIndex2 =
                        boneWeight.boneIndex2 >= 0 ? BindBoneIndexModify[boneWeight.boneIndex2] : boneWeight.boneIndex2;
                    boneWeight.boneIndex3 =
                        boneWeight.boneIndex3 >= 0 ? BindBoneIndexModify[boneWeight.boneIndex3] : boneWeight.boneIndex3;
                }
                else
                {
                    boneWeight = GetEdMesh().VertexPool.defaultBindBoneWeight;
                }

                GetEdMesh().VertexPool.SetBoneWeight(vi, boneWeight);
            }

            // Once the weights are set, they are validated and weight hints are marked for
            // rebuild. The new rigging is then copied into the source mesh and loaded against its
            // transform.
            GetEdMesh().VertexPool.ValidateBoneWeight();
            GetEdMesh().MeshCache.MarkAllHints(EdBuildHint.Weight);
            GetModeler().SourceMesh.RiggingData.Copy(newRiggingData);
            GetModeler().SourceMesh.RiggingData.LoadRiggingData(GetModeler().transform);

            // The rigging-activated event is raised here only on redo.
            if (commandContext.IsRedoing)
            {
                GetModeler().SourceMesh.OnRiggingActivated(EventArgs.Empty);
            }
        }

        public override void BackupData()
        {
            // Clone gives a separate array, so later edits to the pool do not alter the backup.
            BackupBoneWeights = (BoneWeight[])GetEdMesh().VertexPool.BoneWeights.Clone();
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            if (backupRiggingData != null)
            {
                GetModeler().SourceMesh.RiggingData.RestoreRiggingData(backupRiggingData);
                GetModeler().SourceMesh.OnRiggingActivated(EventArgs.Empty);
            }
        }

        public override void RestoreData()
        {
            // The backup is copied into the existing array, which must be at least the backup's
            // length.
            Array.Copy(this.BackupBoneWeights, this.GetEdMesh().VertexPool.BoneWeights, this.BackupBoneWeights.Length);
            this.GetEdMesh().MeshCache.MarkAllHints(EdBuildHint.Weight);
        }

        public override EdBuildHint BuildHint
        {
            // Requests a full rebuild.
            get { return EdBuildHint.All; }
        }
    }
}
