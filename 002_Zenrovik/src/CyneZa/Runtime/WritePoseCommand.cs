/*
 * Saves the current local transforms of all rigging bones into one numbered pose slot of each
 * bone's PoseBoneExtraData, creating that data where a bone has none. The first execution captures
 * the slot's previous values into backupTRS and the live transforms into newTRS, three Vector3 per
 * bone. Redo reuses both arrays, so it writes the same pose even if the bones have since moved.
 * Undo restores the backups, or clears the slot for bones that had no value there.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class WritePoseCommand : UMXModelerCommandBase
    {
        /// <summary>
        /// Layout per bone i: [i*3] position, [i*3+1] Euler rotation, [i*3+2] scale. For example, 4
        /// bones give 12 entries.
        /// </summary>
        [SerializeField]
        private Vector3[] backupTRS;
        [SerializeField]
        private Vector3[] newTRS;
        [SerializeField]
        public RiggingData riggingData;
        [SerializeField]
        public int slot;
        /// <summary>
        /// Indices of bones that had no extra data or an empty slot before the first execution.
        /// </summary>
        [SerializeField]
        private int[] emptySlot;

        /// <summary>
        /// This command reports no mesh modification.
        /// </summary>
        public override UMXCommandModificationType ModificationType => UMXCommandModificationType.None;

        public WritePoseCommand(RiggingData riggingData, int slot)
        {
            this.riggingData = riggingData;
            this.slot = slot;
        }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            var allBonesTransform = riggingData.AllBonesTransform;
            if (!commandContext.IsRedoing)
            {
                backupTRS = new Vector3[allBonesTransform.Length * 3];
                newTRS = new Vector3[allBonesTransform.Length * 3];
                List<int> emptyIndexList = new List<int>();
                // Bone i must correspond to entry i of RiggingExtraDataCollection.
                for (int i = 0; i < allBonesTransform.Length; i++)
                {
                    PoseBoneExtraData extraData = riggingData.RiggingExtraDataCollection[i].GetExtraData<PoseBoneExtraData>();
                    if (extraData != null && !extraData.IsEmpty(slot))
                    {
                        extraData.Get(slot, out var backupPosition, out var backupRotation, out var backupScale);
                        backupTRS[i * 3] = backupPosition;
                        backupTRS[i * 3 + 1] = backupRotation;
                        backupTRS[i * 3 + 2] = backupScale;
                    }
                    else
                    {
                        emptyIndexList.Add(i);
                    }

                    newTRS[i * 3] = allBonesTransform[i].localPosition;
                    // Rotation is stored as Euler angles in degrees.
                    newTRS[i * 3 + 1] = allBonesTransform[i].localRotation.eulerAngles;
                    newTRS[i * 3 + 2] = allBonesTransform[i].localScale;
                }

                emptySlot = emptyIndexList.ToArray();
            }

            // Runs on both first execution and redo, writing newTRS into the slot of every bone.
            for (int i = 0; i < allBonesTransform.Length; i++)
            {
                PoseBoneExtraData extraData = riggingData.RiggingExtraDataCollection[i].GetExtraData<PoseBoneExtraData>();
                if (extraData == null)
                {
                    extraData = new PoseBoneExtraData();
                    extraData.Init();
                    extraData.Set(slot, newTRS[i * 3], newTRS[i * 3 + 1], newTRS[i * 3 + 2]);
                    riggingData.RiggingExtraDataCollection[i].SetExtraData(extraData);
                }
                else
                {
                    extraData.Set(slot, newTRS[i * 3], newTRS[i * 3 + 1], newTRS[i * 3 + 2]);
                }
            }
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            var allBonesTransform = riggingData.AllBonesTransform;
            for (int i = 0; i < allBonesTransform.Length; i++)
            {
                PoseBoneExtraData extraData = riggingData.RiggingExtraDataCollection[i].GetExtraData<PoseBoneExtraData>();
                // Bones listed in emptySlot had nothing to restore, so their slot is cleared
                // instead.
                if (System.Array.IndexOf(emptySlot, i) != -1)
                {
                    // When Clear returns 0, the extra data is removed from the bone entirely.
                    if (extraData.Clear(slot) == 0)
                    {
                        riggingData.RiggingExtraDataCollection[i].RemoveExtraData(extraData);
                    }
                }
                else
                {
                    extraData.Set(slot, backupTRS[i * 3], backupTRS[i * 3 + 1], backupTRS[i * 3 + 2]);
                }
            }
        }
    }
}
