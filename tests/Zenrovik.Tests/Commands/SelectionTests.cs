/*
 * The selection commands on the 2 x 2 grid of TransformTests.Modeler: UV selection and the UV edge
 * loop across the middle vertex, deselection in the mesh and UV views, each undone and redone;
 * and the loop and ring trackers walking the grid's edges.
 */
using System.Linq;
using Xunit;
using Zenrovik.CyneZa.Runtime;

namespace Zenrovik.Tests.Commands
{
    public class SelectionTests : System.IDisposable
    {
        private readonly TransformTests.Modeler modeler = new TransformTests.Modeler();

        public void Dispose()
        {
            modeler.Dispose();
        }

        private EdElemSelection Selection => modeler.Mesh.GetSelection();

        /// <summary>
        /// The loop of the face that holds the edge between the two vertices.
        /// </summary>
        private int Loop(int face, int v0, int v1)
        {
            int edge = modeler.EdMesh.FindEdgeID(v0, v1);
            return new FaceLoopIter(modeler.EdMesh, face).First(l => modeler.EdMesh.LoopPool.GetEdgeID(l) == edge);
        }

        [Fact]
        public void UVEdgeLoopSelectionCrossesTheFourWayVertex()
        {
            int start = Loop(0, 1, 4);
            modeler.Run(new ElemUVSelectionCommand(modeler.Mesh, null, new[] { start }));
            Assert.Equal(new[] { 1, 4 }, Selection.GetSelectedUVIDs().OrderBy(u => u));

            modeler.Run(new UVEdgeLoopSelectionCommand(modeler.Mesh));
            Assert.Equal(new[] { 1, 4, 7 }, Selection.GetSelectedUVIDs().OrderBy(u => u));
            int across = Assert.Single(Selection.GetSelectedLoopIDs(), l => l != start);
            Assert.Equal(modeler.EdMesh.FindEdgeID(4, 7), modeler.EdMesh.LoopPool.GetEdgeID(across));

            modeler.Undo();
            Assert.Equal(new[] { start }, Selection.GetSelectedLoopIDs());
            modeler.Undo(false);
            Assert.Equal(2, Selection.GetSelectedLoopIDs().Count());
        }

        [Fact]
        public void DeselectionLeavesTheRestAndUndoRestoresIt()
        {
            modeler.Run(new ElemSelectionCommand { VertexIDs = new[] { 0, 1, 2 } });
            modeler.Run(new ElemDeselectionCommand { VertexIDs = new[] { 1 } });
            Assert.Equal(new[] { 0, 2 }, Selection.GetSelectedVertexIDs().OrderBy(v => v));
            modeler.Undo();
            Assert.Equal(new[] { 0, 1, 2 }, Selection.GetSelectedVertexIDs().OrderBy(v => v));
            modeler.Undo(false);

            modeler.Run(new ElemUVSelectionCommand(modeler.Mesh, new[] { 3, 5 }));
            modeler.Run(new ElemUVDeselectionCommand { VertexIDs = new[] { 3 } });
            Assert.DoesNotContain(3, Selection.GetSelectedVertexIDs());
            modeler.Undo();
            Assert.Contains(3, Selection.GetSelectedVertexIDs());
        }

        [Fact]
        public void CloneIntoAKeptSnapshotReplacesItsSoftWeights()
        {
            Selection.GetSoftSelectedDistance()[4] = 0.5f;
            var snapshot = Selection.Clone();
            Selection.GetSoftSelectedDistance()[4] = 0.25f;
            Selection.Clone(snapshot);
            Assert.Equal(0.25f, snapshot.SoftSelectionWeightVertexIDs[4]);
        }

        [Fact]
        public void LoopAndRingTrackersWalkTheGrid()
        {
            var edMesh = modeler.EdMesh;
            int middle = edMesh.FindEdgeID(1, 4);
            Assert.Equal(new[] { middle, edMesh.FindEdgeID(4, 7) }, new EdgeLoopTracker(edMesh, middle).ToArray());
            Assert.Equal(new[] { edMesh.FindEdgeID(0, 3), middle, edMesh.FindEdgeID(2, 5) }.OrderBy(e => e),
                new EdgeRingTracker(edMesh, middle).OrderBy(e => e));
            Assert.Equal(3, EdMeshUtility.FindRingEdges(edMesh, middle).Count);

            // Faces: the row from face 0 through face 1, the faces around face 0 by its edges, and
            // the island that a selected corner vertex spreads to.
            Assert.Equal(new[] { 0, 1 }, new FaceLoopTracker(edMesh, 0, 1).Distinct().ToArray());
            Assert.Equal(new[] { 0, 1, 2 }, new FaceGrowTracker(edMesh, 0).OrderBy(f => f));
            modeler.Run(new ElemSelectionCommand { VertexIDs = new[] { 0 } });
            Assert.Equal(Enumerable.Range(0, 9), ElementSelectionImpl.ExecuteIsolateVertexSelect(edMesh, Selection).OrderBy(v => v));
        }
    }
}
