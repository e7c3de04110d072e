/*
 * Sweeps a profile face along a path of vertices and builds the result as a sequence of
 * sub-commands. The sweep starts from the path segment whose midpoint is nearest the center of the
 * profile's bounding box. Calculate gives each path point a miter plane and an outgoing direction.
 * ModifyVertices may reverse the profile's point order, or cut it down to two points when the
 * profile plane contains the path direction. Rings of new vertices are projected onto the planes
 * going backward and forward from the start segment. Quads join consecutive rings, open paths get
 * end caps, and finally the profile face and the path vertices are removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenrovik.UModeler.Loggings;
using UnityEngine;
using MessagePack;

namespace Zenrovik.CyneZa.Runtime
{
    public class FollowInstantCommand : UMXCompositeCommand
    {
        /// <summary>
        /// Path vertices in order; for a closed path the last one links back to the first.
        /// </summary>
        [field: SerializeField]
        public int[] PathVertexIDs { get; set; }
        [field: SerializeField]
        public int ProfileFaceID { get; set; }
        [field: SerializeField]
        public bool IsOpenPath { get; private set; } = false; // true=Open, false=Close
        /// <summary>
        /// Midpoint of the chosen start segment. GetOptimalPath sets it and CreateNewVertices reads
        /// it, so GetOptimalPath must run first in the same execution.
        /// </summary>
        private Vector3 followStartPoint = new Vector3();

        public FollowInstantCommand()
        {
        }

        public FollowInstantCommand(List<int> pathVertices, int profileFaceID, bool isOpenPath)
        {
            // The list is copied into an array; a null list throws here.
            PathVertexIDs = pathVertices.ToArray();
            ProfileFaceID = profileFaceID;
            IsOpenPath = isOpenPath;
        }

        protected override void ExecuteCommandsImpl()
        {
            // Profile positions are read before the KillFaceCommand below removes the face.
            List<Vector3> path = GetOptimalPath(out int nearestVertexIndex);
            Calculate(path, out List<PlaneEx> planes, out List<Vector3> directions);
            List<Vector3> sourcePosition = new List<Vector3>();
            foreach (int vertexID in new FaceVertexIter(GetEdMesh(), ProfileFaceID, false))
            {
                EdVertexHelper vertexHelper = new EdVertexHelper(GetEdMesh(), vertexID);
                Vector3 worldPosition = vertexHelper.Pos;
                sourcePosition.Add(worldPosition);
            }
            
            Vector3 faceNormal = new EdFaceHelper(GetEdMesh(), ProfileFaceID).Plane.Normal;
            // The outgoing direction of the start segment decides the winding, or the two-point
            // reduction, of the profile.
            ModifyVertices(sourcePosition, faceNormal, directions[nearestVertexIndex]);
            List<List<int>> newVertices = CreateNewVertices(sourcePosition, planes, path, nearestVertexIndex);
            // Rings are ordered along the path, so consecutive lists are joined by quads.
            CreateNewFaces(newVertices);

            // Extrusion 명령은 입력받은 Profile 과 Path 를 지워줘야 함.
            KillFaceCommand killFaceCommand = new KillFaceCommand
            {
                ModelerMesh = GetModeler(),
                FaceID = ProfileFaceID
            };
            ExecuteAndAddCommand(killFaceCommand);

            KillVerticesCommand killVerticesCommand = new KillVerticesCommand
            {
                ModelerMesh = GetModeler(),
                VertexIDs = PathVertexIDs
            };
            ExecuteAndAddCommand(killVerticesCommand);
        }

        /// <summary>
        /// Returns the path positions in vertex order. It also picks the segment i→(i+1) whose
        /// midpoint is closest to the profile's bounding-box center, and records that midpoint in
        /// followStartPoint. With no path vertices, nearestVertexIndex stays -1.
        /// </summary>
        private List<Vector3> GetOptimalPath(out int nearestVertexIndex)
        {
            AABB bbox = new AABB();
            bbox.Reset();
            foreach (int vertexID in new FaceVertexIter(GetEdMesh(), ProfileFaceID, false))
            {
                EdVertexHelper v = new EdVertexHelper(GetEdMesh(), vertexID);
                bbox.Add(v.Pos);
            }

            Vector3 c = bbox.GetCenter();
            float minDist = System.Single.MaxValue;
            List<Vector3> interPos = new List<Vector3>();
            nearestVertexIndex = -1;

            for (int i = 0; i < PathVertexIDs.Length; i++)
            {
                EdVertexHelper v0 = new EdVertexHelper(GetEdMesh(), PathVertexIDs[i]);
                EdVertexHelper v1 = new EdVertexHelper(GetEdMesh(), PathVertexIDs[(i + 1) % PathVertexIDs.Length]);
                Vector3 center = (v0.Pos + v1.Pos) * 0.5f;
                interPos.Add(v0.Pos);

                float d = Vector3.Distance(center, c);
                // An open path has no segment from the last vertex back to the first, so that
                // wrap-around segment is never chosen.
                if (minDist > d && !(IsOpenPath && i == PathVertexIDs.Length - 1))
                {
                    minDist = d;
                    nearestVertexIndex = i;
                    followStartPoint = center;
                }
            }

            return interPos;
        }

        /// <summary>
        /// For each path point, builds a plane through it whose normal bisects the incoming and
        /// outgoing directions, and records the outgoing direction. For example, at (1,0,0) between
        /// (0,0,0) and (1,1,0), v0 = (1,0,0), v1 = (0,1,0) and the normal is (0.707, 0.707, 0), a
        /// 45° miter.
        /// </summary>
        private void Calculate(List<Vector3> path, out List<PlaneEx> planes, out List<Vector3> directions)
        {
            planes = new List<PlaneEx>();
            directions = new List<Vector3>();
            for (int i = 0; i < path.Count; i++)
            {
                // Indices wrap, so the first and last points of a closed path use each other as
                // neighbors.
                Vector3 p = path[(i - 1 + path.Count) % path.Count];
                Vector3 c = path[i];
                Vector3 n = path[(i + 1 + path.Count) % path.Count];

                Vector3 v0 = (c - p).normalized;
                Vector3 v1 = (n - c).normalized;
                Vector3 middle = v0 + v1;
                middle.Normalize();
                // An open path has no neighbor across its ends, so its first plane uses the
                // outgoing direction and its last plane uses the incoming one.
                middle = (IsOpenPath && i == 0) ? v1 : (IsOpenPath && i == path.Count - 1) ? v0 : middle;

                directions.Add(v1);
                planes.Add(new PlaneEx(middle, c));
            }
        }

        /// <summary>
        /// Reverses the profile order when its normal points along the path direction. When the dot
        /// product is exactly zero, it keeps only the pair of points whose connecting direction is
        /// most nearly perpendicular to the path, and among equally perpendicular pairs the
        /// farther-apart one. maxDistance holds the smallest |dot| seen so far.
        /// </summary>
        private void ModifyVertices(List<Vector3> sourcePosition, Vector3 planeNormal, Vector3 pathDirection)
        {
            float result = Vector3.Dot(planeNormal, pathDirection);
            if (result > 0)
            {
                sourcePosition.Reverse();
            }

            float maxDistance = Single.MaxValue;
            float longestDistance = Single.MinValue;
            (int, int) foundVertices = (Int32.MaxValue, Int32.MaxValue);
            if (result == 0)
            {
                for (int i = 0; i < sourcePosition.Count; i++)
                {
                    for (int j = i + 1; j < sourcePosition.Count; j++)
                    {
                        Vector3 direction = sourcePosition[j] - sourcePosition[i];
                        float dotProduct = Vector3.Dot(pathDirection, direction.normalized);
                        if (Mathf.Abs(dotProduct) < maxDistance)
                        {
                            maxDistance = Mathf.Abs(dotProduct);
                            foundVertices = (i, j);
                            longestDistance = direction.magnitude;
                        }
                        else if(Mathf.Abs(dotProduct) == maxDistance)
                        {
                            if (longestDistance < direction.magnitude)
                            {
                                foundVertices = (i, j);
                                longestDistance = direction.magnitude;
                            }
                        }
                    }
                }

                Vector3 vector0 = sourcePosition[foundVertices.Item1];
                Vector3 vector1 = sourcePosition[foundVertices.Item2];
                // Points are removed by value, keeping every position equal to either chosen
                // point.
                sourcePosition.RemoveAll(x => x != vector0 && x != vector1);
            }
        }

        /// <summary>
        /// The ring starting at idx goes backward along the path down to index 0 and is inserted at
        /// the front. The ring starting at idx + 1 goes forward to the last plane and is appended.
        /// For example, with 4 points and idx 1, the rings are made for planes 1, 0, 2, 3 and end
        /// up ordered 0, 1, 2, 3.
        /// </summary>
        private List<List<int>> CreateNewVertices(List<Vector3> sourcePosition, List<PlaneEx> planes, List<Vector3> path, int idx)
        {
            List<List<int>> newFaces = new List<List<int>>();
            CreateVerticesForward(newFaces, sourcePosition, planes, path, this.followStartPoint, idx);
            CreateVerticesBackward(newFaces, sourcePosition, planes, path, this.followStartPoint, idx + 1);
            return newFaces;
        }

        private void CreateVerticesForward(List<List<int>> newFaces, List<Vector3> sourcePosition, List<PlaneEx> planes, List<Vector3> path, Vector3 pos, int currIndex)
        {
            if (currIndex < 0 || currIndex > planes.Count)
            {
                return;
            }

            // The first step points from the start midpoint toward path[currIndex]; later steps
            // follow the path segment into that point.
            Vector3 direction = path[currIndex] - pos;
            direction.Normalize();

            List<int> innerLoop = new List<int>();
            List<Vector3> innerSourcePosition = new List<Vector3>();
            foreach (Vector3 src in sourcePosition)
            {
                // Each profile point is moved along the step direction by the distance Rayhit
                // reports to plane currIndex.
                planes[currIndex].Rayhit(new Ray(src, direction), out var filterDist);
                Vector3 newVertexPos = src + direction * filterDist;
                CreateVertexCommand newVertexCommand = new CreateVertexCommand
                {
                    ModelerMesh = GetModeler(),
                    Pos = newVertexPos
                };
                ExecuteAndAddCommand(newVertexCommand);
                innerLoop.Add(newVertexCommand.NewVertexID);
                innerSourcePosition.Add(newVertexPos);
            }

            // Inserting at the front keeps rings in path order as this side walks toward index 0.
            newFaces.Insert(0, innerLoop);
            // The prefix decrement passes currIndex - 1, with the projected ring as the next
            // source and path[currIndex] as the next starting point.
            CreateVerticesForward(newFaces, innerSourcePosition, planes, path, path[currIndex], --currIndex);
        }

        private void CreateVerticesBackward(List<List<int>> newFaces, List<Vector3> sourcePosition, List<PlaneEx> planes, List<Vector3> path, Vector3 pos, int currIndex)
        {
            if (currIndex < 0 || currIndex >= planes.Count)
            {
                return;
            }

            Vector3 direction = path[currIndex] - pos;
            direction.Normalize();

            List<int> innerLoop = new List<int>();
            List<Vector3> innerSourcePosition = new List<Vector3>();
            foreach (Vector3 src in sourcePosition)
            {
                planes[currIndex].Rayhit(new Ray(src, direction), out var filterDist);
                Vector3 newVertexPos = src + direction * filterDist;
                CreateVertexCommand newVertexCommand = new CreateVertexCommand
                {
                    ModelerMesh = GetModeler(),
                    Pos = newVertexPos,
                };
                ExecuteAndAddCommand(newVertexCommand);
                innerLoop.Add(newVertexCommand.NewVertexID);
                innerSourcePosition.Add(newVertexPos);
            }

            // Appending keeps rings in path order as this side walks toward the last index.
            newFaces.Add(innerLoop);
            CreateVerticesBackward(newFaces, innerSourcePosition, planes, path, path[currIndex], ++currIndex);
        }

        /// <summary>
        /// Joins ring i to ring i+1 with one quad per profile edge, wrapping from the last ring to
        /// the first only on a closed path.
        /// </summary>
        private void CreateNewFaces(List<List<int>> newVerticesGroup)
        {
            for (int i = 0; i < newVerticesGroup.Count; i++)
            {
                if (i == newVerticesGroup.Count - 1 && IsOpenPath)
                {
                    continue;
                }

                List<int> currentVertices = newVerticesGroup[i];
                List<int> nextVertices = newVerticesGroup[(i + 1) % newVerticesGroup.Count];

                for (int j = 0; j < currentVertices.Count; j++)
                {
                    // The quad order is current[j+1], current[j], next[j], next[j+1], with profile
                    // indices wrapping at the ring's end.
                    CreateFaceCommand createFaceCommand = new CreateFaceCommand
                        (
                            new List<int>
                            {
                              currentVertices[(j + 1) % currentVertices.Count],
                              currentVertices[j],
                              nextVertices[j],
                              nextVertices[(j + 1) % nextVertices.Count]
                            }
                        )
                    {
                        ModelerMesh = GetModeler()
                    };

                    ExecuteAndAddCommand(createFaceCommand);
                }
            }

            // Open draw일 경우 첫 face와 마지막 face를 하나 만들어 줌.
            if (IsOpenPath)
            {
                // The head cap uses the first ring in its stored order.
                CreateFaceCommand headFace = new CreateFaceCommand(newVerticesGroup[0])
                {
                    ModelerMesh = GetModeler()
                };
                ExecuteAndAddCommand(headFace);

                List <int> tailInnerLoop = newVerticesGroup[newVerticesGroup.Count-1];
                // The reversal runs after all quads are made, since it changes the stored list in
                // place. It gives the tail cap the opposite vertex order from the head cap.
                tailInnerLoop.Reverse();
                headFace = new CreateFaceCommand(tailInnerLoop)
                {
                    ModelerMesh = GetModeler()
                };
                ExecuteAndAddCommand(headFace);
            }
        }
    }
}
