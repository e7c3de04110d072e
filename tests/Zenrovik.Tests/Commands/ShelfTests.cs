/*
 * Commands that work through an EdMeshShelf, run as the modeller's start runs them (the shelf
 * updated after the command and after each Assign). A colour-brush stroke of two dabs colours the
 * vertices and the built mesh; undo gives back the colours from before the stroke, not from
 * between its dabs, and redo the stroke's end. A shelf that creates elements (an edge split) and
 * is run again from its first stage replaces what it made rather than adding to it.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Zenrovik.CyneZa.Runtime;

namespace Zenrovik.Tests.Commands
{
    public class ShelfTests : ModelerStartFixture
    {
        public ShelfTests()
        {
            BuildFace(modeler, new Vector3(-1, 0, 0), new Vector3(0, 0, 0), new Vector3(0, 1, 0), new Vector3(-1, 1, 0));
        }

        private Color[] Colours()
        {
            var edMesh = modeler.GetEdMesh();
            return new VertexIter(edMesh).Select(v => edMesh.VertexPool.GetColor(v)).ToArray();
        }

        [Fact]
        public void ColourBrushStrokeUndoesToBeforeItsFirstDab()
        {
            modeler.GetEdMesh().EnableColors();
            var before = Colours();
            var brush = new ColorBrushCommand();
            Run(brush);
            brush.Assign(new[] { 0, 1 }, Color.red);
            UpdateShelf(brush);
            Tick();
            brush.Assign(new[] { 1, 2 }, Color.green);
            UpdateShelf(brush);
            Tick();

            var stroke = new[] { Color.red, Color.green, Color.green, before[3] };
            Assert.Equal(stroke, Colours());
            Assert.Contains(Color.green, modeler.GetRenderableMesh().SharedMesh.colors);
            Undo();
            Assert.Equal(before, Colours());
            Redo();
            Assert.Equal(stroke, Colours());
        }

        [Fact]
        public void RunAgainFromTheFirstStageReplacesWhatTheShelfCreated()
        {
            var edMesh = modeler.GetEdMesh();
            int edge = edMesh.FindEdgeID(0, 1);
            var split = new SplitEdgeCommand(edge, new Vector3(-0.5f, 0, 0));
            Run(split);
            Assert.Equal(5, new FaceVertexIter(edMesh, new FaceIter(edMesh).Single()).Count());

            // As an interactive tool does when its input changes.
            split.NewPos = new Vector3(-0.25f, 0, 0);
            split.edMeshShelf.SetShelfStageClear(EdMeshShelf.ShelfStage.Initailize);
            UpdateShelf(split);
            Tick();

            Assert.Equal(5, new VertexIter(edMesh).Count());
            Assert.Equal(new Vector3(-0.25f, 0, 0), edMesh.VertexPool.GetPos(split.NewVertexID));
            Assert.Equal(5, new FaceVertexIter(edMesh, new FaceIter(edMesh).Single()).Count());
            Undo();
            Assert.Equal(4, new VertexIter(edMesh).Count());
            Assert.Equal(4, new FaceVertexIter(edMesh, new FaceIter(edMesh).Single()).Count());
        }
    }
}
