/*
 * Holds a partial copy of an EdMesh: element headers and records for chosen vertices, edges,
 * loops, faces, face holes and UVs, plus face colors and face UV params, kept in parallel lists.
 * Each Add method reads one element from the mesh's pools and appends its header and data
 * together, so the lists stay index-aligned. Restore writes them back through each pool's
 * UpdateElement and marks the restored faces and loops in the mesh cache. Empty clears everything
 * so the instance can be refilled.
 */
namespace Zenrovik.CyneZa.Runtime
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    [Serializable]
    public class PartialEdMesh
    {
        /// <summary>
        /// Vertices, VertexHeaders and Positions each gain one entry per AddVertex; BoneWeights and
        /// Colors gain one only when that vertex has them enabled.
        /// </summary>
        public List<EdVertex> Vertices = new List<EdVertex>();
        public List<EdElemHeader> VertexHeaders = new List<EdElemHeader>();
        public List<Vector3> Positions = new List<Vector3>();
        public List<BoneWeight> BoneWeights = new List<BoneWeight>();
        public List<Color> Colors = new List<Color>();

        public List<EdEdge> Edges = new List<EdEdge>();
        public List<EdElemHeader> EdgeHeaders = new List<EdElemHeader>();

        public List<EdLoop> Loops = new List<EdLoop>();
        public List<EdElemHeader> LoopHeaders = new List<EdElemHeader>();
        /// <summary>
        /// Holds one list of loop UV IDs for each extra UV channel 1 to 7; slot 0 is null, and the
        /// code that uses this array starts at index 1.
        /// </summary>
        public List<int>[] LoopsMultiChannelUV = 
            {
                null,
                new List<int>(),
                new List<int>(),
                new List<int>(),
                new List<int>(),
                new List<int>(),
                new List<int>(),
                new List<int>(),
        };

        public List<EdFace> Faces = new List<EdFace>();
        public List<EdElemHeader> FaceHeaders = new List<EdElemHeader>();

        public List<EdFaceHole> FaceHoles = new List<EdFaceHole>();
        public List<EdElemHeader> FaceHoleHeaders = new List<EdElemHeader>();

        public List<EdUV> UVs = new List<EdUV>();
        public List<EdElemHeader> UVHeaders = new List<EdElemHeader>();
        public List<Vector2> UVCoords = new List<Vector2>(); // by EdUVHelper

        public List<EdFaceUVParam> FaceUVParams = new List<EdFaceUVParam>();
        public List<EdElemHeader> FaceUVParamHeaders = new List<EdElemHeader>();

        /// <summary>
        /// Face colors and UV params are optional per face, so these lists can be shorter than
        /// Faces while still matching their own headers.
        /// </summary>
        public List<EdFaceColor> FaceColors = new List<EdFaceColor>();
        public List<EdElemHeader> FaceColorsHeaders = new List<EdElemHeader>();


        /// <summary>
        /// Only clears the lists; the array slots stay in place, so a reused instance starts with
        /// zero elements of every kind.
        /// </summary>
        public virtual void Empty()
        {
            this.UVHeaders.Clear();
            this.VertexHeaders.Clear();
            this.FaceHeaders.Clear();
            this.FaceColorsHeaders.Clear();
            this.FaceUVParamHeaders.Clear();
            this.FaceHoleHeaders.Clear();
            this.LoopHeaders.Clear();
            this.EdgeHeaders.Clear();

            this.Vertices.Clear();
            this.Positions.Clear();
            this.BoneWeights.Clear();
            this.Colors.Clear();

            this.Edges.Clear();
            this.Loops.Clear();
            // Slot 0 is null, so clearing starts at channel 1.
            for (int i = 1; i < EdLoopPool.MaxUVChannel; ++i)
                this.LoopsMultiChannelUV[i].Clear();
            this.Faces.Clear();
            this.FaceColors.Clear();
            this.FaceUVParams.Clear();
            this.FaceHoles.Clear();
            this.UVs.Clear();
            this.UVCoords.Clear(); // by EdUVHelper
        }

        public virtual void AddVertex(int vertexID, EdMesh edMesh)
        {
            // Position, bone weight and color are read through EdVertexHelper, while the header
            // and vertex record come from the pool and the mesh.
            var edVertexHelper = new EdVertexHelper(edMesh, vertexID);
            this.VertexHeaders.Add(edMesh.VertexPool.GetElemHeaderRef(vertexID));
            this.Vertices.Add(edMesh.GetVertex(vertexID));
            this.Positions.Add(edVertexHelper.Pos);
            if (edVertexHelper.IsBoneWeightsEnabled())
                this.BoneWeights.Add(edVertexHelper.BoneWeight);
            if (edVertexHelper.IsColorEnabled())
                this.Colors.Add(edVertexHelper.Color);
        }

        public virtual void AddEdge(int edgeID, EdMesh edMesh)
        {
            this.EdgeHeaders.Add(edMesh.EdgePool.GetElemHeaderRef(edgeID));
            this.Edges.Add(edMesh.GetEdge(edgeID));
        }

        public virtual void AddLoop(int loopID, EdMesh edMesh)
        {
            this.LoopHeaders.Add(edMesh.LoopPool.GetElemHeaderRef(loopID));
            this.Loops.Add(edMesh.GetLoop(loopID));

            // EdLoop에 MultiUV여부는 EdLoop과의 상관관계에서 벡터에 들어가 있음. EdLoop에 넣진 않았음.
            for(int i=1; i<8; ++i)
            {
                // Only enabled channels receive an entry, so a channel's list lines up with Loops
                // only while that channel is enabled for every added loop.
                if(edMesh.LoopPool.GetMultiUVEnabled(i))
                {
                    this.LoopsMultiChannelUV[i].Add(edMesh.LoopPool.GetMultiUVChannelUVID(loopID, i));
                }
            }
        }

        public virtual void AddFace(int faceID, EdMesh edMesh)
        {
            this.FaceHeaders.Add(edMesh.FacePool.GetElemHeaderRef(faceID));
            this.Faces.Add(edMesh.GetFace(faceID));

            // GetExtraPool is called with false here. A face whose extra ID is -1 adds nothing,
            // which is why FaceColors and FaceUVParams line up with their headers but not with
            // Faces.
            var edFaceColorPool = edMesh.GetExtraPool<EdFaceColorPool>(false);
            if (edFaceColorPool is not null)
            {
                var faceColorID = edFaceColorPool.GetExtraID(faceID);
                if (faceColorID != -1)
                {
                    this.FaceColors.Add(edFaceColorPool.Get(faceColorID));
                    this.FaceColorsHeaders.Add(edFaceColorPool.GetElemHeaderRef(faceColorID));
                }
            }

            var edFaceUVParamPool = edMesh.GetExtraPool<EdFaceUVParamPool>(false);
            if (edFaceUVParamPool is not null)
            {
                var faceUVParamID = edFaceUVParamPool.GetExtraID(faceID);
                if (faceUVParamID != -1)
                {
                    this.FaceUVParams.Add(edFaceUVParamPool.Get(faceUVParamID));
                    this.FaceUVParamHeaders.Add(edFaceUVParamPool.GetElemHeaderRef(faceUVParamID));
                }
            }
        }

        public virtual void AddFaceHole(int faceHoleID, EdMesh edMesh)
        {
            this.FaceHoleHeaders.Add(edMesh.FaceHolePool.GetElemHeaderRef(faceHoleID));
            this.FaceHoles.Add(edMesh.GetFaceHole(faceHoleID));
        }

        public virtual void AddUV(int uvID, EdMesh edMesh)
        {
            // A loop without a UV carries -1, so a loop's UV ID can be passed straight in; nothing
            // is recorded for it.
            if (uvID != -1)
            {
                var edUVHelper = new EdUVHelper(edMesh, uvID);
                this.UVHeaders.Add(edMesh.UVPool.GetElemHeaderRef(uvID));
                this.UVs.Add(edMesh.GetUV(uvID));
                this.UVCoords.Add(edUVHelper.UV);
            }
        }

        /// <summary>
        /// Restores each pool from the captured lists with one call. The face pool also receives
        /// the mesh and goes after the vertex, edge, loop, face hole and UV pools.
        /// </summary>
        public virtual void Restore(EdMesh edMesh)
        {
            edMesh.VertexPool.UpdateElement(this.VertexHeaders, this.Vertices, this.Positions, this.BoneWeights, this.Colors);
            edMesh.EdgePool.UpdateElement(this.EdgeHeaders, this.Edges);
            edMesh.LoopPool.UpdateElement(this.LoopHeaders, this.Loops);
            edMesh.FaceHolePool.UpdateElement(this.FaceHoleHeaders, this.FaceHoles);
            edMesh.UVPool.UpdateElement(this.UVHeaders, this.UVs, this.UVCoords);

            edMesh.FacePool.UpdateElement(edMesh, this.FaceHeaders, this.Faces);
            // GetExtraPool(true) is only called when something was captured for that extra pool.
            if (this.FaceColors.Count > 0)
            {
                edMesh.GetExtraPool<EdFaceColorPool>(true).UpdateElement(this.FaceColorsHeaders, this.FaceColors);
            }
            if (this.FaceUVParams.Count > 0)
            {
                edMesh.GetExtraPool<EdFaceUVParamPool>(true).UpdateElement(this.FaceUVParamHeaders, this.FaceUVParams);
            }

            // Hints the mesh cache about the restored faces and loops, using the same headers that
            // were written back above.
            edMesh.MeshCache.MarkHintFaces(this.FaceHeaders);
            edMesh.MeshCache.MarkHintLoops(this.LoopHeaders);
        }
    }
}
