/*
 * Keeps per-loop custom normal rotations in an extra pool keyed by loop ID, creating an entry for
 * a loop when none exists. SetCustomNormalCommand writes the pool in two ways.
 * UpdateCustomNormalRotation composes a new rotation onto each loop's stored one and caches the
 * results in NormalRotations. OnExecute writes only on redo: it replays the cached per-loop
 * rotations when their count still matches LoopIDs, otherwise the single NormalRotation. Undo
 * writes idleNormalRotation to every loop, and RemoveCustomNormalCommand deletes the entry of each
 * loop that has one; each write path ends with UpdateHint.
 */
using System;
using Zenrovik.CyneZa.Editor;
using Zenrovik.CyneZa.Runtime;
using UnityEngine;

namespace Zenrovik.CyneZa.Editor.Modelings
{
    [Serializable]
    public class SetCustomNormalCommand : CustomNormalCommand
    {
        /// <summary>
        /// Written to every loop on undo, so undo resets loops to this value rather than to
        /// whatever each loop held before.
        /// </summary>
        public Quaternion idleNormalRotation = Quaternion.identity;
        public Quaternion NormalRotation = Quaternion.identity;
        /// <summary>
        /// Parallel to LoopIDs: entry i is the rotation last computed for LoopIDs[i].
        /// </summary>
        public Quaternion[] NormalRotations;

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            // The first execute leaves the pool unchanged; only a redo writes the recorded
            // rotations back.
            if (commandContext.IsRedoing)
            {
                // Each loop gets back its own rotation where one was kept for every loop.
                SetCustomNormalRotation(this.NormalRotation, NormalRotations?.Length == LoopIDs.Length ? NormalRotations : null);
            }
            
        }
        protected override void OnUndo(UMXCommandContext commandContext)
        {
            SetCustomNormalRotation(this.idleNormalRotation);

            base.OnUndo(commandContext);
        }
        public Quaternion UpdateCustomNormalRotation(Vector3 faceNormal, Quaternion normalRotation)
        {
            var pool = GetPool();
            // Reallocated only when LoopIDs changed length, so the per-loop cache stays
            // index-aligned with it.
            if (NormalRotations == null || NormalRotations.Length != LoopIDs.Length)
                NormalRotations = new Quaternion[LoopIDs.Length];
            for (int i = 0; i < LoopIDs.Length; i++)
            {
                int id = pool.GetExtraID(LoopIDs[i]);
                // A loop without an entry starts at identity, and normalRotation is not applied to
                // it in this call.
                if (id == -1)
                {
                    id = pool.IssueID();
                    pool.SetLoopID(id, LoopIDs[i]);
                    pool.SetNormalRotation(id, Quaternion.identity);
                }
                else
                {
                   
                    // The stored rotation applied to the face normal gives the loop's current
                    // normal, which normalRotation then turns further.
                    Vector3 tmpFaceNormal = ((pool.GetNormalRotation(id) * Quaternion.LookRotation(faceNormal)) * Vector3.forward);
                    tmpFaceNormal = normalRotation * tmpFaceNormal;
                    Quaternion fixQ = Quaternion.LookRotation(faceNormal);
                    // For a unit quaternion, negating only w yields the inverse rotation, so the
                    // stored value becomes LookRotation(new normal) times the inverse of
                    // LookRotation(face normal); when the new normal equals faceNormal (not
                    // parallel to up) that product is identity.
                    fixQ.w = -fixQ.w;
                    pool.SetNormalRotation(id, (Quaternion.LookRotation(tmpFaceNormal, Vector3.up) * fixQ));

                }
                // After the loop NormalRotation holds the last loop's value; with no loops it is
                // returned unchanged.
                NormalRotation = pool.GetNormalRotation(id);
                NormalRotations[i] = NormalRotation;
                
            }

            UpdateHint();
            return NormalRotation;
        }
        /// <summary>
        /// When rotations is given it needs at least LoopIDs.Length entries, indexed like LoopIDs;
        /// otherwise direction goes to every loop.
        /// </summary>
        public void SetCustomNormalRotation(Quaternion direction, Quaternion[] rotations = null)
        {
            var pool = GetPool();
            for (int i = 0; i < LoopIDs.Length; i++)
            {
                int id = pool.GetExtraID(LoopIDs[i]);
                if (id == -1)
                {
                    id = pool.IssueID();
                    pool.SetLoopID(id, LoopIDs[i]);
                 
                }

                pool.SetNormalRotation(id, rotations != null ? rotations[i] : direction);
            }

            UpdateHint();
        }
    }
    [Serializable]
    public class RemoveCustomNormalCommand : CustomNormalCommand
    {
        protected override void OnExecute(UMXCommandContext commandContext)
        {
            var pool = GetPool();
            for (int i = 0; i < LoopIDs.Length; i++)
            {
                // Loops without an entry are skipped, and UpdateHint still runs afterwards.
                int id = pool.GetExtraID(LoopIDs[i]);
                if (id != -1)
                {
                    pool.KillExtraID(id);
                }
            }

            UpdateHint();
        }
    }
}
