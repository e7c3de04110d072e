/*
 * The topology commands on two quads side by side (face 0 over vertices 0..3,
 * face 1 over 1,4,5,2), each through UMXCommandService, a shelf command run by its Assign and
 * UpdateMesh as the editor's tools run it, read back from the EdMesh and built mesh, undone and
 * redone.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Zenrovik.CyneZa.Editor.Modelings;
using Zenrovik.CyneZa.Runtime;

namespace Zenrovik.Tests.Commands
{
    /// <summary>
    /// Each test starts from the two quads and reads Counts as a triple that the numbers show to be
    /// vertices, edges and faces: 6, 7, 2 for two quads sharing the edge between vertices 1 and 2.
    /// </summary>
    public class TopologyTests : MeshCommandTestBase
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts from fresh quads and an
        /// empty history.
        /// </summary>
        public TopologyTests()
        {
            BuildTwoQuads();
        }

        private void AssertUndoRedo(int[] before, int[] after)
        {
            Assert.Equal(after, Counts());
            Undo();
            Assert.Equal(before, Counts());
            Redo();
            Assert.Equal(after, Counts());
        }

        /// <summary>
        /// Compares vertex IDs, not positions, so a detached face lying on the same points still
        /// counts as sharing nothing.
        /// </summary>
        private bool SharesVertex(int face0, int face1)
        {
            return new FaceVertexIter(Mesh, face0).Intersect(new FaceVertexIter(Mesh, face1)).Any();
        }

        [Fact]
        public void ExtrudeJoinsTheDetachedFaceToItsOldBorderBySideFaces()
        {
            var extrude = Run(new ExtrudeCommand(), c => c.Assign(new[] { 0 }));

            // Four new vertices, one side face on each border edge of face 0 (the shared edge too).
            int extruded = Assert.Single(extrude.DetachedFaceIDs);
            Assert.DoesNotContain(new FaceVertexIter(Mesh, extruded), new[] { 0, 1, 2, 3 }.Contains);
            // Four new vertices give 10; edges are 7 plus 4 around the moved face and 4 joining it
            // to the old border, so 15; faces grow only by the 4 sides, so the extruded face takes
            // face 0's place.
            AssertUndoRedo(new[] { 6, 7, 2 }, new[] { 10, 15, 6 });
            // Six quads, two triangles each.
            Assert.Equal(12, BuiltTriangles());
        }

        [Fact]
        public void PreExtrudeSelectsWhatItMade()
        {
            Run(new PreExtrudeFacesCommand(new List<int> { 1 }));
            Assert.Equal(new[] { 10, 15, 6 }, Counts());
            // Face 1 shared vertices 1 and 2 with face 0, so sharing nothing shows the copy stands
            // on new vertices.
            int extruded = Assert.Single(modeler.SourceMesh.ElemSelection.GetSelectedFaceIDs());
            Assert.False(SharesVertex(extruded, 0));
            // Undone so each pre-extrude below starts from the two quads.
            Undo();

            Run(new PreExtrudeEdgesCommand(new List<int> { EdgeBetween(3, 0) }));
            // One border edge gives 2 new vertices, 3 new edges (the copy and two joins) and one
            // side face: 8, 10, 3.
            Assert.Equal(new[] { 8, 10, 3 }, Counts());
            Assert.Equal(2, modeler.SourceMesh.ElemSelection.GetSelectedVertexIDs().Count());
            Undo();

            Run(new PreExtrudeVerticesCommand(new List<int> { 0 }));
            int copy = Assert.Single(modeler.SourceMesh.ElemSelection.GetSelectedVertexIDs());
            Assert.NotEqual(-1, EdgeBetween(0, copy));
            AssertUndoRedo(new[] { 6, 7, 2 }, new[] { 7, 8, 2 });
        }

        [Fact]
        public void InsetBridgesTheInnerFaceToTheOuterLoop()
        {
            var inset = Run(new InsetCommand(), c => c.Assign(new[] { 0 }, -0.2f, false, true));

            int inner = Assert.Single(inset.InsetFaceIDs);
            Assert.Equal(new[] { new Vector3(0.2f, 0.2f, 0), new Vector3(0.8f, 0.2f, 0), new Vector3(0.8f, 0.8f, 0), new Vector3(0.2f, 0.8f, 0) },
                Positions(new FaceVertexIter(Mesh, inner)));
            // Same growth as extrude: 4 inner vertices, 4 inner edges plus 4 bridges, and 4 bridge
            // faces.
            AssertUndoRedo(new[] { 6, 7, 2 }, new[] { 10, 15, 6 });
        }

        [Fact]
        public void DetachGivesTheFacesTheirOwnVertices()
        {
            var detach = Run(new DetachCommand(), c => c.Assign(new[] { 1 }));

            Assert.False(SharesVertex(0, Assert.Single(detach.DetachedFaceIDs)));
            Assert.Equal(new[] { new Vector3(1, 0, 0), new Vector3(2, 0, 0), new Vector3(2, 1, 0), new Vector3(1, 1, 0) }, Faces()[1]);
            // Face 1 gets copies of vertices 1 and 2 and its own fourth edge, while face 0 keeps
            // the old shared edge: 8 vertices, 8 edges.
            AssertUndoRedo(new[] { 6, 7, 2 }, new[] { 8, 8, 2 });
        }

        [Fact]
        public void SplitEdgePutsTheNewVertexIntoBothFaces()
        {
            var split = Run(new SplitEdgeCommand(EdgeBetween(1, 2), new Vector3(1, 0.5f, 0)));

            Assert.All(split.NewFaceIDs, f => Assert.Contains(split.NewVertexID, new FaceVertexIter(Mesh, f)));
            Assert.Equal(2, split.NewFaceIDs.Count);
            AssertUndoRedo(new[] { 6, 7, 2 }, new[] { 7, 8, 2 });
            // Each face is now a pentagon, built as three triangles.
            Assert.Equal(6, BuiltTriangles());
        }

        [Fact]
        public void SplitEdgeCutsALooseEdgeInTwo()
        {
            // A diagonal of face 0 with no face of its own, so the split has no face to update.
            int edge = Run(new CreateEdgeCommand(0, 2)).NewEdgeID;
            var split = Run(new SplitEdgeCommand(edge, new Vector3(0.5f, 0.5f, 0)));

            Assert.Equal(-1, EdgeBetween(0, 2));
            Assert.NotEqual(-1, EdgeBetween(0, split.NewVertexID));
            Assert.NotEqual(-1, EdgeBetween(split.NewVertexID, 2));
        }

        [Fact]
        public void SplitFaceCutsAlongTheDiagonalOrAPath()
        {
            // The tool's check refuses a cut to a vertex off the face (4) and takes the diagonal.
            Assert.False(new SplitFaceCommand().Check(Mesh, 0, 0, 4));
            Assert.False(SplitFaceByEdgeListCommand.Check(Mesh, 0, 0, 4, new List<int> { 0, 4 }));
            Assert.True(new SplitFaceCommand().Check(Mesh, 0, 0, 2));
            Run(new SplitFaceCommand(), c => c.Assign(0, 0, 2));
            Assert.NotEqual(-1, EdgeBetween(0, 2));
            AssertUndoRedo(new[] { 6, 7, 2 }, new[] { 6, 8, 3 });
            // Back to the two quads before the second cut.
            Undo();

            // Through a vertex in the middle, face 0 becomes two quads.
            int middle = Run(new CreateVertexCommand(new Vector3(0.5f, 0.5f, 0))).NewVertexID;
            // Face 0 is 0,1,2,3, so the path 0, middle, 2 leaves quads 0,1,2,middle and
            // 2,3,0,middle.
            var split = Run(new SplitFaceByEdgeListCommand(), c => c.Assign(0, 0, 2, new List<int> { 0, middle, 2 }));
            Assert.All(split.SplitFaces, f => Assert.Equal(4, new FaceVertexIter(Mesh, f).Count()));
            // The loose middle vertex makes the before count 7; the cut adds two edges and one
            // face.
            AssertUndoRedo(new[] { 7, 7, 2 }, new[] { 7, 9, 3 });
        }

        [Fact]
        public void DuplicateFaceSplitByEdgeCopiesOneSideAsItsOwnFace()
        {
            Run(new DuplicateFaceSplitByEdgeCommand(), c => c.Assign(0, 0, 2, new List<int> { 0, 2 }));

            Assert.Equal(new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0) }, Faces()[2]);
            Assert.False(SharesVertex(0, new FaceIter(Mesh).Last()));
            // Three new vertices, three edges and one triangle face, a copy of the 0,1,2 side on
            // vertices of its own.
            AssertUndoRedo(new[] { 6, 7, 2 }, new[] { 9, 10, 3 });
        }

        [Fact]
        public void WeldAndMergeJoinVertices()
        {
            // Face 1 detached first: its two vertices on x = 1 lie on face 0's.
            Run(new DetachCommand(), c => c.Assign(new[] { 1 }));
            // Every vertex is offered, and only the two pairs at x = 1 lie within 0.01, so the
            // count returns to 6, 7, 2.
            Run(new WeldCommand(), c => c.Assign(new VertexIter(Mesh).ToList(), 0.01f));
            Assert.True(SharesVertex(0, 1));
            AssertUndoRedo(new[] { 8, 8, 2 }, new[] { 6, 7, 2 });

            var merge = Run(new MergeVertexCommand(new List<int> { VertexAt(Vector3.zero), VertexAt(Vector3.up) }, new Vector3(0, 0.5f, 0)));
            Assert.Equal(new Vector3(0, 0.5f, 0), Mesh.VertexPool.GetPos(merge.CreatedVertexID));
            // Faces without UVs give the merged vertex none.
            Assert.Empty(new UVIter(Mesh));
            // The two vertices at x = 0 become one, edge 0-3 collapses and face 0 becomes a
            // triangle: 5, 6, 2, built as 1 + 2 triangles.
            AssertUndoRedo(new[] { 6, 7, 2 }, new[] { 5, 6, 2 });
            Assert.Equal(3, BuiltTriangles());

            // A vertex on no face is welded too.
            var loose = Run(new CreateVertexCommand(new Vector3(2, 1.001f, 0))).NewVertexID;
            Run(new WeldCommand(), c => c.Assign(new[] { loose, VertexAt(new Vector3(2, 1, 0)) }, 0.01f));
            // The loose vertex, 0.001 from (2, 1, 0), goes into it, so the counts from before its
            // creation come back.
            Assert.Equal(new[] { 5, 6, 2 }, Counts());
        }

        [Fact]
        public void CombineFaceDropsTheSharedEdgeAndItsInlineVertices()
        {
            Run(new CombineFaceCommand(new List<int> { 0, 1 }));

            Assert.Equal(new[] { new Vector3(0, 0, 0), new Vector3(2, 0, 0), new Vector3(2, 1, 0), new Vector3(0, 1, 0) }, Assert.Single(Faces()));
            // The shared edge and its ends 1 and 2, left with two edges each, go: 4, 4, 1.
            AssertUndoRedo(new[] { 6, 7, 2 }, new[] { 4, 4, 1 });
        }

        [Fact]
        public void TakeOutVertexAndEdgeKeepTheSurfaceClosed()
        {
            // Face 0 becomes 0,1,2; edges 2-3 and 3-0 give way to one edge 2-0, so 7 - 2 + 1 = 6.
            Run(new TakeOutVertexCommand(3));
            Assert.Equal(new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0) }, Faces()[0]);
            AssertUndoRedo(new[] { 6, 7, 2 }, new[] { 5, 6, 2 });
            Undo();

            // The shared edge goes and one hexagon stays; with KillVertex its two inline ends go too.
            Run(new TakeOutEdgeCommand(EdgeBetween(1, 2), false));
            // Without KillVertex, vertices 1 and 2 stay as corners of the merged face: six.
            Assert.Equal(6, Assert.Single(Faces()).Length);
            Undo();
            Run(new TakeOutEdgeCommand(EdgeBetween(1, 2), true));
            Assert.Equal(new[] { new Vector3(2, 0, 0), new Vector3(2, 1, 0), new Vector3(0, 1, 0), new Vector3(0, 0, 0) }, Assert.Single(Faces()));
            AssertUndoRedo(new[] { 6, 7, 2 }, new[] { 4, 4, 1 });
            Assert.Equal(2, BuiltTriangles());
        }
    }
}
