/*
 * Undoable command that cuts a hole, given as a ring of existing vertex IDs with optional UV IDs,
 * into face FaceID. Execute asks the mesh to create the hole, keeps the new hole, edge and loop
 * IDs in serialized fields, and marks the face's cache for a full update. Undo kills those loops
 * and edges, unlinks the hole from its neighbours in the hole chain and kills it. Reserved IDs let
 * a caller supply the hole and edge IDs up front, and BackupData saves every element the command
 * changes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime {
    public class CreateFaceHoleCommand : UMXModelerCommandBase {
        public override EdBuildHint BuildHint => EdBuildHint.All;
        [field: SerializeField]
        public int[] VertexIDs { get; set; }
        [field: SerializeField]
        public int[] UVIDs { get; set; }
        protected override void OnExecute(UMXCommandContext commandContext) {
            // On the first run the reserved edge IDs seed the edge list; later runs keep the list
            // the mesh returned, since it is then no longer empty.
            if (ReservedEdgeIDs.Length != 0 && faceAllEdgeIDs.Length == 0) {
                faceAllEdgeIDs = new int[ReservedEdgeIDs.Length];
                System.Array.Copy(ReservedEdgeIDs, faceAllEdgeIDs, ReservedEdgeIDs.Length);
            }
            if (newFaceHoleID == -1) {
                newFaceHoleID = ReservedFaceHoleID;
            }

            // Hands back the edge and loop IDs of the previous execution, so a re-execution after
            // undo passes the same IDs; on the first run the loop list is empty.
            ReservedEdgeLoopIDs reservedEdgeLoopIDs = new ReservedEdgeLoopIDs(faceAllEdgeIDs, newLoopIDs.ToArray());
            newFaceHoleID = GetEdMesh().CreateFaceHole(VertexIDs, UVIDs, newFaceHoleID, FaceID, reservedEdgeLoopIDs, out newEdgeIDs, out faceAllEdgeIDs);
            NewFaceHoleID = newFaceHoleID;
            // Rebuilt by walking the new hole's loop ring, so it always matches what Undo will
            // kill.
            newLoopIDs.Clear();
            foreach (int it in new FaceHoleLoopIter(GetEdMesh(), newFaceHoleID)) {
                newLoopIDs.Add(it);
            }

            GetEdMesh().MeshCache.MarkHintFace(FaceID, EdFaceHint.All);
            GetEdMesh().MeshCache.MarkUpdateByFace(FaceID, EdVertexHint.All, EdLoopHint.All, EdEdgeHint.All);
        }
        /// <summary>
        /// Loops die before their edges; the hole's prev and next holes are joined first, so the
        /// chain skips the hole once it is killed.
        /// </summary>
        protected override void OnUndo(UMXCommandContext commandContext) {
            foreach (int it in newLoopIDs) {
                GetEdMesh().KillLoop(it);
            }
            foreach (int it in newEdgeIDs) {
                GetEdMesh().KillEdge(it);
            }


            EdFaceHoleHelper newFaceHole = new EdFaceHoleHelper(GetEdMesh(), newFaceHoleID);
            EdFaceHoleHelper prevFaceHole = new EdFaceHoleHelper(GetEdMesh(), newFaceHole.GetPrevHoleID());
            EdFaceHoleHelper nextFaceHole = new EdFaceHoleHelper(GetEdMesh(), newFaceHole.GetNextHoleID());
            if (prevFaceHole.GetID() != -1) {
                prevFaceHole.SetNextHoleID(newFaceHole.GetNextHoleID());
            }
            if (nextFaceHole.GetID() != -1) {
                nextFaceHole.SetPrevHoleID(newFaceHole.GetPrevHoleID());
            }

            GetEdMesh().KillFaceHole(newFaceHoleID);
        }

        [field: SerializeField]
        public int FaceID { get; set; } = -1;
        [field: SerializeField]
        public int ReservedFaceHoleID { get; set; } = -1;
        [field: SerializeField]
        public int[] ReservedEdgeIDs { get; set; } = new int[] { };
        /// <summary>
        /// The created hole's ID for callers, -1 until Execute has run.
        /// </summary>
        [field: SerializeField]
        public int NewFaceHoleID { get; private set; } = -1;


        /// <summary>
        /// Serialized with the command, so undo and re-execution after a reload see the same IDs.
        /// </summary>
        [SerializeField]
        int newFaceHoleID = -1;
        [SerializeField]
        List<int> newLoopIDs = new List<int>();
        [SerializeField]
        List<int> newEdgeIDs = new List<int>();
        [SerializeField]
        int[] faceAllEdgeIDs = new int[0];
        public CreateFaceHoleCommand() {
        }
        public CreateFaceHoleCommand(int inFaceID, List<int> inVertexIDs) {
            FaceID = inFaceID;
            VertexIDs = inVertexIDs.ToArray();
        }
        public CreateFaceHoleCommand(int inFaceID, List<int> inVertexIDs, int inReservedFaceHoleID, List<int> inReservedEdgeIDs) {
            FaceID = inFaceID;
            VertexIDs = inVertexIDs.ToArray();
            ReservedFaceHoleID = inReservedFaceHoleID;
            ReservedEdgeIDs = inReservedEdgeIDs.ToArray();
        }

        /// <summary>
        /// Saves reserved edges (skipping -1 entries) and the reserved hole, then the face and each
        /// ring vertex; VertexIDs must be set, or the loop throws.
        /// </summary>
        public override void BackupData() {
            foreach (int it in ReservedEdgeIDs) {
                if (it != -1) {
                    EdMeshBackup.SaveEdge(it, GetEdMesh());
                }
            }
            if (ReservedFaceHoleID != -1) {
                EdMeshBackup.SaveFaceHole(ReservedFaceHoleID, GetEdMesh());
            }
            EdMeshBackup.SaveFace(FaceID, GetEdMesh());
            foreach (int it in VertexIDs) {
                EdMeshBackup.SaveVertex(it, GetEdMesh());
            }
        }
    }
}
