/*
 * An undoable edit that moves, rotates and scales a set of mesh vertices about a pivot, while
 * soft-selected vertices follow by weight. Construction snapshots the original positions of both
 * sets and gathers the faces and loops they touch. UpdatePosition rebuilds every position from
 * those snapshots with the new offset, rotation and scale, then marks the touched faces and loops
 * for cache rebuild. OnUndo writes the snapshots back, and OnExecute replays the stored transform
 * only on redo.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Zenrovik.CyneZa.Runtime;


namespace Zenrovik.CyneZa.Runtime
{
    public class TranslateElementCommand : UMXModelerCommandBase
	{
        [field: SerializeField]
        public EdMesh EdMesh { get; protected set; }

        [field: SerializeField]
        private Vector3 Position { get; set; }
        [field: SerializeField]
        private Quaternion Rotation { get; set; }
        [field: SerializeField]
        private Vector3 Scale { get; set; }
        [field: SerializeField]
        public Vector3 PivotPos { get; set; }
        [field: SerializeField]
        public Vector3 RedoPivotPos { get; set; }

        /// <summary>
        /// Captured on each interactive update and reused on redo, so a replay maps the world-space
        /// offset with the modeler transform from the time of the edit, not the current one.
        /// </summary>
        [SerializeField]
        private Matrix4x4 worldToLocalMat = Matrix4x4.zero;

        [field: SerializeField]
        public Quaternion PivotRotation { get; set; }

        [field: SerializeField]
        public int[] VertexIDs {get; set; }
        [field: SerializeField]
        public int[] FaceIDs {get; set; }
		[field: SerializeField]
		public int[] LoopIDs {get; set; }
        [field: SerializeField]
        public int[] TestLoopIDs {get; set; }
        [field: SerializeField]
        public Vector3[] OriginalPositions {get; set; }
        [field: SerializeField]
        public int[] SoftVertexIDs {get; set; }
        [field: SerializeField]
        public float[] SoftVertexWeights {get; set; }
        [field: SerializeField]
        public Vector3[] SoftOriginalPositions {get; set; }
        [field: SerializeField]
        public int[] UpdateTriangulateFaceIDs { get; set; }

        public override EdBuildHint BuildHint => EdBuildHint.MeshAll ;

        public bool UpdatePosition(Vector3 inPosition, Quaternion inRotation, Vector3 inScale, bool isRedo = false)
        {
            // A repeat call with the same transform is skipped and returns false, but a redo
            // always reapplies.
            if ((Position == inPosition && Rotation == inRotation && Scale == inScale) && !isRedo)
                return false;

            // Rotation counts as changed only when it differs from the stored value or on redo.
            // This decides whether face planes and triangles are rebuilt, or only bounds.
            var rotationUpdate = Rotation != inRotation | isRedo;
            Position = inPosition;
            Rotation = inRotation;
            Scale = inScale;
            
            var edMesh = GetEdMesh();
            
            if (!isRedo)
            {
                worldToLocalMat = GetModeler().transform.worldToLocalMatrix;
            }

            Quaternion meshRotation = GetModeler().transform.rotation;
            Quaternion invMeshRotation = Quaternion.Inverse(meshRotation);
            Rotation.ToAngleAxis(out var angle, out var axis);

            // MultiplyVector leaves out the matrix's translation part, so the world offset is only
            // turned into the mesh's local axes and scale.
            var tmMeshWorldTranslation = Matrix4x4.Translate(worldToLocalMat.MultiplyVector(Position));
            var tmMeshWorldRotation = Matrix4x4.Rotate(Quaternion.AngleAxis(angle, axis));
            
            var tmPivotRotation = Matrix4x4.Rotate(PivotRotation);
            // The scale's difference from one is rotated into mesh-local axes, then one is added
            // back; with an unrotated mesh, a Scale of (2,1,1) stays (2,1,1).
            var tmScale = Matrix4x4.Rotate(invMeshRotation).MultiplyPoint(Scale - Vector3.one) + Vector3.one;
            // The scale sits between the pivot and mesh rotations and their inverses, so the
            // stretch runs along axes set by the pivot rotation rather than the raw local axes. In
            // the final matrix, vertices are scaled first, then rotated, then translated.
            var tmMesh = Matrix4x4.Rotate(invMeshRotation) * tmPivotRotation * Matrix4x4.Scale(tmScale) * tmPivotRotation.inverse * Matrix4x4.Rotate(meshRotation);

            var tmElement = tmMeshWorldTranslation * tmMeshWorldRotation * tmMesh;
            var rangePartitioner = Partitioner.Create(0, VertexIDs.Length);
            
            // Only the translation moves the pivot itself; rotation and scale act around it.
            RedoPivotPos = tmMeshWorldTranslation.MultiplyPoint(PivotPos);
            UMXParallel.ForEach(rangePartitioner, (range, loopState) =>
                {
                    for (int i = range.Item1; i < range.Item2; i++)
                    {
                        var vh = new EdVertexHelper(edMesh, VertexIDs[i]);
                        // Positions are always rebuilt from OriginalPositions, so successive
                        // updates do not compound. Example: pivot (1,0,0), original (2,0,0) and
                        // uniform Scale 2 with nothing else give (1,0,0) scaled to (2,0,0), plus
                        // the pivot, ending at (3,0,0).
                        vh.Pos = tmElement.MultiplyPoint3x4(OriginalPositions[i] - PivotPos);
                        vh.Pos += PivotPos;
                    }
                }
            );
            
            if (SoftVertexIDs != null && SoftVertexIDs.Length > 0)
            {
                // Soft vertices use a plain TRS of the same offset, rotation and Scale about the
                // pivot, without the pivot and mesh rotation handling used for the main vertices.
                var tmSoft = Matrix4x4.TRS(worldToLocalMat.MultiplyVector(Position), Quaternion.AngleAxis(angle, axis), Scale);
                var softRangePartitioner = Partitioner.Create(0, SoftVertexIDs.Length);
                UMXParallel.ForEach(softRangePartitioner, (range, loopState) =>
                    {
                        for (int i = range.Item1; i < range.Item2; i++)
                        {
                            var vh = new EdVertexHelper(edMesh, SoftVertexIDs[i]);
                            // The weight blends the snapshot with the fully moved position: 0
                            // leaves the vertex in place, 1 moves it fully, and 0.5 moves it
                            // halfway.
                            vh.Pos = Vector3.Lerp(SoftOriginalPositions[i], tmSoft.MultiplyPoint3x4(SoftOriginalPositions[i] - PivotPos) + PivotPos, SoftVertexWeights[i]);
                        }
                    }
                );
            }
            UpdateLoops(rotationUpdate);

            return true;
        }

        /// <summary>
        /// Restores the main vertices in parallel and the soft vertices in sequence from the
        /// snapshots. It then passes true, so face planes and triangles are rebuilt as well as
        /// bounds.
        /// </summary>
        protected override void OnUndo(UMXCommandContext commandContext)
        {
            var edMesh = GetEdMesh();

            var rangePartitioner = Partitioner.Create(0, VertexIDs.Length);
            UMXParallel.ForEach(rangePartitioner, (range, loopState) =>
                {
                    for (int i = range.Item1; i < range.Item2; i++)
                    {
                        var vh = new EdVertexHelper(edMesh, VertexIDs[i]);
                        vh.Pos = OriginalPositions[i];
                    }
                }
            );

            for (int i = 0; i < SoftVertexIDs.Length; i++)
            {
                var vh = new EdVertexHelper(edMesh, SoftVertexIDs[i]);
                vh.Pos = SoftOriginalPositions[i];
            }
            UpdateLoops(true);
        }


        protected void UpdateLoops(bool updateRotation)
		{
            var edMesh = GetEdMesh();

            EdFaceHint rotationCheckHint = EdFaceHint.Plane | EdFaceHint.BoundBox | EdFaceHint.Triangles;
            // Faces whose vertices all move get only a bounding-box refresh when rotation is
            // unchanged. Faces in UpdateTriangulateFaceIDs always get plane, bounds and triangles,
            // since part of each such face stays behind and the face deforms.
            EdFaceHint boundHintOnly = (updateRotation) ? (EdFaceHint.Plane | EdFaceHint.BoundBox | EdFaceHint.Triangles) : EdFaceHint.BoundBox;

            foreach (var faceID in FaceIDs)
            {
                edMesh.MeshCache.MarkHintFace(faceID, boundHintOnly);
            }

            foreach (var faeID in UpdateTriangulateFaceIDs)
            {
                edMesh.MeshCache.MarkHintFace(faeID, rotationCheckHint);
            }
            edMesh.MeshCache.MarkHintLoops(LoopIDs, EdLoopHint.All);

			// Any rotation, or any partly moved face, calls for the wider All rebuild; otherwise
			// MeshAll is enough.
			if (updateRotation || UpdateTriangulateFaceIDs.Length != 0)
				GetEdMesh().BuildVersion.RefreshVersion(EdBuildHint.All);
			else
				GetEdMesh().BuildVersion.RefreshVersion(EdBuildHint.MeshAll);
			GetEdMesh().InvalidateCacheObsolete();
        }
		protected void InitTransform(Vector3 inPivotPos, Quaternion inPivotRotation)
		{
			PivotPos = inPivotPos;
			PivotRotation = inPivotRotation;
            // Starting from identity means a first UpdatePosition with zero offset, identity
            // rotation and unit scale changes nothing and returns false.
            Position = Vector3.zero;
	        Rotation = Quaternion.identity;
            Scale = Vector3.one;

            OriginalPositions = new Vector3[VertexIDs.Length];

            var rangePartitioner = Partitioner.Create(0, VertexIDs.Length);
            object lockFaceList = new object();
            var facesList = new List<int>();
            var allFacesHashSet = new HashSet<int>();
            var edMesh = GetEdMesh();
            // Each partition gathers faces into its own list and merges once under the lock. The
            // merged list can hold duplicates, which the union below removes.
            UMXParallel.ForEach(rangePartitioner, (range, loopState) =>
				{
                    var currentFacesList = new List<int>();
                    for (int i = range.Item1; i < range.Item2; i++)
                    {
                        var vh = new EdVertexHelper(edMesh, VertexIDs[i]);
                        OriginalPositions[i] = vh.Pos; 
                        
                        foreach (int edgeID in new DiskEdgeIter(edMesh, VertexIDs[i]))
                        {
                            foreach (int faceID in new RadialFaceIter(edMesh, edgeID))
                            {
                                currentFacesList.Add(faceID);
                            }
                        }
                    }
                    lock (lockFaceList)
                    {
                        facesList.AddRange(currentFacesList);
                    }
                }
            );

            // Faces around soft vertices go straight into allFacesHashSet, so they always end up
            // in UpdateTriangulateFaceIDs.
            for (int i = 0; i < SoftVertexIDs.Length; i++) 
            {
                var softVertexHelper = new EdVertexHelper(edMesh, SoftVertexIDs[i]);
                        
                foreach (int edgeID in new DiskEdgeIter(edMesh, SoftVertexIDs[i]))
                {
                    foreach (int faceID in new RadialFaceIter(edMesh, edgeID))
                    {
                        allFacesHashSet.Add(faceID);
                    }
                }
            }
            
            var facesListFromVerts = allFacesHashSet.Union(facesList).Distinct();
            
            List<int> loopIDsList = new List<int>(facesListFromVerts.Count() * 4);
            foreach (int faceID in facesListFromVerts)
            {
                foreach (int loopID in new FaceLoopIter(edMesh, faceID))
                {
                    loopIDsList.Add(loopID);
                }

                // Loops of holes inside a face are included, so their cached data is refreshed
                // too.
                foreach (int holeID in new FaceHoleInFaceIter(edMesh, faceID))
                {
                    foreach (int loopID in new FaceHoleLoopIter(edMesh, holeID))
                    {
                        loopIDsList.Add(loopID);
                    }
                }
            }

            LoopIDs = loopIDsList.ToArray();
            

            HashSet<int> surfaceFaceHashSet = new HashSet<int>();
            HashSet<int> vertIDHashSet = new HashSet<int>(VertexIDs);

            // A face with any vertex outside VertexIDs is only partly moved and is added to
            // allFacesHashSet. A face made only of moved vertices goes to surfaceFaceHashSet,
            // which becomes FaceIDs.
            foreach (int faceID in facesListFromVerts)
            {
                bool isSurface = false;
                foreach (int vertID in new FaceVertexIter(GetEdMesh(), faceID))
                {
                    if (!vertIDHashSet.Contains(vertID))
                    {
                        allFacesHashSet.Add(faceID);
                        isSurface = true;
                        break;
                    }
                }

                if (!isSurface)
                {
                    surfaceFaceHashSet.Add(faceID);
                }
            }
            FaceIDs = surfaceFaceHashSet.ToArray();
            
            UpdateTriangulateFaceIDs = allFacesHashSet.ToArray();
        }

        public TranslateElementCommand(EdMesh inEdMesh, CyneZaEditableMesh modelerMesh, List<int> inVertexIDs, Dictionary<int, float> inSoftVertices, Vector3 inPivotPos)
            : this(inEdMesh, modelerMesh, inVertexIDs, inSoftVertices, inPivotPos, Quaternion.identity)
        {
        }

        /// <summary>
        /// EdMesh is assigned first because GetEdMesh in the loop below reads it. Soft entries are
        /// stored in dictionary enumeration order, which keeps the three soft arrays index-aligned.
        /// They must be filled before InitTransform, which reads SoftVertexIDs.
        /// </summary>
        public TranslateElementCommand(EdMesh inEdMesh, CyneZaEditableMesh modelerMesh, List<int> inVertexIDs, Dictionary<int, float> inSoftVertices, Vector3 inPivotPos, Quaternion inPivotRotation)
        {
	        EdMesh = inEdMesh;
			ModelerMesh = modelerMesh;
			VertexIDs = inVertexIDs.ToArray();
			SoftVertexIDs = new int[inSoftVertices.Count];
			SoftVertexWeights = new float[inSoftVertices.Count];
            SoftOriginalPositions = new Vector3[inSoftVertices.Count];
            int count = 0;
            foreach (var pair in inSoftVertices)
            {
                SoftVertexIDs[count] = pair.Key;
                SoftVertexWeights[count] = pair.Value;
                var vh = new EdVertexHelper(GetEdMesh(), SoftVertexIDs[count]);
                SoftOriginalPositions[count] = vh.Pos;
                ++count;
            }

			InitTransform(inPivotPos, inPivotRotation);
		}

		protected override void OnExecute(UMXCommandContext commandContext)
		{
			// The first execution does nothing, because the vertices were already moved through
			// UpdatePosition; only a redo replays the stored transform.
			if (!commandContext.IsRedoing)
				return;

			UpdatePosition(Position, Rotation, Scale, true);
        }

        protected override EdMesh GetEdMesh()
        {
            return EdMesh != null ? EdMesh : base.GetEdMesh();
        }
	}

}
