/*
 * Undoable command that edits the envelope of one bone's extra data on the source mesh: start and
 * end points, outer radii and inner radii. The constructor clones the bone's current
 * EnvelopeBoneExtraData into a working copy. If the bone has none, it builds a default from the
 * bone and attaches a clone, then takes a backup of what is attached. The capsule and radius
 * properties edit only the working copy, and OnExecute pushes it to the bone. OnUndo and
 * RestoreData put the backup back; RestoreData removes the envelope data instead when the backup
 * is null.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class TranslateEnvelopeCommand : UMXModelerCommandBase
    {
        /// <summary>
        /// Snapshot of the data attached when the command was built. BackupData fills it only while
        /// it is null, so later calls keep the first snapshot.
        /// </summary>
        [SerializeField]
        private EnvelopeBoneExtraData backupEnvelopeData = null;

        //최초 Create Envelope 커맨드 시 원래 데이터 타입을 먼저 캐싱한다.
        //Undo시 Data Type을 검사해서 제거 혹은 재설정 한다
        protected override void OnExecute(UMXCommandContext commandContext)
        {
            UpdateEnvelopeData();
        }

        /// <summary>
        /// Hands the working copy to the bone at BoneIndex. Returns without change when there is no
        /// source mesh or BoneIndex is -1.
        /// </summary>
        public void UpdateEnvelopeData()
        {
            var sourceMesh = GetModeler().SourceMesh;
            if(sourceMesh != null)
            {
                if(BoneIndex !=-1)
                {
                    sourceMesh.RiggingData.RiggingExtraDataCollection[BoneIndex].SetExtraData(envelopeBoneExtraData);
                }
            }
        }
        protected override void OnUndo(UMXCommandContext commandContext)
        {
            // Unlike UpdateEnvelopeData, this tolerates GetModeler returning null.
            var sourceMesh = GetModeler() != null ? GetModeler().SourceMesh : null;
            if (sourceMesh != null)
            {
                if (BoneIndex != -1)
                {
                    // Passes the backup through even when it is null, whereas RestoreData removes
                    // the data in that case.
                    sourceMesh.RiggingData.RiggingExtraDataCollection[BoneIndex].SetExtraData(backupEnvelopeData);
                }
            }
        }

        [field: SerializeField] public int BoneIndex { get; set; }
        [field: SerializeField] public EnvelopeBoneExtraData envelopeBoneExtraData { get; set; }
        /// <summary>
        /// These accessors read and write only the working copy and dereference
        /// envelopeBoneExtraData, which the parameterless constructor leaves unset.
        /// </summary>
        public Vector3 CapsuleStart
        {
            get
            {
                return envelopeBoneExtraData.startPosition;
            }
            set
            {
                envelopeBoneExtraData.startPosition = value;
            }
        }
        public Vector3 CapsuleEnd
        {
            get
            {
                return envelopeBoneExtraData.endPosition;
            }
            set
            {
                envelopeBoneExtraData.endPosition = value;
            }
        }

        public float RadiusStart
        {
            get
            {
                return envelopeBoneExtraData.StartRadius;
            }
            set
            {
                envelopeBoneExtraData.StartRadius = value;
            }
        }
        public float RadiusEnd
        {
            get
            {
                return envelopeBoneExtraData.EndRadius;
            }
            set
            {
                envelopeBoneExtraData.EndRadius = value;
            }
        }
        public float RadiusInnerStart
        {
            get
            {
                return envelopeBoneExtraData.StartInnerRadius;
            }
            set
            {
                envelopeBoneExtraData.StartInnerRadius = value;
            }
        }
        public float RadiusInnerEnd
        {
            get
            {
                return envelopeBoneExtraData.EndInnerRadius;
            }
            set
            {
                envelopeBoneExtraData.EndInnerRadius = value;
            }
        }
        public EnvelopeBoneExtraData BackupEnvelopeData
        {
            get { return backupEnvelopeData; }
            set { backupEnvelopeData = value; }
        }

        /// <summary>
        /// Leaves BoneIndex at 0 rather than -1, with no working copy and no backup.
        /// </summary>
        public TranslateEnvelopeCommand()
        {

        }

        public TranslateEnvelopeCommand(CyneZaEditableMesh modelerMesh, int inBoneIndex)
        {
            ModelerMesh = modelerMesh;
            backupEnvelopeData = null;
            var sourceMesh = ModelerMesh.SourceMesh;
            if (sourceMesh != null)
            {
                if(inBoneIndex !=-1)
                {
                    BoneIndex = inBoneIndex;
                    // The working copy is a clone, so it and the attached data are separate
                    // references.
                    var extraData = sourceMesh.RiggingData.RiggingExtraDataCollection[BoneIndex].GetExtraData<EnvelopeBoneExtraData>();
                    if (extraData != null)
                    {
                        //원본 데이터가 있는 경우
                        envelopeBoneExtraData = extraData.Clone();
                    }
                    else
                    {
                        //원본 데이터가 먼저 추가되는 경우 --> 캡슐 기본 모양은 원래 Bone 길이
                        //이 경우 notify를 일으켜줄 필요 없다 지금 붙어있는거랑 값이 동일
                        envelopeBoneExtraData = new EnvelopeBoneExtraData();
                        // Builds the default shape from this bone within the whole bone list, then
                        // attaches a clone so the working copy stays a separate reference.
                        envelopeBoneExtraData.Init(sourceMesh.RiggingData.BoneTree.RiggingBones, sourceMesh.RiggingData.BoneTree.RiggingBones[inBoneIndex]);
                        sourceMesh.RiggingData.RiggingExtraDataCollection[BoneIndex].SetExtraData(envelopeBoneExtraData.Clone());
                    }
                }
            }
            // Runs after any default data has been attached, so in that case the backup picks up
            // the newly attached clone.
            BackupData();
        }

        public override void BackupData()
        {
            if (BackupEnvelopeData == null)
            {
                var sourceMesh = ModelerMesh.SourceMesh;
                if(sourceMesh != null)
                {
                    if (BoneIndex != -1)
                    {
                        BackupEnvelopeData = sourceMesh.RiggingData.RiggingExtraDataCollection[BoneIndex].GetExtraData<EnvelopeBoneExtraData>();
                    }
                }   
            }
        }
        public override void RestoreData()
        {
            var sourceMesh = ModelerMesh != null ? ModelerMesh.SourceMesh : null;
            if (sourceMesh != null)
            {
                if (BoneIndex != -1)
                {
                    if(BackupEnvelopeData!=null)
                    {
                        sourceMesh.RiggingData.RiggingExtraDataCollection[BoneIndex].SetExtraData(BackupEnvelopeData);
       
                    }
                    else
                    {
                        // A null backup is treated as no earlier envelope, so the data is removed
                        // rather than set.
                        sourceMesh.RiggingData.RiggingExtraDataCollection[BoneIndex].RemoveExtraData<EnvelopeBoneExtraData>();
                    }
                }
            }
        }
    }
}
