/*
 * Deletes one face from the editable mesh and records the follow-up commands that delete go with
 * it. Execution kills the face's loops, builds child commands on the first run only (one per hole
 * face, plus removals of the face's UV-parameter and color extras), runs those children, then
 * kills the face and its BVH entry. The child list is serialized with the command, so a later
 * Execute replays the recorded children instead of rebuilding them. Undo reverses the children
 * last-first, and OnPostUndo marks the face and its loops for cache rebuild.
 */
using System.Collections;
using System.Collections.Generic;
using Zenrovik.CyneZa.Editor.Modelings;
using Zenrovik.CyneZa.Runtime;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class KillFaceCommand : UMXModelerCommandBase, ICommandGroup
    {
        /// <summary>
        /// Filled on the first run and serialized with this command; Execute replays it, OnUndo
        /// reverses it, and ICommandGroup exposes it.
        /// </summary>
        [SerializeField]
        private List<ICommand> killHoleInFaceCommands = new List<ICommand>();
        [field: SerializeField] public int FaceID { get; set; }

        public override EdBuildHint BuildHint => EdBuildHint.All;

        public KillFaceCommand()
        {
        }

        public KillFaceCommand(int inFaceID)
        {
            FaceID = inFaceID;
        }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            var faceID = FaceID;

            foreach (var loopID in new FaceLoopIter(GetEdMesh(), faceID, false))
                EdMeshUtility.KillLoop(GetEdMesh(), loopID);

            // An empty list stands for "not executed yet". A face with no holes and no extras
            // leaves it empty, so such a face rescans on every run and again finds nothing.
            var isFirstExecute = killHoleInFaceCommands.Count == 0;
            if (isFirstExecute)
            {
                foreach (var holeFaceID in new FaceHoleInFaceIter(GetEdMesh(), faceID))
                {
                    killHoleInFaceCommands.Add(new KillHoleInFaceCommand(holeFaceID)
                        { ModelerMesh = GetModeler() });
                }
            }

            var uvParamPool = GetEdMesh().GetExtraPool<EdFaceUVParamPool>(false);
            var colorPool = GetEdMesh().GetExtraPool<EdFaceColorPool>(false);
            if (uvParamPool != null)
            {
                // -1 means the face has no entry in that extra pool.
                var uvParamExtraID = uvParamPool.GetExtraID(faceID);
                if (uvParamExtraID != -1)
                {
                    uvParamPool.KillExtraID(uvParamExtraID);
                    if (isFirstExecute)
                        killHoleInFaceCommands.Add(new RemoveUVParamCommand()
                            { FaceIDs = new[] { faceID }, ModelerMesh = GetModeler() });
                }
            }

            if (colorPool != null)
            {
                var colorExtraID = colorPool.GetExtraID(faceID);
                if (colorExtraID != -1)
                {
                    colorPool.KillExtraID(colorExtraID);
                    if (isFirstExecute)
                        killHoleInFaceCommands.Add(new RemoveFaceColorCommand()
                            { FaceIDs = new[] { faceID }, ModelerMesh = GetModeler() });
                }
            }

            // The children run after the loops are gone and before the face itself is killed.
            foreach (var command in killHoleInFaceCommands)
            {
                command.Execute(commandContext);
            }

            GetEdMesh().KillFace(faceID);
            GetEdMesh().KillFaceBVH(FaceID);
        }

        /// <summary>
        /// Undoes the children in reverse, mirroring the order Execute ran them.
        /// </summary>
        protected override void OnUndo(UMXCommandContext commandContext)
        {
            for (int i = killHoleInFaceCommands.Count - 1; i >= 0; i--)
            {
                killHoleInFaceCommands[i].Undo(commandContext);
            }
        }

        internal override void OnPostUndo()
        {
            base.OnPostUndo();
            var faceID = FaceID;
            // The face and each of its loops are marked with every hint, so the mesh cache
            // rebuilds them after the undo.
            GetEdMesh().MeshCache.MarkHintFace(faceID, EdFaceHint.All);
            foreach (var loopID in new FaceLoopIter(GetEdMesh(), faceID, false))
            {
                GetEdMesh().MeshCache.MarkHintLoop(loopID, EdLoopHint.All);
            }
        }

        public override void BackupData()
        {
            EdMeshBackup.SaveFace(FaceID, GetEdMesh());
        }

        /// <summary>
        /// The command applies only while its face is still alive.
        /// </summary>
        public override bool Verify()
        {
            return GetEdMesh().FacePool.IsAlive(FaceID);
        }

        IEnumerable<ICommand> ICommandGroup.Commands => killHoleInFaceCommands;
    }
}
