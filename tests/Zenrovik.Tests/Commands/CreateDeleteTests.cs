/*
 * The create and delete commands on a modeller, through UMXCommandService, read
 * back from its EdMesh and built Unity mesh, with undo and redo.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Zenrovik.CyneZa.Runtime;

namespace Zenrovik.Tests.Commands
{
    /// <summary>
    /// The triples read back as vertices, edges and faces. For example, two quads sharing an edge
    /// give 6, 7, 2.
    /// </summary>
    public class CreateDeleteTests : MeshCommandTestBase
    {
        /// <summary>
        /// Vertices 0..3 a unit quad, 4..6 a triangle inside it, a face over 0..3 and a hole over 4..6.
        /// </summary>
        private void BuildQuadWithHole()
        {
            foreach (var corner in new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 1, 0), new Vector3(0.25f, 0.25f, 0), new Vector3(0.75f, 0.25f, 0), new Vector3(0.5f, 0.75f, 0) })
            {
                Run(new CreateVertexCommand(corner));
            }
            // The hole goes into face 0 over the triangle, so the outer face keeps all of its 4
            // edges.
            Run(new CreateFaceCommand(new List<int> { 0, 1, 2, 3 }));
            Run(new CreateFaceHoleCommand(0, new List<int> { 4, 5, 6 }));
        }

        [Fact]
        public void ATriangleIsNotDegenerate()
        {
            foreach (var corner in new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0) })
            {
                Run(new CreateVertexCommand(corner));
            }
            Run(new CreateFaceCommand(new List<int> { 0, 1, 2 }));
            // The right triangle with legs of 1 has area 1 × 1 / 2 = 0.5, checked to 4 decimals.
            Assert.Equal(0.5f, new EdFaceHelper(Mesh, 0).CalculateArea(), 4);
            Assert.False(Mesh.CheckAllDegenerateTriangles());
        }

        [Fact]
        public void CreatedEdgeFaceHoleAndUVAreBuiltAndUndone()
        {
            BuildQuadWithHole();
            // The diagonal made first is kept by the face as a loose edge beside its own four.
            var diagonal = Run(new CreateEdgeCommand(0, 2));
            var uv = Run(new CreateUVCommand(4, new Vector2(0.5f, 0.5f)));

            // The edges come to 4 from the quad, 3 from the hole and 1 from the diagonal, giving
            // 8. The holed quad builds 7 triangles.
            Assert.Equal(new[] { 7, 8, 1 }, Counts());
            Assert.Equal(diagonal.NewEdgeID, EdgeBetween(0, 2));
            Assert.Equal(new Vector2(0.5f, 0.5f), Mesh.UVPool.GetUV(uv.NewUVID));
            Assert.Equal(7, BuiltTriangles());

            Undo();
            Undo();
            Undo();
            // Three undos take off the UV, the diagonal and the hole's 3 edges, leaving the hole's
            // 7 vertices and a plain quad of 2 triangles.
            Assert.Equal(new[] { 7, 4, 1 }, Counts());
            Assert.Equal(2, BuiltTriangles());
            Redo();
            Assert.Equal(7, BuiltTriangles());
        }

        [Fact]
        public void KilledHoleLeavesItsFaceAndTheFacesOtherHoles()
        {
            BuildQuadWithHole();
            var corners = new[] { new Vector3(0.1f, 0.8f, 0), new Vector3(0.2f, 0.8f, 0), new Vector3(0.15f, 0.9f, 0) };
            // The inner Run calls make the three new vertices while ToList builds the list, before
            // the hole command exists. That gives 10 vertices and 10 edges.
            int second = Run(new CreateFaceHoleCommand(0, corners.Select(c => Run(new CreateVertexCommand(c)).NewVertexID).ToList())).NewFaceHoleID;

            Run(new KillHoleInFaceCommand(0));
            // Killing hole 0 leaves only the second hole, and the face still builds 7 triangles
            // around it.
            Assert.Equal(new[] { second }, new FaceHoleInFaceIter(Mesh, 0));
            Assert.Equal(7, BuiltTriangles());
            Run(new KillHoleInFaceCommand(second));
            Assert.Empty(new FaceHoleInFaceIter(Mesh, 0));
            Assert.Equal(new[] { 4, 4, 1 }, Counts());
            Assert.Equal(2, BuiltTriangles());

            Undo();
            Undo();
            // Two undos bring both holes back in their original order.
            Assert.Equal(new[] { 0, second }, new FaceHoleInFaceIter(Mesh, 0));
            Assert.Equal(new[] { 10, 10, 1 }, Counts());
        }

        [Fact]
        public void KillingOneElementTakesWhatRestsOnItAndUndoRestoresIt()
        {
            BuildTwoQuads();

            // The shared edge takes both faces and with them the border edges and vertices.
            Run(new KillEdgeCommand(EdgeBetween(1, 2)));
            // Killing the shared edge removes everything: both faces, then every edge and vertex
            // left loose.
            Assert.Equal(new[] { 0, 0, 0 }, Counts());
            Undo();
            Run(new KillFaceCommand(1));
            // Killing one face leaves the other quad whole, with its 4 vertices and 4 edges.
            Assert.Equal(new[] { 4, 4, 1 }, Counts());
            Assert.Equal(2, BuiltTriangles());
            Undo();
            Run(new KillVertexCommand(3));
            Assert.Equal(new[] { 4, 4, 1 }, Counts());
            Undo();
            Assert.Equal(new[] { 6, 7, 2 }, Counts());
            // Undo restores face 0 with its corners in their original order.
            Assert.Equal(new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 1, 0) }, Faces()[0]);
            Assert.Equal(4, BuiltTriangles());
        }

        [Fact]
        public void SelectionFormsDeselectThenKillEachListedElement()
        {
            BuildTwoQuads();
            Run(new ElemSelectionCommand(new RenderableElemIDs(null, null, new[] { 0, 1 })));

            Run(new KillFacesCommand(new[] { 0 }, true));
            Assert.Equal(new[] { 4, 4, 1 }, Counts());
            // Killing the listed face with true also clears the face selection, even for face 1,
            // which still exists.
            Assert.Empty(modeler.SourceMesh.ElemSelection.GetSelectedFaceIDs());
            Run(new KillEdgesCommand(new List<int> { EdgeBetween(4, 5) }));
            Assert.Equal(new[] { 0, 0, 0 }, Counts());
            Undo();
            Undo();
            Assert.Equal(new[] { 6, 7, 2 }, Counts());
            // Undo brings the selection of faces 0 and 1 back along with the geometry.
            Assert.Equal(new[] { 0, 1 }, modeler.SourceMesh.ElemSelection.GetSelectedFaceIDs().OrderBy(f => f));

            // A vertex listed twice is killed once.
            Run(new KillVerticesCommand(new List<int> { 4, 4 }));
            Assert.Equal(new[] { 4, 4, 1 }, Counts());
            var uvs = new List<int> { Run(new CreateUVCommand(0, Vector2.zero)).NewUVID, Run(new CreateUVCommand(1, Vector2.one)).NewUVID };
            // Both new UVs are killed together, and undo restores them in the order they were
            // listed.
            Run(new KillUVsCommand(uvs));
            Assert.Empty(new UVIter(Mesh));
            Undo();
            Assert.Equal(uvs, new UVIter(Mesh));
        }
    }
}
