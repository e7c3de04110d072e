/*
 * Undoable command that removes envelope data from one bone's entry in the source mesh's rigging
 * extra data. BackupData saves the existing envelope data once. RestoreData puts that saved data
 * back, or removes envelope data again when nothing was saved. A BoneIndex of -1 or a missing
 * source mesh makes every step do nothing.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class ResetEnvelopeCommand : UMXModelerCommandBase
    {
        [SerializeField]
        private EnvelopeBoneExtraData backupEnvelopeData;

        [field: SerializeField]
        public int BoneIndex { get; set; }

        public EnvelopeBoneExtraData BackupEnvelopeData
        {
            get => backupEnvelopeData;
            set => backupEnvelopeData = value;
        }

        /// <summary>
        /// The backup starts empty so that the first BackupData call captures the bone's current
        /// envelope data.
        /// </summary>
        public ResetEnvelopeCommand(CyneZaEditableMesh modelerMesh, int inBoneIndex)
        {
            ModelerMesh = modelerMesh;
            backupEnvelopeData = null;
            BoneIndex = inBoneIndex;
            if (ModelerMesh.SourceMesh != null && BoneIndex != -1)
            {
                BoneIndex = inBoneIndex;
            }
        }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            var sourceMesh = GetModeler().SourceMesh;
            if (sourceMesh != null && BoneIndex != -1)
            {
                sourceMesh.RiggingData.RiggingExtraDataCollection[BoneIndex].RemoveExtraData<EnvelopeBoneExtraData>();
            }
        }

        public override void BackupData()
        {
            // Keeps the first non-null backup; a call made while a backup is held leaves it
            // unchanged.
            if (BackupEnvelopeData == null)
            {
                var sourceMesh = ModelerMesh.SourceMesh;
                if (sourceMesh != null && BoneIndex != -1)
                {
                    BackupEnvelopeData = sourceMesh.RiggingData.RiggingExtraDataCollection[BoneIndex].GetExtraData<EnvelopeBoneExtraData>();
                }
            }
        }

        public override void RestoreData()
        {
            // Treats a null ModelerMesh like a missing source mesh.
            var sourceMesh = ModelerMesh != null ? ModelerMesh.SourceMesh : null;
            if (sourceMesh != null && BoneIndex != -1)
            {
                if (BackupEnvelopeData != null)
                {
                    sourceMesh.RiggingData.RiggingExtraDataCollection[BoneIndex].SetExtraData(BackupEnvelopeData);
                }
                else
                {
                    sourceMesh.RiggingData.RiggingExtraDataCollection[BoneIndex].RemoveExtraData<EnvelopeBoneExtraData>();
                }
            }
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
        }
    }
}
