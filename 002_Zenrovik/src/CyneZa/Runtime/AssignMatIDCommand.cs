/*
 * Assigns one material ID to a set of faces as an undoable command. Execute keeps each face's
 * previous ID in a parallel array, and the modeler is rebuilt after both execute and undo.
 */
using Zenrovik.UModeler.Models;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class AssignMatIDCommand : UMXModelerCommandBase
    {
        [ValidationNotNull]
        [field: SerializeField]
        public int[] FaceIDs { get; set; }

        /// <summary>
        /// Defaults to -1 when never set; whatever value it holds is written unchanged to every
        /// listed face.
        /// </summary>
        [field: SerializeField]
        public int MatID { get; set; } = -1;

        [field: SerializeField]
        public int[] originalMatIDs { get; private set; }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            // original[i] holds the old ID of FaceIDs[i], and undo relies on that index match, so
            // FaceIDs must stay the same between execute and undo.
            int[] original = new int[FaceIDs.Length];
            int newMatID = MatID;
            EdMesh mesh = GetEdMesh();

            for (int i = 0; i < FaceIDs.Length; i++)
            {
                int eachFaceID = FaceIDs[i];
                original[i] = mesh.FacePool.GetMatID(FaceIDs[i]);

                mesh.FacePool.SetMatID(eachFaceID, newMatID);
            }

            originalMatIDs = original;

            GetModeler().Build(true);
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            EdMesh mesh = GetEdMesh();

            for (int i = 0; i < FaceIDs.Length; i++)
            {
                int eachFaceID = FaceIDs[i];
                int originalFaceMatID = originalMatIDs[i];

                mesh.FacePool.SetMatID(eachFaceID, originalFaceMatID);
            }

            GetModeler().Build(true);
        }
    }
}
