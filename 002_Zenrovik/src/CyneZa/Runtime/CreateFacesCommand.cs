/*
 * An undoable command that adds one face to the modeler's source EdMesh for each list of vertex
 * IDs. The constructor stores the vertex lists as raw faces. On its first run the command creates
 * each face and records the face, edge and loop IDs it produced. Undo kills those loops, edges and
 * faces in that order. A later run recreates each face and passes the recorded IDs back to
 * CreateFace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class CreateFacesCommand : UMXModelerCommandBase
    {
        /// <summary>
        /// Asks for every rebuild kind, since new faces bring new vertices' loops, edges and face
        /// data into use.
        /// </summary>
        public override EdBuildHint BuildHint {
            get { 
                return EdBuildHint.All;
            }
        }

        #region Executing_Command

        [SerializeField]
        CmdFace[] newFaces = null;

        [field: SerializeField]
        public int[] NewFaceIDs { get; private set; } = null;

        [SerializeField]
        CmdRawFace[] rawFaces = null; 
        internal CmdRawFace[] RawFaces
        {
            get {
                return rawFaces;
            }
        }
        
        /// <summary>
        /// Resolved again on every call through the modeler's current source mesh.
        /// </summary>
        protected override EdMesh GetEdMesh()
        {
            return GetModeler().SourceMesh.GetEdMesh();
        }

        /// <summary>
        /// The arrays are allocated only on the first run, so on redo they still hold the IDs
        /// recorded earlier.
        /// </summary>
        protected override void OnExecute(UMXCommandContext commandContext)
        {
            if (newFaces == null)
            {
                newFaces = new CmdFace[RawFaces.Length];
                for (int i = 0; i < newFaces.Length; i++)
                {
                    newFaces[i] = new CmdFace();
                }
            }

            if (NewFaceIDs == null)
            {
                NewFaceIDs = new int[RawFaces.Length];
            }

            for (int i = 0; i < RawFaces.Length; i++)
            {
                CmdFace cmdFace = newFaces[i];
                // An ID of -1 means the face has not been created yet, so fresh IDs are reserved,
                // one slot per vertex.
                if ( cmdFace.newFaceID == -1 )
                {
                    int numVertexIDs = RawFaces[i].vertexIDs.Length;
                    cmdFace.newFaceID = GetEdMesh().CreateFace(RawFaces[i].vertexIDs, null, -1, new ReservedEdgeLoopIDs(numVertexIDs),
                    out cmdFace.newEdgeIDs, out cmdFace.faceAllEdgeIDs);
                } else {
                    // Redo path: reserves the recorded edge and loop IDs and asks for the recorded
                    // face ID.
                    var reservedIDsByEdge = new ReservedEdgeLoopIDs(cmdFace.faceAllEdgeIDs, cmdFace.newLoopIDs.ToArray());
                    cmdFace.newFaceID = GetEdMesh().CreateFace(RawFaces[i].vertexIDs, null, cmdFace.newFaceID, reservedIDsByEdge,
                    out cmdFace.newEdgeIDs, out cmdFace.faceAllEdgeIDs);
                }
                NewFaceIDs[i] = cmdFace.newFaceID;

                // Loops are collected again after every create, because undo killed the earlier
                // ones.
                cmdFace.newLoopIDs.Clear();
                foreach (int idLoop in new FaceLoopIter(GetEdMesh(), cmdFace.newFaceID, false))
                {
                    cmdFace.newLoopIDs.Add(idLoop);
                }

                // Marks the new face and its vertices, loops and edges for rebuilding by the mesh
                // cache.
                GetEdMesh().MeshCache.MarkHintFace(cmdFace.newFaceID, EdFaceHint.All);
                GetEdMesh().MeshCache.MarkUpdateByFace(cmdFace.newFaceID, EdVertexHint.All, EdLoopHint.All, EdEdgeHint.All);
            }
        }

        /// <summary>
        /// Loops go first, then edges, then the face. Only the edges CreateFace reported as new are
        /// killed, so edges listed only in faceAllEdgeIDs stay in place.
        /// </summary>
        protected override void OnUndo(UMXCommandContext commandContext)
        {
            for( int i=0; i<newFaces.Length; ++i )
            {
                CmdFace cmdFace = newFaces[i];

                foreach (int idLoop in cmdFace.newLoopIDs)
                {
                    GetEdMesh().KillLoop(idLoop);
                }

                foreach (int idEdge in cmdFace.newEdgeIDs)
                {
                    GetEdMesh().KillEdge(idEdge);
                }

                GetEdMesh().KillFace(cmdFace.newFaceID);
            }
        }

        #endregion

        /// <summary>
        /// Per-face record of what OnExecute created, kept so that undo and redo can act on the
        /// same IDs.
        /// </summary>
        [Serializable]
        private class CmdFace
        {
            [SerializeField]
            public int newFaceID = -1;

            [SerializeField]
            public List<int> newLoopIDs = new List<int>();

            [SerializeField]
            public List<int> newEdgeIDs = new List<int>();

            [SerializeField]
            public int[] faceAllEdgeIDs = new int[0];
        }

        // Raw Properties

        [Serializable]
        internal struct CmdRawFace
        {
            public int[] vertexIDs;   
        }

        public CreateFacesCommand()  { }

        /// <summary>
        /// Copies each vertex list into an array, so later changes to the caller's lists do not
        /// reach the command.
        /// </summary>
        public CreateFacesCommand(List<List<int>> inVertexIDsArray)
        {
            rawFaces = new CmdRawFace[inVertexIDsArray.Count];
            for (int i = 0; i < rawFaces.Length; i++)
            {
                rawFaces[i].vertexIDs = inVertexIDsArray[i].ToArray();
            }
        }

        public CreateFacesCommand(List<int>[] inVertexIDsArray)
        {
            rawFaces = new CmdRawFace[inVertexIDsArray.Length];
            for (int i = 0; i < rawFaces.Length; i++)
            {
                rawFaces[i].vertexIDs = inVertexIDsArray[i].ToArray();
            }
        }

        /// <summary>
        /// Saves every vertex each raw face refers to; a vertex shared by several faces is saved
        /// once per use.
        /// </summary>
        public override void BackupData()
        {
            var rawFaces = this.RawFaces;
            foreach(var rawFace in rawFaces)
            {
                foreach(var vertexID in rawFace.vertexIDs)
                {
                    this.EdMeshBackup.SaveVertex(vertexID, this.GetEdMesh());
                }
            }
        }
    }
}
