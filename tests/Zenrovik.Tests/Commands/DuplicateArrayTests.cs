/*
 * Duplicates and linear and radial arrays of vertices, edges and faces, each
 * through UMXCommandService on a modeller, read back from its EdMesh, undone and redone.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Zenrovik.CyneZa.Runtime;

namespace Zenrovik.Tests.Commands
{
    public class DuplicateArrayTests : MeshCommandTestBase
    {
        /// <summary>
        /// UVs looks up each UV ID's coordinate in Mesh.UVPool and keeps the order it is given, so
        /// the comparisons below also check the order in which the iterators return UVs.
        /// </summary>
        private Vector2[] UVs(IEnumerable<int> uvIDs)
        {
            return uvIDs.Select(uv => Mesh.UVPool.GetUV(uv)).ToArray();
        }

        [Fact]
        public void DuplicatedFaceCarriesItsHoleAndUVs()
        {
            // The first four points are the corners of a unit square on z = 0, and the last three
            // form a triangle inside it that becomes the hole.
            var corners = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 1, 0), new Vector3(0.25f, 0.25f, 0), new Vector3(0.75f, 0.25f, 0), new Vector3(0.5f, 0.75f, 0) };
            var uvs = new List<int>();
            foreach (var corner in corners)
            {
                uvs.Add(Run(new CreateUVCommand(Run(new CreateVertexCommand(corner)).NewVertexID, corner)).NewUVID);
            }
            // The face and the hole name vertices 0 to 6 directly, so the test relies on the new
            // vertices taking those IDs in the order they were created.
            Run(new CreateFaceCommand(new List<int> { 0, 1, 2, 3 }, uvs.Take(4).ToList()));
            Run(new CreateFaceHoleCommand { FaceID = 0, VertexIDs = new[] { 4, 5, 6 }, UVIDs = uvs.Skip(4).ToArray() });

            var duplicate = Run(new DuplicateFacesCommand(new List<int> { 0 }));

            // Assert.Single returns the only element, so copy is the ID of the new face.
            int copy = Assert.Single(duplicate.DuplicatedFaceIDs);
            int hole = Assert.Single(new FaceHoleInFaceIter(Mesh, copy));
            Assert.Equal(corners.Skip(4), Positions(new FaceHoleVertexIter(Mesh, hole)));
            Assert.Equal(corners.Skip(4).Select(c => (Vector2)c), UVs(new FaceHoleUVIter(Mesh, hole)));
            Assert.Empty(new FaceHoleUVIter(Mesh, hole).Intersect(uvs));
            Assert.Equal(new[] { copy }, modeler.SourceMesh.ElemSelection.GetSelectedFaceIDs());
            // A square with a triangular hole has 7 corners and triangulates into 7 + 2 - 2 = 7
            // triangles, so the original and its copy make 14.
            Assert.Equal(14, BuiltTriangles());
            Undo();
            // The undone state has 7 vertices, 4 square edges plus 3 hole edges, and one face, and
            // redo doubles each count.
            Assert.Equal(new[] { 7, 7, 1 }, Counts());
            Redo();
            Assert.Equal(new[] { 14, 14, 2 }, Counts());
        }

        [Fact]
        public void DuplicatedVerticesAndEdgesStandApartAtTheSamePlaces()
        {
            BuildTwoQuads();

            // Vertices 4 and 5 sit at (2,0,0) and (2,1,0), and their copies keep those positions.
            var vertices = Run(new DuplicateVerticesCommand(new List<int> { 4, 5 }));
            Assert.Equal(new[] { new Vector3(2, 0, 0), new Vector3(2, 1, 0) }, Positions(vertices.DuplicatedVertexIDs));
            var edges = Run(new DuplicateEdgesCommand(new List<int> { EdgeBetween(1, 2) }));
            int edge = Assert.Single(edges.DuplicatedEdgeIDs);
            // The ends are sorted by y, so the check does not depend on which end is V0.
            Assert.Equal(new[] { new Vector3(1, 0, 0), new Vector3(1, 1, 0) }, Positions(new[] { Mesh.EdgePool.GetV0ID(edge), Mesh.EdgePool.GetV1ID(edge) }).OrderBy(p => p.y));
            // There are 6 vertices plus 2 vertex copies plus 2 edge-end copies, making 10, and 7
            // edges (two quads sharing one) plus the one copied edge, making 8. The duplicated
            // vertices add no edges.
            Assert.Equal(new[] { 10, 8, 2 }, Counts());
            Undo();
            Undo();
            Assert.Equal(new[] { 6, 7, 2 }, Counts());
        }

        [Fact]
        public void LinearArrayCopiesOncePerOffset()
        {
            BuildTwoQuads();
            // Two offsets give two copies of each element, one raised 1 along z and one raised 2.
            var offsets = new List<Vector3> { new Vector3(0, 0, 1), new Vector3(0, 0, 2) };

            var faces = Run(new LinearArrayFacesCommand(new List<int> { 0 }, offsets));
            Assert.Equal(2, faces.ArrayFaceIDs.Count);
            // Faces are listed in ID order, so index 3 is the second copy, face 0 at z = 2.
            Assert.Equal(new[] { new Vector3(0, 0, 2), new Vector3(1, 0, 2), new Vector3(1, 1, 2), new Vector3(0, 1, 2) }, Faces()[3]);
            Run(new LinearArrayEdgesCommand(new List<int> { EdgeBetween(4, 5) }, offsets));
            var vertices = Run(new LinearArrayVerticesCommand(new List<int> { 4 }, offsets));
            Assert.Equal(new[] { new Vector3(2, 0, 1), new Vector3(2, 0, 2) }, Positions(vertices.ArrayVertexIDs));
            // There are 6 vertices plus 4 for each of the 2 face copies, 2 for each of the 2 edge
            // copies and 2 vertex copies, making 20. There are 7 edges plus 4 for each face copy
            // plus 2 edge copies, making 17, and 2 faces plus 2 copies, making 4.
            Assert.Equal(new[] { 20, 17, 4 }, Counts());
            Undo();
            Undo();
            Undo();
            Assert.Equal(new[] { 6, 7, 2 }, Counts());
        }

        [Fact]
        public void RadialArrayTurnsEachCopyAboutTheOrigin()
        {
            BuildTwoQuads();
            var offsets = new List<Vector3> { Vector3.zero, Vector3.zero };
            var rotations = new List<Quaternion> { Quaternion.Euler(0, 0, 90), Quaternion.Euler(0, 0, 180) };

            // Edge 0-1 runs from (0,0) to (1,0). Turning its V1 by 90 degrees about z gives (0,1)
            // and by 180 degrees gives (-1,0). With the last argument false, the rotation is
            // applied.
            var edges = Run(new RadialArrayEdgesCommand(new List<int> { EdgeBetween(0, 1) }, offsets, rotations, false));
            Assert.Equal(new[] { new Vector3(0, 1, 0), new Vector3(-1, 0, 0) }, edges.ArrayEdgeIDs.Select(e => Positions(new[] { Mesh.EdgePool.GetV1ID(e) })[0]));
            var faces = Run(new RadialArrayFacesCommand(new List<int> { 1 }, offsets.Take(1).ToList(), rotations.Skip(1).ToList(), false));
            // Face 1's corners (1,0), (2,0), (2,1) and (1,1), turned by 180 degrees, become
            // (-1,0), (-2,0), (-2,-1) and (-1,-1).
            Assert.Equal(new[] { new Vector3(-1, 0, 0), new Vector3(-2, 0, 0), new Vector3(-2, -1, 0), new Vector3(-1, -1, 0) }, Positions(new FaceVertexIter(Mesh, Assert.Single(faces.ArrayFaceIDs))));
            // With rotation constraints a copy only moves by its offset.
            var vertices = Run(new RadialArrayVerticesCommand(new List<int> { 4 }, new List<Vector3> { Vector3.up }, rotations.Take(1).ToList(), true));
            // Vertex 4 at (2,0,0) plus the offset up gives (2,1,0), and the 90 degree turn is not
            // applied.
            Assert.Equal(new[] { new Vector3(2, 1, 0) }, Positions(vertices.ArrayVertexIDs));
            Undo();
            Undo();
            Undo();
            Assert.Equal(new[] { 6, 7, 2 }, Counts());
            Redo();
            // Only the edge array is redone. That gives 6 + 2 × 2 = 10 vertices, 7 + 2 = 9 edges
            // and 2 faces.
            Assert.Equal(new[] { 10, 9, 2 }, Counts());
        }
    }
}
