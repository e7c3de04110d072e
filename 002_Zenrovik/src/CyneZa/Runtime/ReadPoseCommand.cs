/*
 * Command that poses a rig from a stored pose slot and restores the earlier pose on undo. The
 * first execution reads each bone's PoseBoneExtraData for the slot. It records the target local
 * position, Euler rotation and scale in newTRS and the bone's current values in backupTRS, and
 * lists bones without data in emptySlot. Apply writes either array to the transforms and skips
 * those bones. Redo reuses the recorded arrays instead of reading the slot again.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class ReadPoseCommand : UMXModelerCommandBase
    {
        public override UMXCommandModificationType ModificationType => UMXCommandModificationType.None;

        [SerializeField]
        Vector3[] backupTRS;
        [SerializeField]
        Vector3[] newTRS;
        [SerializeField]
        int[] emptySlot;

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            Transform[] rigTransforms;

            rigTransforms = riggingData.AllBonesTransform;

            // 애니메이션 적용값 백업.
            if (!commandContext.IsRedoing)
            {
                // Three Vector3 entries per bone: i*3 is position, i*3+1 is Euler angles, i*3+2 is
                // scale; bone 2 uses entries 6, 7 and 8.
                backupTRS = new Vector3[rigTransforms.Length * 3];
                newTRS = new Vector3[rigTransforms.Length * 3];
                var emptySlot = new System.Collections.Generic.List<int>();
                for (int i = 0; i < rigTransforms.Length; i++)
                {
                    // RiggingExtraDataCollection is indexed in step with AllBonesTransform, so it
                    // needs at least as many entries as there are bone transforms.
                    var rigBoneData = riggingData.RiggingExtraDataCollection[i].GetExtraData<PoseBoneExtraData>();
                    if (rigBoneData != null && !rigBoneData.IsEmpty(slot))
                    {
                        Vector3 pos, rot, scale;
                        rigBoneData.Get(slot, out pos, out rot, out scale);
                        newTRS[i * 3] = pos;
                        newTRS[i * 3 + 1] = rot;
                        newTRS[i * 3 + 2] = scale;
                        backupTRS[i * 3] = rigTransforms[i].localPosition;
                        backupTRS[i * 3 + 1] = rigTransforms[i].localRotation.eulerAngles;
                        backupTRS[i * 3 + 2] = rigTransforms[i].localScale;
                    }
                    else
                    {
                        emptySlot.Add(i);
                    }

                }
                this.emptySlot = emptySlot.ToArray();
            }

            Apply(newTRS);
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            Apply(backupTRS);
        }

        private void Apply(Vector3[] trs)
        {
            var rigTransforms = riggingData.AllBonesTransform;
            for (int i = 0; i < rigTransforms.Length; i++)
            {
                var rigBoneData = riggingData.RiggingExtraDataCollection[i].GetExtraData<PoseBoneExtraData>();
                // Entries for bones in emptySlot stay at the default zero, so skipping them keeps
                // their current transform instead of writing zero scale.
                if (System.Array.IndexOf(emptySlot, i) != -1)
                {
                    continue;
                }
                rigTransforms[i].localPosition = trs[i * 3];
                // Rotations are stored as Euler angles, so Quaternion.Euler rebuilds the local
                // rotation from them.
                rigTransforms[i].localRotation = Quaternion.Euler(trs[i * 3 + 1]);
                rigTransforms[i].localScale = trs[i * 3 + 2];
            }
        }

        public ReadPoseCommand(RiggingData riggingData, int slot)
        {
            this.riggingData = riggingData;
            this.slot = slot;
        }

        [SerializeField]
        public RiggingData riggingData;
        [SerializeField]
        public int slot;
    }
}
