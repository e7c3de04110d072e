/*
 * Boolean of two modeller objects as the modeller's start runs it: EdMeshBooleanImpl clips each
 * box by the other's BSP tree in world space, and ReplaceEdMeshCommand puts the result into the
 * first modeller through UMXCommandService, undone and redone, and still builds when a modifier
 * bends its n-gons out of their plane. Combining joins both meshes into a new modeller object in
 * place of the two. The face and box builders below are shared by the boolean, modifier,
 * triangulator and shelf tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Zenrovik.CyneZa.Runtime;
using Zenrovik.CyneZa.Runtime.Commands;
using Zenrovik.Tests.CyneZa;

namespace Zenrovik.Tests.Commands
{
    public class BooleanTests : ModelerStartFixture
    {
        private readonly CyneZaEditableMesh other;

        public BooleanTests()
        {
            // Both boxes are 0..1 in their own space; the transforms put B on A's far corner.
            modeler.transform.position = new Vector3(10, 0, 0);
            BuildBox(modeler);
            other = NewModeler("B");
            other.transform.position = new Vector3(10.5f, 0.5f, 0.5f);
            BuildBox(other);
        }

        [Fact]
        public void DifferenceCutsTheCornerInTheModellersSpaceAndUndoes()
        {
            Run(new ReplaceEdMeshCommand(EdMeshBooleanImpl.Difference(modeler, other, out _)));

            var edMesh = modeler.GetEdMesh();
            var positions = Positions(edMesh);
            Assert.Equal(14, positions.Length);
            Assert.Equal(9, new FaceIter(edMesh).Count());
            Assert.DoesNotContain(Vector3.one, positions);
            Assert.Contains(new Vector3(0.5f, 0.5f, 0.5f), positions);
            // The notched box is closed: every edge lies between two faces.
            Assert.All(new EdgeIter(edMesh), edge => Assert.Equal(2, new RadialFaceIter(edMesh, edge).Count()));

            Undo();
            Assert.Equal(8, new VertexIter(modeler.GetEdMesh()).Count());
            Redo();
            Assert.Equal(14, new VertexIter(modeler.GetEdMesh()).Count());
            Assert.Equal(new Vector3(0.5f, 0.5f, 0.5f), modeler.GetRenderableMesh().SharedMesh.bounds.center);
        }

        [Theory]
        [InlineData("Union", 12, 0f, 1.5f)]
        [InlineData("Intersection", 6, 0.5f, 1f)]
        public void UnionAndIntersectionKeepTheirParts(string operation, int faces, float min, float max)
        {
            var result = operation == "Union"
                ? EdMeshBooleanImpl.Union(modeler, other, out _)
                : EdMeshBooleanImpl.Intersection(modeler, other, out _);
            Run(new ReplaceEdMeshCommand(result));

            var edMesh = modeler.GetEdMesh();
            Assert.Equal(faces, new FaceIter(edMesh).Count());
            var positions = Positions(edMesh);
            Assert.Equal(Vector3.one * min, positions.Aggregate(Vector3.Min));
            Assert.Equal(Vector3.one * max, positions.Aggregate(Vector3.Max));
        }

        [Fact]
        public void BentDifferenceStillBuilds()
        {
            Run(new ReplaceEdMeshCommand(EdMeshBooleanImpl.Difference(modeler, other, out _)));
            Run(new InsertModifierCommand { ModifierType = typeof(BendModifier), ModifierName = "Bend" });
            // The bent L-shaped faces are no longer flat; Poly2Tri's own points in their triangles
            // are dropped, not looked up as loops.
            Run(new UMXModifierPropertyCommand { Target = modeler.Modifiers[0], PropertyName = "Angle", PropertyType = typeof(float), NewValue = 90f });

            Assert.InRange(modeler.GetRenderableMesh().SharedMesh.triangles.Length / 3, 20, 24);
        }

        [Fact]
        public void CombineJoinsBothInWorldSpaceIntoOneNewObject()
        {
            var combined = CombineCyneZaEditableMeshUndoExecutor.CombineCyneZaEditableMesh(new[] { modeler, other });
            Tick();

            var positions = Positions(combined.GetEdMesh());
            Assert.Equal(16, positions.Length);
            Assert.Contains(new Vector3(11.5f, 1.5f, 1.5f), positions);
            Assert.Equal(12, new FaceIter(combined.GetEdMesh()).Count());
            // The two operands are gone and the result is not doubled.
            Assert.Single(UnityEngine.Object.FindObjectsOfType<CyneZaEditableMesh>());
        }
    }

    /// <summary>
    /// The faces and boxes that the boolean, modifier, triangulator and shelf tests build on the
    /// editor of ModelerEditor.
    /// </summary>
    public abstract class ModelerStartFixture : ModelerEditor
    {
        protected void BuildFace(CyneZaEditableMesh modeler, params Vector3[] corners)
        {
            int first = new VertexIter(modeler.GetEdMesh()).Count();
            foreach (var corner in corners)
            {
                Run(new CreateVertexCommand(corner), modeler);
            }
            Run(new CreateFaceCommand(Enumerable.Range(first, corners.Length).ToList()), modeler);
        }

        /// <summary>
        /// A closed 0..1 box of six quads facing out.
        /// </summary>
        protected void BuildBox(CyneZaEditableMesh modeler)
        {
            for (int i = 0; i < 8; i++)
            {
                Run(new CreateVertexCommand(new Vector3((i + 1) / 2 % 2, i / 2 % 2, i / 4)), modeler);
            }
            foreach (var face in new[] { new[] { 0, 3, 2, 1 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 }, new[] { 2, 3, 7, 6 }, new[] { 1, 2, 6, 5 }, new[] { 0, 4, 7, 3 } })
            {
                Run(new CreateFaceCommand(new List<int>(face)), modeler);
            }
        }
    }
}
