/*
 * Stores one bone's avatar-human-bone settings (index, Min, Max, Center, AxisLength,
 * UseDefaultValues) in a command and writes them into that bone's rigging extra data on execute.
 * The constructor seeds the fields from the bone's current extra data, or with zeros and
 * UseDefaultValues when there is none, so a caller only sets what it changes. BackupData snapshots
 * the existing extra data once, and RestoreData puts that snapshot back or removes the extra data
 * when there was none. A BoneIndex of -1 or a null source mesh turns the constructor seeding,
 * execute, backup and restore into no-ops.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Zenrovik.CyneZa.Runtime
{
    public class AvatarHumanBoneCommand : UMXModelerCommandBase
    {
        /// <summary>
        /// Index into RiggingExtraDataCollection; -1 means no bone, and every method then skips its
        /// work.
        /// </summary>
        [field:SerializeField]public int BoneIndex { get; set; }
        [SerializeField]
        public int avatarHumanBoneIndex;
        [SerializeField]
        public Vector3 Min = Vector3.zero;
        [SerializeField]
        public Vector3 Max = Vector3.zero;
        [SerializeField]
        public Vector3 Center = Vector3.zero;
        [SerializeField]
        public float AxisLength = 0;
        [SerializeField]
        public bool UseDefaultValues;
        /// <summary>
        /// Snapshot taken by BackupData; null means either no backup was taken yet or the bone had
        /// no extra data at that time.
        /// </summary>
        [SerializeField]
        AvatarHumanBoneExtraData backupEnvelopeData;
        
        public AvatarHumanBoneExtraData BackupAvatarHumanBoneData
        {
            get
            {
                return backupEnvelopeData;
            }
            set
            {
                backupEnvelopeData = value;
            }
        }

        public AvatarHumanBoneCommand()
        {
        }

        /// <summary>
        /// Copies the bone's current values so that any field the caller leaves alone keeps its
        /// value on execute; avatarHumanBoneIndex is only stored when the mesh and bone index are
        /// valid.
        /// </summary>
        public AvatarHumanBoneCommand(CyneZaEditableMesh modelerMesh, int inBoneIndex, int avatarHumanBoneIndex)
        {
            ModelerMesh = modelerMesh;
            backupEnvelopeData = null;
            this.BoneIndex = inBoneIndex;

            var sourceMesh = ModelerMesh.SourceMesh;
            if(sourceMesh != null && BoneIndex != -1)
            {
                var extraData = sourceMesh.RiggingData.RiggingExtraDataCollection[BoneIndex].GetExtraData<AvatarHumanBoneExtraData>();

                this.avatarHumanBoneIndex = avatarHumanBoneIndex;
                if(extraData != null)
                {
                    this.Min = extraData.Min;
                    this.Max = extraData.Max;
                    this.Center = extraData.Center;
                    this.AxisLength = extraData.AxisLength;
                    this.UseDefaultValues = extraData.UseDefaultValues;
                }
                else
                {
                    this.UseDefaultValues = true;
                    this.Min = Vector3.zero;
                    this.Max = Vector3.zero;
                    this.Center = Vector3.zero;
                    this.AxisLength = 0;
                }
            }
        }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            var sourceMesh = GetModeler().SourceMesh;
            if(sourceMesh != null && BoneIndex != -1)
            {
                var extraData = sourceMesh.RiggingData.RiggingExtraDataCollection[BoneIndex].GetExtraData<AvatarHumanBoneExtraData>();
                // A bone without extra data gets a fresh instance, so after execute the bone
                // always carries extra data.
                if(extraData == null)
                {
                    extraData = new AvatarHumanBoneExtraData();
                }

                extraData.avatarHumanBoneIndex = avatarHumanBoneIndex;
                extraData.Min = Min;
                extraData.Max = Max;
                extraData.Center = Center;
                extraData.AxisLength = AxisLength;
                extraData.UseDefaultValues = UseDefaultValues;

                sourceMesh.RiggingData.RiggingExtraDataCollection[BoneIndex].SetExtraData(extraData);
            }
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
        }

        public override void BackupData()
        {
            // Only the first call records, so repeated backups keep the state from before the
            // first edit.
            if (BackupAvatarHumanBoneData == null)
            {
                var sourceMesh = ModelerMesh.SourceMesh;
                if(sourceMesh != null && BoneIndex != -1)
                    BackupAvatarHumanBoneData = sourceMesh.RiggingData.RiggingExtraDataCollection[BoneIndex].GetExtraData<AvatarHumanBoneExtraData>()?.Clone();
            }
        }

        public override void RestoreData()
        {
            var sourceMesh = ModelerMesh != null ? ModelerMesh.SourceMesh : null;
            if(sourceMesh != null && BoneIndex != -1)
            {
                // Stores a Clone() of the snapshot rather than the snapshot itself, so the backup
                // can serve another restore.
                if (BackupAvatarHumanBoneData != null)
                {
                    sourceMesh.RiggingData.RiggingExtraDataCollection[BoneIndex].SetExtraData(BackupAvatarHumanBoneData.Clone());
                    return;
                }
                // No snapshot means the bone had no extra data before, so restoring removes it.
                sourceMesh.RiggingData.RiggingExtraDataCollection[BoneIndex].RemoveExtraData<AvatarHumanBoneExtraData>();
            }
        }
    }
}
