/*
 * Builds one face from an ordered vertex ring and reverses it on undo. OnExecute hands the vertex
 * IDs, optional UV IDs, a face ID and reserved edge and loop IDs to the mesh's CreateFace. It
 * records the resulting loops, new edges and full edge list in serialized fields, so a later
 * execution requests the same IDs. It then marks cache hints, optionally applies a hint plane, and
 * adds the face to the BVH. OnUndo kills the recorded loops, new edges and the face, and returns
 * revived edges to their detached state.
 */
using System.Collections.Generic;
using Zenrovik.UModeler.Extensions;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class CreateFaceCommand : UMXModelerCommandBase
    {
        /// <summary>
        /// Invalid until the first execution. Afterwards it holds the created ID, so re-execution
        /// asks CreateFace for the same face ID.
        /// </summary>
        [SerializeField]
        private int newFaceID = Primitive.InvalidID;
        /// <summary>
        /// Refilled after each creation and passed back as reserved loop IDs on the next execution.
        /// </summary>
        [SerializeField]
        private List<int> newLoopIDs = new List<int>();
        /// <summary>
        /// Filled by CreateFace with the edges it made, which OnUndo kills.
        /// </summary>
        [SerializeField]
        private List<int> newEdgeIDs = new List<int>();
        /// <summary>
        /// Edges that were alive but had both vertex IDs invalid before creation. Undo resets them
        /// instead of killing them.
        /// </summary>
        [SerializeField]
        private List<int> reviveEdgeIDs = new List<int>();
        /// <summary>
        /// Empty until seeded from ReservedEdgeIDs or overwritten by CreateFace with all of the
        /// face's edges.
        /// </summary>
        [SerializeField]
        private int[] faceAllEdgeIDs = new int[0];
        [SerializeField]
        private bool isNGon = false;

        public override EdBuildHint BuildHint => EdBuildHint.All;
        [field: SerializeField]
        public int[] VertexIDs { get; set; }
        [field: SerializeField]
        public int[] UVIDs { get; set; }
        /// <summary>
        /// Public copy of newFaceID, set after each creation.
        /// </summary>
        [field: SerializeField]
        public int NewFaceID { get; private set; }
        /// <summary>
        /// Used only while newFaceID is still invalid.
        /// </summary>
        [field: SerializeField]
        public int ReservedFaceID { get; set; } = Primitive.InvalidID;
        [field: SerializeField]
        public int[] ReservedEdgeIDs { get; set; } = new int[0];
        [field: SerializeField]
        public PlaneEx HintPlane { get; set; }
        [field: SerializeField]
        public bool ContainsHintPlane { get; set; } = false;

        public CreateFaceCommand()
        {
        }

        public CreateFaceCommand(List<int> inVertexIDs)
        {
            VertexIDs = inVertexIDs.ToArray();
        }

        public CreateFaceCommand(List<int> inVertexIDs, List<int> inUVIDs)
        {
            VertexIDs = inVertexIDs.ToArray();
            UVIDs = inUVIDs.ToArray();
        }

        public CreateFaceCommand(List<int> inVertexIDs, int inReservedFaceID, List<int> inReservedEdgeIDs)
        {
            VertexIDs = inVertexIDs.ToArray();
            ReservedFaceID = inReservedFaceID;
            if (inReservedEdgeIDs != null)
                ReservedEdgeIDs = inReservedEdgeIDs.ToArray();
        }

        /// <summary>
        /// Sets ContainsHintPlane so OnExecute applies the plane.
        /// </summary>
        public CreateFaceCommand(List<int> inVertexIDs, int inReservedFaceID, List<int> inReservedEdgeIDs, PlaneEx inHintPlane)
            : this(inVertexIDs, inReservedFaceID, inReservedEdgeIDs)
        {
            HintPlane = inHintPlane;
            ContainsHintPlane = true;
        }

        public void SetNGon()
        {
            isNGon = true;
		}

		public override void BackupData()
		{
			foreach (var vertexID in VertexIDs)
			{
				EdMeshBackup.SaveVertex(vertexID, GetEdMesh());
			}

			if (UVIDs != null && UVIDs.Length > 0)
			{
				foreach (var uvID in UVIDs)
				{
					EdMeshBackup.SaveUV(uvID, GetEdMesh());
				}
			}
		}

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            // The reserved edges are copied only on the first run. Later runs keep the edge list
            // CreateFace returned.
            if (ReservedEdgeIDs.Length > 0 && faceAllEdgeIDs.Length == 0)
            {
                faceAllEdgeIDs = new int[ReservedEdgeIDs.Length];
                System.Array.Copy(ReservedEdgeIDs, faceAllEdgeIDs, ReservedEdgeIDs.Length);
            }

            // Cleared so each execution rechecks which edges are detached at that moment.
            reviveEdgeIDs.Clear();
            if (faceAllEdgeIDs.Length > 0)
            {
                foreach (var edgeID in faceAllEdgeIDs)
                {
                    if (GetEdMesh().EdgePool.IsAlive(edgeID) && GetEdMesh().EdgePool.GetV0ID(edgeID) == Primitive.InvalidID && GetEdMesh().EdgePool.GetV1ID(edgeID) == Primitive.InvalidID)
                    {
                        reviveEdgeIDs.Add(edgeID);
                    }
                }
            }

            if (newFaceID == Primitive.InvalidID)
            {
                newFaceID = ReservedFaceID;
            }
            var reservedEdgeLoopIDs = new ReservedEdgeLoopIDs(faceAllEdgeIDs, newLoopIDs.ToArray());
            // An empty UV array is passed as null, and a null array stays null. The out arguments
            // replace newEdgeIDs and faceAllEdgeIDs.
            newFaceID = GetEdMesh().CreateFace(VertexIDs, UVIDs?.Length == 0 ? null : UVIDs, newFaceID, reservedEdgeLoopIDs, out newEdgeIDs, out faceAllEdgeIDs);
            NewFaceID = newFaceID;

            newLoopIDs.Clear();
            foreach (var loopID in new FaceLoopIter(GetEdMesh(), newFaceID))
            {
                newLoopIDs.Add(loopID);
            }

            GetEdMesh().MeshCache.MarkHintFace(newFaceID, EdFaceHint.All);
            // An n-gon face receives the Triangles hint in addition to All.
            if (isNGon)
            {
                GetEdMesh().MeshCache.MarkHintFace(newFaceID, EdFaceHint.Triangles);
            }

            if (ContainsHintPlane)
            {
                GetEdMesh().MeshCache.UpdatePlane(GetEdMesh(), newFaceID, HintPlane);
            }

            GetEdMesh().MeshCache.MarkUpdateByFace(newFaceID, EdVertexHint.All, EdLoopHint.All, EdEdgeHint.All);
            GetEdMesh().AddFaceBVH(NewFaceID);
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            var edMesh = GetEdMesh();
            // Loops and new edges are killed first, then revived edges are reset, and the face is
            // killed last.
            foreach (var loopID in newLoopIDs)
            {
                edMesh.KillLoop(loopID);
            }
            foreach (var edgeID in newEdgeIDs)
            {
                edMesh.KillEdge(edgeID);
            }
            foreach (var edgeID in reviveEdgeIDs)
            {
                GetEdMesh().EdgePool.SetLoopID(edgeID, Primitive.InvalidID);
                GetEdMesh().EdgePool.SetV0ID(edgeID, Primitive.InvalidID);
                GetEdMesh().EdgePool.SetV1ID(edgeID, Primitive.InvalidID);
                GetEdMesh().EdgePool.SetV0DLNextEdgeID(edgeID, Primitive.InvalidID);
                GetEdMesh().EdgePool.SetV0DLPrevEdgeID(edgeID, Primitive.InvalidID);
                GetEdMesh().EdgePool.SetV1DLNextEdgeID(edgeID, Primitive.InvalidID);
                GetEdMesh().EdgePool.SetV1DLPrevEdgeID(edgeID, Primitive.InvalidID);
            }
            GetEdMesh().KillFace(newFaceID);
		}
	}
}
