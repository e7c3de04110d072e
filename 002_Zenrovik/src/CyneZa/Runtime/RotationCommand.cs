/*
 * Rotates a set of vertices about a pivot. The constructor records their original positions and
 * gathers every face and loop around them. UpdateFromToRotation turns a world-space from/to
 * rotation into a local matrix, writes new positions in parallel and marks the affected faces and
 * loops for rebuild. On redo, OnExecute applies the stored Rotation again with the stored
 * world-to-local matrix, and undo writes the original positions back. Each apply starts from
 * OriginalPositions, so repeated calls do not build on each other.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Zenrovik.UModeler.Models;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Zenrovik.CyneZa.Runtime
{
    public class RotationCommand : UMXModelerCommandBase
    {
        /// <summary>
        /// Set by the constructor; GetEdMesh returns it in preference to the base mesh.
        /// </summary>
        [field: SerializeField] public EdMesh EdMesh { get; protected set; }

        /// <summary>
        /// InitTransform sets this to zero and nothing here changes it, so the TRS translation is
        /// zero.
        /// </summary>
        [field: SerializeField] private Vector3 Position { get; set; }
        [field: SerializeField] public Quaternion Rotation { get; set; }
        /// <summary>
        /// Set to one in InitTransform and not changed here, so the TRS applies no scale of its
        /// own.
        /// </summary>
        [field: SerializeField] private Vector3 Scale { get; set; }

        [field: SerializeField] public Vector3 PivotPos { get; set; }
        [field: SerializeField] public Quaternion PivotRotation { get; set; }

        [field: SerializeField] public int[] VertexIDs { get; set; }
        [field: SerializeField] public int[] FaceIDs { get; set; }
        [field: SerializeField] public int[] LoopIDs { get; set; }
        /// <summary>
        /// Parallel to VertexIDs, holding each vertex's position before any rotation; it is the
        /// base for every apply and the target of undo.
        /// </summary>
        [field: SerializeField] public Vector3[] OriginalPositions { get; set; }
        [field: SerializeField] public int[] UpdateTriangulateFaceIDs { get; set; }

        /// <summary>
        /// Zero until the first non-redo UpdateFromToRotation; it is serialized so redo uses the
        /// matrix from the original run.
        /// </summary>
        [SerializeField] private Matrix4x4 worldToLocalMat = Matrix4x4.zero;


        public override EdBuildHint BuildHint => EdBuildHint.Positions;

        public RotationCommand(EdMesh inEdMesh, CyneZaEditableMesh modelerMesh, List<int> inVertexIDs, Vector3 inPivotPos)
            : this(inEdMesh, modelerMesh, inVertexIDs, inPivotPos, Quaternion.identity)
        {
        }

        public RotationCommand(EdMesh inEdMesh, CyneZaEditableMesh modelerMesh, List<int> inVertexIDs, Vector3 inPivotPos, Quaternion inPivotRotation)
        {
            EdMesh = inEdMesh;
            ModelerMesh = modelerMesh;
            VertexIDs = inVertexIDs.ToArray();
            InitTransform(inPivotPos, inPivotRotation);
        }

        public bool UpdateFromToRotation(Vector3 fromDireciton, Vector3 toDirection, bool isRedo = false)
        {
            EdMesh edMesh = GetEdMesh();
            if (!isRedo)
            {
                worldToLocalMat = GetModeler().transform.worldToLocalMatrix; //restore matrix when redoing
            }
            
            Quaternion rot = GetModeler().transform.rotation;
            Quaternion rotInvert = Quaternion.Inverse(rot);
            Matrix4x4 invScaleMat = Matrix4x4.Scale(GetModeler().transform.lossyScale);
            
            // Conjugating by the object's rotation expresses the world-space from/to rotation in
            // the object's local frame.
            Rotation = rotInvert * Quaternion.FromToRotation(fromDireciton, toDirection) * rot;//rotation of world space by vector
            
            // Applying the lossy scale, rotating and then applying the inverse scale makes the
            // rotation act on world-proportioned coordinates before the result returns to local
            // space.
            Matrix4x4 tm = invScaleMat.inverse * Matrix4x4.TRS(worldToLocalMat.MultiplyVector(Position), Rotation, Scale) * invScaleMat;
            
            // Each partition handles its own range of indices, so every vertex is written by one
            // worker only.
            UMXParallel.ForEach(Partitioner.Create(0, VertexIDs.Length), (range, loopState) =>
            {
                for (int i = range.Item1; i < range.Item2; i++)
                {
                    EdVertexHelper vh = new EdVertexHelper(edMesh, VertexIDs[i]);
                    // With pivot (1,0,0), original (2,0,0), 90 degrees about Z and unit scale, the
                    // point becomes (0,1,0), then (1,1,0) after the pivot is added back.
                    vh.Pos = tm.MultiplyPoint3x4(OriginalPositions[i] - PivotPos);
                    vh.Pos += PivotPos;
                }
            });

            UpdateLoops();
            return true;
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            var edMesh = GetEdMesh();

            UMXParallel.ForEach(Partitioner.Create(0, VertexIDs.Length), (range, loopState) =>
            {
                for (int i = range.Item1; i < range.Item2; i++)
                {
                    EdVertexHelper vh = new EdVertexHelper(edMesh, VertexIDs[i]);
                    vh.Pos = OriginalPositions[i];
                }
            });

            // Refreshes faces and loops after restoring, just as an apply does.
            UpdateLoops();
        }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            // Only acts on redo; on the first execute, positions come from UpdateFromToRotation
            // calls instead, and the redo matrix reads the current lossy scale.
            if (commandContext.IsRedoing)
            {
                EdMesh edMesh = GetEdMesh();
                Matrix4x4 invScaleMat = Matrix4x4.Scale(GetModeler().transform.lossyScale);
                Matrix4x4 tm = invScaleMat.inverse * Matrix4x4.TRS(worldToLocalMat.MultiplyVector(Position), Rotation, Scale) * invScaleMat;

                UMXParallel.ForEach(Partitioner.Create(0, VertexIDs.Length), (range, loopState) =>
                {
                    for (int i = range.Item1; i < range.Item2; i++)
                    {
                        EdVertexHelper vh = new EdVertexHelper(edMesh, VertexIDs[i]);
                        vh.Pos = tm.MultiplyPoint3x4(OriginalPositions[i] - PivotPos);
                        vh.Pos += PivotPos;
                    }
                });
                
                
                UpdateLoops();
            }
        }

        /// <summary>
        /// Both face sets get the same plane, bounding box and triangle hints, and all hints are
        /// set on the loops before the build version is refreshed and caches are invalidated.
        /// </summary>
        protected void UpdateLoops()
        {
            EdMesh edMesh = GetEdMesh();
            const EdFaceHint hint = EdFaceHint.Plane | EdFaceHint.BoundBox | EdFaceHint.Triangles;

            foreach (var faceID in FaceIDs)
            {
                edMesh.MeshCache.MarkHintFace(faceID, hint);
            }

            foreach (var faceID in UpdateTriangulateFaceIDs)
            {
                edMesh.MeshCache.MarkHintFace(faceID, hint);
            }

            edMesh.MeshCache.MarkHintLoops(LoopIDs, EdLoopHint.All);

            GetEdMesh().BuildVersion.RefreshVersion(EdBuildHint.All);
            GetEdMesh().InvalidateCacheObsolete();
        }

        protected override EdMesh GetEdMesh()
        {
            if (EdMesh != null)
                return EdMesh;

            return base.GetEdMesh();
        }

        /// <summary>
        /// Needs VertexIDs set beforehand, because OriginalPositions is sized from it.
        /// </summary>
        protected void InitTransform(Vector3 inPivotPos, Quaternion inPivotRotation)
        {
            PivotPos = inPivotPos;
            PivotRotation = inPivotRotation;
            Position = Vector3.zero;
            Rotation = Quaternion.identity;
            Scale = Vector3.one;
            OriginalPositions = new Vector3[VertexIDs.Length];

            OrderablePartitioner<Tuple<int, int>> partitioner = Partitioner.Create(0, VertexIDs.Length);

            object lockFaceList = new object();
            List<int> facesList = new List<int>();
            var triangulateFaces = new HashSet<int>();
            var edMesh = GetEdMesh();
            
            // Each partition gathers the faces around every edge of its vertices into a local list
            // and merges it under the lock, so facesList can hold duplicates.
            UMXParallel.ForEach(partitioner, (range, loopState) =>
            {
                List<int> tmpFaces = new List<int>();
                for (int i = range.Item1; i < range.Item2; i++)
                {
                    EdVertexHelper vh = new EdVertexHelper(edMesh, VertexIDs[i]);
                    OriginalPositions[i] = vh.Pos;
                    foreach (int edgeID in new DiskEdgeIter(edMesh, VertexIDs[i]))
                    {
                        foreach (int faceID in new RadialFaceIter(edMesh, edgeID))
                        {
                            tmpFaces.Add(faceID);
                        }
                    }
                }

                lock (lockFaceList)
                {
                    facesList.AddRange(tmpFaces);
                }
            });

            // triangulateFaces is still empty here, so totalFaces is the distinct set of faces
            // adjacent to the vertices.
            IEnumerable<int> totalFaces = triangulateFaces.Union(facesList).Distinct();
            
            // The capacity assumes about four loops per face.
            List<int> tmpLoops = new List<int>(totalFaces.Count() * 4);
            foreach (var faceID in totalFaces)
            {
                // Collects the loops of each face's outer boundary and of every hole in it.
                foreach (int i in new FaceLoopIter(edMesh, faceID, false))
                {
                    tmpLoops.Add(i);
                }

                foreach (var faceHoleInFaceIter in new FaceHoleInFaceIter(edMesh, faceID))
                {
                    foreach (var i in new FaceHoleLoopIter(edMesh, faceHoleInFaceIter))
                    {
                        tmpLoops.Add(i);
                    }
                }
            }

            LoopIDs = tmpLoops.ToArray();
            
            HashSet<int> faces = new HashSet<int>();
            HashSet<int> vertexIDs = new HashSet<int>(VertexIDs);
            
            foreach (var faceID in totalFaces)
            {
                // A face goes to FaceIDs only if all of its vertices are being rotated; a quad
                // with 3 of its 4 vertices selected goes to UpdateTriangulateFaceIDs instead.
                bool bTriangulateFace = false;

                foreach (var vertexID in new FaceVertexIter(GetEdMesh(), faceID, false))
                {
                    if (!vertexIDs.Contains(vertexID))
                    {
                        triangulateFaces.Add(faceID);
                        bTriangulateFace = true;
                        break;
                    }
                }

                if (!bTriangulateFace)
                {
                    faces.Add(faceID);
                }
            }

            FaceIDs = faces.ToArray();
            UpdateTriangulateFaceIDs = triangulateFaces.ToArray();
        }
    }
}
