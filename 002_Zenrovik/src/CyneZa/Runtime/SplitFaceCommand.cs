/*
 * Splits one face into two along the chord between two of its vertices, as a shelf command. Assign
 * works out the vertex and UV rings of both halves and stores them in the public lists. The shelf
 * then runs the executor steps: back up the face and its vertices, kill the face, and create the
 * two new faces. The new face IDs are kept in SplitFaces and added to the mesh BVH.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime {
	public class SplitFaceCommand : EdMeshShelfCommand, IEdMeshShelfExecutor {

		[field: SerializeField]
		public int FaceID {
			get;
			set;
		}
		[field: SerializeField]
		public int Vertex0ID {
			get;
			set;
		}
		[field: SerializeField]
		public int Vertex1ID {
			get;
			set;
		}
		public List<int> Face0VertexIDs = new List<int>();
		public List<int> Face1VertexIDs = new List<int>();
		public List<int> Face0UVIDs = new List<int>();
		public List<int> Face1UVIDs = new List<int>();
		[field: SerializeField]
		public List<int> SplitFaces {
			get;
			private set;
		} = new List<int>();

		/// <summary>
		/// Returning false marks this command as one that really edits the mesh, not one that only
		/// touches the shelf.
		/// </summary>
		bool IEdMeshShelfExecutor.IsShelfOnly => false;

		void IEdMeshShelfExecutor.InitailizeShelf() {
			InitailizeShelf();
		}

		void IEdMeshShelfExecutor.KillElement() {
			KillElement();
		}

		void IEdMeshShelfExecutor.CreateElement() {
			CreateElement();
		}

		/// <summary>
		/// Left empty on purpose: the split replaces the face instead of changing elements in
		/// place.
		/// </summary>
		void IEdMeshShelfExecutor.ModifyElement() {

		}

		/// <summary>
		/// Backs up everything the split touches: the face, the two chord endpoints and every
		/// vertex of both halves. This lets the shelf restore them.
		/// </summary>
		private void InitailizeShelf() {
			GetShelf().BackupFace(FaceID);
			GetShelf().BackupVertex(Vertex0ID);
			GetShelf().BackupVertex(Vertex1ID);

			GetShelf().BackupVertices(Face0VertexIDs);
			GetShelf().BackupVertices(Face1VertexIDs);
		}

		/// <summary>
		/// The old face is removed from both the shelf and the BVH, so queries can no longer return
		/// it once the halves exist.
		/// </summary>
		private void KillElement() {
			GetShelf().KillOnlyFace(FaceID);
			GetEdMesh().KillFaceBVH(FaceID);
		}

		/// <summary>
		/// Clears SplitFaces first, so running it again holds only the two newest face IDs. The
		/// first entry is always the half on Vertex0's side.
		/// </summary>
		private void CreateElement() {
			SplitFaces.Clear();
			SplitFaces.Add(GetShelf().CreateFace(Face0VertexIDs, Face0UVIDs, -1, null, false, default(PlaneEx)));
			SplitFaces.Add(GetShelf().CreateFace(Face1VertexIDs, Face1UVIDs, -1, null, false, default(PlaneEx)));


			GetEdMesh().AddFaceBVH(SplitFaces.ToList());
		}

		/// <summary>
		/// Runs the same split test as Assign without storing anything. It tells whether both
		/// halves would have at least three contour points, so that each half forms a valid face.
		/// </summary>
		public bool Check(EdMesh edMesh, int inFaceID, int inVertex0ID, int inVertex1ID) {
			EdFaceHelper edFaceHelper = new EdFaceHelper(edMesh, inFaceID);

			// Walks the contour one way from the first vertex to the second, and then back the
			// other way. Only the first list of each walk is used here.
			edFaceHelper.GatherHalfFaceElements(
				inVertex0ID,
				inVertex1ID,
				out List<int> inVertex0ContourPointIDs,
				out List<int> dumpVertex,
				out List<int> dumpLoopVertex
			);

			edFaceHelper.GatherHalfFaceElements(
				inVertex1ID,
				inVertex0ID,
				out List<int> inVertex1ContourPointIDs,
				out dumpLoopVertex,
				out dumpVertex
			);

			return (inVertex0ContourPointIDs.Count >= 3) && (!(inVertex1ContourPointIDs.Count < 3));
		}

		/// <summary>
		/// Clears the shelf stage before anything else, then records the inputs. If either half
		/// would have fewer than three points, it returns early and the previous contour lists stay
		/// as they were.
		/// </summary>
		public void Assign(int inFaceID, int inVertex0ID, int inVertex1ID) {
			GetShelf().SetShelfStageClear(EdMeshShelf.ShelfStage.Initailize);
			FaceID = inFaceID;
			Vertex0ID = inVertex0ID;
			Vertex1ID = inVertex1ID;

			EdFaceHelper edFaceHelper = new EdFaceHelper(GetShelf().GetEdMesh(), FaceID);
			edFaceHelper.GatherHalfFaceElements(
				Vertex0ID,
				Vertex1ID,
				out List<int> inVertex0ContourPointIDs,
				out List<int> dumpUVIDs,
				out List<int> inVertex0ContourUVIDs
			);

			edFaceHelper.GatherHalfFaceElements(
				Vertex1ID,
				Vertex0ID,
				out List<int> inVertex1ContourPointIDs,
				out dumpUVIDs,
				out List<int> inVertex1ContourUVIDs
			);

			if (inVertex0ContourPointIDs.Count < 3 || inVertex1ContourPointIDs.Count < 3)
				return;

			Face0VertexIDs.Clear();
			Face1VertexIDs.Clear();
			Face0UVIDs.Clear();
			Face1UVIDs.Clear();

			Face0VertexIDs.AddRange(inVertex0ContourPointIDs);
			Face1VertexIDs.AddRange(inVertex1ContourPointIDs);

			// A null UV list leaves that half's UV IDs empty.
			if (inVertex0ContourUVIDs != null) {
				Face0UVIDs.AddRange(inVertex0ContourUVIDs);
			}

			if (inVertex1ContourUVIDs != null) {
				Face1UVIDs.AddRange(inVertex1ContourUVIDs);
			}
		}
	}

}
