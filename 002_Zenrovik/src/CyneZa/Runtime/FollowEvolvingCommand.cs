/*
 * Sweeps a profile polygon along a path of points to build a tube on a shelf. CreateElement
 * allocates one ring of vertices per path point, then creates two end caps and quad side faces.
 * ModifyElement places those vertices by pushing each ring along the path onto a plane at every
 * later point. ClearDirtyElement kills every mesh vertex that is not in this command's vertices
 * array, which all of these steps share. Assign replaces the path and calls SetShelfStageClear
 * with ModifyElement, and also with Initailize when the point count changes, because the vertex
 * layout depends on Path.Length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Assertions;

namespace Zenrovik.CyneZa.Runtime
{
    public class FollowEvolvingCommand : EdMeshShelfCommand, IEdMeshShelfExecutor
    {
        #region Variable
        [field: SerializeField] public Vector3[] Path { get; set; }
        [field: SerializeField] public List<Vector3> ProfilePoisitons { get; set; }
        [field: SerializeField] public List<List<int>> NewFaces { get; set; } = new List<List<int>>();


        /// <summary>
        /// Shelf vertex IDs laid out ring by ring: the vertex for path point i and profile point j
        /// sits at index ProfilePoisitons.Count * i + j.
        /// </summary>
        private int[] vertices;

        #endregion
        public bool IsShelfOnly => true;
        public void CreateElement()
        {
            // Example: 4 path points and a 3-point profile give 12 vertices in 4 rings of 3.
            int vertexCountToCreate = Path.Length * ProfilePoisitons.Count;
            vertices = GetShelf().CreateVertices(vertexCountToCreate);
           
            var listOfFaceIndices = new List<List<int>>();
            var firstEndFace = new List<int>();
            for (int i = 0; i < ProfilePoisitons.Count; i++)
            {
                firstEndFace.Add(vertices[i]);
            }
            listOfFaceIndices.Add(firstEndFace);
           
            var lastEndFace = new List<int>();

            for (int i = 0; i < ProfilePoisitons.Count; i++)
            {
                // Reads the last ring backwards from the end of the array. With 12 vertices and 3
                // profile points the cap is vertices[11], [10], [9].
                lastEndFace.Add(vertices[vertices.Length - 1 - i]);
            }
            listOfFaceIndices.Add(lastEndFace);

            // Makes one quad per profile edge per path segment. The modulo wraps j+1 so the last
            // profile point joins the first; with 3 profile points, j=2 links to j=0. Four path
            // points and three profile points give 9 quads besides the two caps.
            for (int i = 0; i < Path.Length - 1; i++)
            {
                for (int j = 0; j < ProfilePoisitons.Count; j++)
                {
                    var _newFace = new List<int>();
                    //Index of Existing Vertex of Shelf
                    _newFace.Add(vertices[ProfilePoisitons.Count * i + j]);
                    _newFace.Add(vertices[ProfilePoisitons.Count * (i + 1) + j]);
                    _newFace.Add(vertices[ProfilePoisitons.Count * (i + 1) + ((j + 1) % (ProfilePoisitons.Count))]);
                    _newFace.Add(vertices[ProfilePoisitons.Count * i + ((j + 1) % (ProfilePoisitons.Count))]);

                    listOfFaceIndices.Add(_newFace);
                }
            }

            GetShelf().CreateFaces(listOfFaceIndices);

           
        }
        public void InitailizeShelf()
        {
            Initailize();
        }
        protected virtual void Initailize()
        {
        }
        public void KillElement()
        {
        }
        public void ModifyElement()
        {
            UpdatePosition();
        }
        /// <summary>
        /// Gathers every vertex ID that VertexIter reports in the edit mesh, removes the IDs this
        /// command created, and kills the rest.
        /// </summary>
        public void ClearDirtyElement()
        {
            HashSet<int> vertexLo = new HashSet<int>();
            foreach (int v in vertices)
            {
                vertexLo.Add(v);
            }
           
            HashSet<int> vertexPr = new HashSet<int>();
            using (var iEnum = new VertexIter(GetEdMesh()).GetEnumerator())
            {
                while (iEnum.MoveNext())
                {
                    int vert = iEnum.Current;
                    vertexPr.Add(vert);
                }
            }
            vertexPr.ExceptWith(vertexLo);
            GetShelf().KillVertices(vertexPr.ToArray());
        }

       

        /// <summary>
        /// Picks the ring order by comparing the first path segment with the normal of the plane
        /// through the first three profile points. It needs at least two path points and three
        /// profile points, since it indexes Path[1] and ProfilePoisitons[2].
        /// </summary>
        void UpdatePosition()
        {
           
            var data = CalculateNewFaces();
            Vector3 ab = Path[1] - Path[0];
            PlaneEx planeCheck = new PlaneEx(ProfilePoisitons[0], ProfilePoisitons[1], ProfilePoisitons[2]);

            if (Vector3.Dot(ab, planeCheck.Normal) > 0)
            {
                for(int i = 0; i < data.Count; i++)
                {
                    for(int j =0; j < data[i].Count; j++)
                    {
                        // Vertex ring i takes computed ring data.Count - 1 - i. With 4 rings, ring
                        // 0 gets the last computed ring.
                        GetShelf().GetEdMesh().VertexPool.SetPos(vertices[ProfilePoisitons.Count * i + j], data[data.Count - (i + 1)][j]);
                    }
                }
            }
            else
            {
                for (int i = 0; i < data.Count; i++)
                {
                    for (int j = 0; j < data[i].Count; j++)
                    {
                        GetShelf().GetEdMesh().VertexPool.SetPos(vertices[ProfilePoisitons.Count * i + j], data[i][j]);
                    }
                }
            }

        }
        /// <summary>
        /// Builds one PlaneEx through each path point after the first. At inner points the
        /// direction passed is the normalized incoming direction plus the normalized outgoing one;
        /// at the last point it is the last segment direction. Starting from the profile, each ring
        /// is cast along its incoming segment direction onto the next plane. The result has
        /// Path.Length rings, and the first is ProfilePoisitons itself.
        /// </summary>
        List<List<Vector3>> CalculateNewFaces()
        {

            var srcPath = Path;
            List<PlaneEx> planes = new List<PlaneEx>();
            List<Vector3> normals = new List<Vector3>();
            for (int i = 1; i < srcPath.Length; i++)
            {
                Vector3 a = srcPath[i - 1];
                Vector3 b = srcPath[i];
                
                if(i+1< srcPath.Length)
                {
                    Vector3 c = srcPath[i + 1];

                    Vector3 ab = (b - a).normalized;
                    Vector3 bc = (c - b).normalized;
                    Vector3 plane = (ab + bc);
                    plane.Normalize();
                    
                    planes.Add(new PlaneEx(plane, Path[i]));
                    normals.Add(ab.normalized);
                }
                else
                {
                    Vector3 ab = (b - a);
                    Vector3 normal = ab.normalized;

                    planes.Add(new PlaneEx(normal, Path[i]));
                    normals.Add(ab.normalized);
                }
            }
            var results = new List<List<Vector3>>();
            results.Add(ProfilePoisitons);
            for(int i =0; i< planes.Count; i++)
            {
                var plane = planes[i];
                var currentPoints = results[results.Count - 1];
                List<Vector3> newPoints = new List<Vector3>();
                for(int j = 0; j<currentPoints.Count; j++)
                {
                    // Each point moves along its segment direction by the length that Rayhit
                    // reports.
                    var rayHit = plane.Rayhit(new Ray(currentPoints[j], normals[i]), out float length);
                    newPoints.Add(currentPoints[j] + normals[i] * length);
                }
                results.Add(newPoints);
            }
            return results;
        }
        public void Assign(List<Vector3> path)
        {
            GetShelf().SetShelfStageClear(EdMeshShelf.ShelfStage.ModifyElement);
            // The vertex count is Path.Length times the profile size, so a different point count
            // also requests the Initailize stage. The first Assign, when Path is still null, does
            // the same.
            if (Path == null || Path.Length != path.Count)
            {
                GetShelf().SetShelfStageClear(EdMeshShelf.ShelfStage.Initailize);
         
            }
               
            Path = path.ToArray();
        }
    }
}
