/*
 * The sculpt brushes on a 3x3 grid of quads through UMXCommandService, one dab each on the centre
 * vertex: relax, smooth, standard, move (grabbed, then translated as its tool does), pinch and
 * flatten each move it by their own rule and leave the other vertices; relax keeps a border vertex.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Zenrovik.CyneZa.Runtime;
using Zenrovik.Tests.CyneZa;

namespace Zenrovik.Tests.Libraries
{
    public class BrushTests : ModelerEditor
    {

        private static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True((expected - actual).magnitude < 1e-4f, $"expected {expected}, got {actual}");
        }

        [Fact]
        public void EachBrushMovesTheBrushedVertexByItsRule()
        {
            Build(LibraryMeshes.Grid(new Vector3(1.5f, 1f, 0f)), LibraryMeshes.GridFaces);
            var edMesh = modeler.GetEdMesh();
            var others = Positions(edMesh).Where((p, i) => i != 4).ToArray();
            int[] centre = { 4 };
            var plane = new Plane(Vector3.forward, Vector3.zero);

            // Relax: halfway to the neighbours' centroid on the surface; the border vertex 1 stays.
            Run(new RelaxCommand { VertexIDs = new[] { 4, 1 }, Strengths = new[] { 0.5f, 1f } });
            Near(new Vector3(1.25f, 1f, 0f), edMesh.VertexPool.GetPos(4));
            // Smooth: half the mean offset to the neighbours.
            Run(new SmoothCommand { VertexIDs = centre, Strengths = new[] { 1f } });
            Near(new Vector3(1.125f, 1f, 0f), edMesh.VertexPool.GetPos(4));
            // Standard: along the vertex normal of the flat grid.
            Run(new StandardBrushCommand(0.5f) { VertexIDs = centre, Strengths = new[] { 1f } });
            var raised = edMesh.VertexPool.GetPos(4);
            Assert.NotEqual(0f, raised.z);
            Near(new Vector3(1.125f, 1f, raised.z), raised);
            // Move: grabbed by executing, then translated by the strength's share.
            var move = new MoveBrushCommand { VertexIDs = centre, Strengths = new[] { 0.5f } };
            Execute(move);
            move.Translation(new Vector3(0f, 0f, 2f));
            move.UpdateMesh();
            Tick();
            Near(raised + Vector3.forward, edMesh.VertexPool.GetPos(4));
            // Pinch: an eighth of the way to the plane; flatten: the strength's share of the way.
            Run(new PinchBrushCommand { Plane = plane, VertexIDs = centre, Strengths = new[] { 1f } });
            Near(new Vector3(1.125f, 1f, (raised.z + 1f) * 0.875f), edMesh.VertexPool.GetPos(4));
            Run(new FlattenBrushCommand { Plane = plane, VertexIDs = centre, Strengths = new[] { 0.5f } });
            Near(new Vector3(1.125f, 1f, (raised.z + 1f) * 0.4375f), edMesh.VertexPool.GetPos(4));

            Assert.Equal(others, Positions(edMesh).Where((p, i) => i != 4).ToArray());
        }

        [Fact]
        public void SmoothLeavesALooseVertexWhereItIs()
        {
            int loose = Run(new CreateVertexCommand(new Vector3(1f, 2f, 0f))).NewVertexID;
            Run(new SmoothCommand { VertexIDs = new[] { loose }, Strengths = new[] { 1f } });
            Assert.Equal(new Vector3(1f, 2f, 0f), modeler.GetEdMesh().VertexPool.GetPos(loose));
        }
    }
}
