/*
 * What the create/delete, topology and duplicate/array command tests share on the editor of
 * ModelerEditor: two quads built through commands, and the vertices, faces and built Unity mesh
 * read back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenrovik.CyneZa.Runtime;
using Zenrovik.Tests.CyneZa;

namespace Zenrovik.Tests.Commands
{
    public abstract class MeshCommandTestBase : ModelerEditor
    {
        protected EdMesh Mesh => modeler.GetEdMesh();

        /// <summary>
        /// Vertices 0..5 and two unit quads side by side on z = 0: face 0 (0,1,2,3) and face 1
        /// (1,4,5,2), sharing the edge from (1,0) to (1,1).
        /// </summary>
        protected void BuildTwoQuads()
        {
            foreach (var corner in new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 1, 0), new Vector3(2, 0, 0), new Vector3(2, 1, 0) })
            {
                Run(new CreateVertexCommand(corner));
            }
            Run(new CreateFacesCommand(new List<List<int>> { new List<int> { 0, 1, 2, 3 }, new List<int> { 1, 4, 5, 2 } }));
        }

        protected int EdgeBetween(int v0, int v1)
        {
            return Mesh.FindEdgeID(v0, v1);
        }

        protected int VertexAt(Vector3 pos)
        {
            return new VertexIter(Mesh).Single(v => Mesh.VertexPool.GetPos(v) == pos);
        }

        /// <summary>
        /// Each face as its vertex positions in loop order, faces in ID order.
        /// </summary>
        protected Vector3[][] Faces()
        {
            return new FaceIter(Mesh).Select(f => Positions(new FaceVertexIter(Mesh, f))).ToArray();
        }

        /// <summary>
        /// The vertices' positions, rounded to 1e-4 so that sums of float steps compare equal.
        /// </summary>
        protected Vector3[] Positions(IEnumerable<int> vertexIDs)
        {
            return vertexIDs.Select(v => Mesh.VertexPool.GetPos(v)).Select(p => new Vector3(Round(p.x), Round(p.y), Round(p.z))).ToArray();
        }

        private static float Round(float value)
        {
            return (float)Math.Round(value, 4);
        }

        protected int[] Counts()
        {
            return new[] { new VertexIter(Mesh).Count(), new EdgeIter(Mesh).Count(), new FaceIter(Mesh).Count() };
        }

        protected int BuiltTriangles()
        {
            return modeler.GetRenderableMesh().SharedMesh.triangles.Length / 3;
        }
    }
}
