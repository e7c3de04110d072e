/*
 * Assigns faces to smoothing groups by breadth-first flood fill, where a face joins a group when
 * its normal is within Angle degrees of the neighbour it was reached from. Each face in FaceIDs is
 * seeded or reached once, because it leaves unvisitedFaces the moment it is picked. Its smoothing
 * group is reset to 0. For each group the fill records two lists: the faces in the group, and the
 * faces across sharper edges that border it. Both lists go to FacePool.SetSmoothingGroupFacesList,
 * which does the final group assignment.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class AutoSmoothingGroupCommand : SmoothingGroupCommand
    {
        /// <summary>
        /// Compared against Vector3.Angle, so it is in degrees and the test is inclusive (&lt;=
        /// Angle).
        /// </summary>
        [field: SerializeField]
        public float Angle { get; set; }

        public AutoSmoothingGroupCommand() { }

        public AutoSmoothingGroupCommand( RenderableElemIDs inDeselectedElems, float inAngle ) : base( inDeselectedElems, 0 )
        {
            Angle = inAngle;
        }

        protected override void SetSmoothingMask()
        {
            List<List<int>> visitedFacesList = new List<List<int>>();
            List<HashSet<int>> adjacentVisitedFacesList = new List<HashSet<int>>();

            // Faces not yet placed in any group; each face is removed exactly once, either as a
            // seed or when enqueued.
            HashSet<int> unvisitedFaces = new HashSet<int>( FaceIDs );

            int topLoop = 10000000;
            while (topLoop > 0)
            {
                topLoop--;

                if (unvisitedFaces.Count < 1)
                    break;

                // HashSet enumeration order decides which face seeds the next group.
                int faceID = unvisitedFaces.First();
                unvisitedFaces.Remove(faceID);

                GetEdMesh().FacePool.SetSmoothingGroup(faceID, 0);
                GetEdMesh().MeshCache.MarkUpdateByFace(faceID, EdVertexHint.All, EdLoopHint.All, EdEdgeHint.All);



                List<int> visitedFaces = new List<int>();
                HashSet<int> adjacentVisitedFaces = new HashSet<int>();

                Queue<int> unstacked = new Queue<int>();
                unstacked.Enqueue(faceID);

                int loop = 1000000;
                while (loop > 0)
                {
                    loop--;

                    if (unstacked.Count < 1)
                        break;

                    faceID = unstacked.Dequeue();
                    visitedFaces.Add(faceID);
                    // A face can be recorded as a sharp neighbour from one side and still join the
                    // group through a smooth path; removing it here keeps group members out of the
                    // border set.
                    adjacentVisitedFaces.Remove(faceID);

                    EdFaceHelper curFace = new EdFaceHelper(GetEdMesh(), faceID);

                    Vector3 normal = curFace.Plane.Normal;
                    curFace.SmoothingGroup = 0;

                    curFace.GatherAllEdgesAdjacentFaceIDs(out HashSet<int> adjacentFaces);

                    foreach (int adjacentFaceID in adjacentFaces)
                    {
                        EdFaceHelper adjacentFace = new EdFaceHelper(GetEdMesh(), adjacentFaceID);

                        // The test uses the current face's normal, not the seed's, so curvature
                        // can build up: with Angle 30, faces turning 20° each step all join, even
                        // though the two ends differ by 40°.
                        if (Vector3.Angle(adjacentFace.Plane.Normal, normal) <= Angle)
                        {
                            // Removing at enqueue time, not at dequeue, stops a face reached from
                            // two group members from being queued twice.
                            if (unvisitedFaces.Contains(adjacentFaceID))
                            {
                                unstacked.Enqueue(adjacentFaceID);
                                unvisitedFaces.Remove(adjacentFaceID);
                                GetEdMesh().FacePool.SetSmoothingGroup(adjacentFaceID, 0);
                            }
                        }
                        else
                        {
                            // Only faces not yet in this group are recorded as border faces;
                            // visitedFaces is a List, so this check is linear in the group size.
                            if (!visitedFaces.Contains(adjacentFaceID))
                            {
                                adjacentVisitedFaces.Add(adjacentFaceID);
                            }
                        }
                    }
                }

                if (visitedFaces.Count >= 1)
                {
                    // The two lists are appended together, so index i in each refers to the same
                    // group.
                    visitedFacesList.Add(visitedFaces);
                    adjacentVisitedFacesList.Add(adjacentVisitedFaces);
                }
            }

            GetEdMesh().FacePool.SetSmoothingGroupFacesList(ref visitedFacesList, ref adjacentVisitedFacesList);
        }
    }
}
