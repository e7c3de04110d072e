/*
 * The subdivide and decimate modifiers on a cube through the modeller's modifier stack, their
 * settings changed by the property command as the editor changes them: subdivide (the native
 * OpenSubdiv library) turns each quad into four rounded ones at level 1, and decimate on top of it
 * keeps about the ratio's share of the triangles in the shape of its input.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Zenrovik.CyneZa.Runtime;
using Zenrovik.CyneZa.Runtime.Commands;
using Zenrovik.Tests.CyneZa;

namespace Zenrovik.Tests.Libraries
{
    public class SubdivideDecimateTests : ModelerEditor
    {

        private void Set(int modifier, string property, object value)
        {
            UMXCommandService.Execute(new UMXModifierPropertyCommand { Target = modeler.Modifiers[modifier], PropertyName = property, PropertyType = value.GetType(), NewValue = value });
            Tick();
        }

        [Fact]
        public void SubdivideThenDecimateReshapeTheCube()
        {
            var corners = Enumerable.Range(0, 8).Select(i => new Vector3(i % 4 == 0 || i % 4 == 3 ? -1 : 1, i % 4 < 2 ? -1 : 1, i < 4 ? -1 : 1)).ToArray();
            Build(corners, new[] { 0, 3, 2, 1 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 }, new[] { 1, 2, 6, 5 }, new[] { 2, 3, 7, 6 }, new[] { 3, 0, 4, 7 });
            var mesh = modeler.GetRenderableMesh().SharedMesh;

            Run(new InsertModifierCommand { ModifierType = typeof(SubdivideModifier), ModifierName = "Subdivide" });
            Set(0, nameof(SubdivideModifier.SubdivisionLevel), 1);
            var subdivided = modeler.SourceMesh.GetOperatedEdMesh();
            Assert.Equal((26, 24), (new VertexIter(subdivided).Count(), new FaceIter(subdivided).Count()));
            Assert.Equal(48, mesh.triangles.Length / 3);
            // Rounded: the corners pulled in to 5/9, the face centres kept.
            var positions = Positions(subdivided);
            Assert.Equal(5f / 9f, positions.Max(p => Mathf.Min(Mathf.Abs(p.x), Mathf.Min(Mathf.Abs(p.y), Mathf.Abs(p.z)))), 3);
            Assert.Equal(2f, mesh.bounds.size.x, 3);
            // The preview overlay draws the subdivided mesh's edges.
            Assert.NotEmpty(modeler.Modifiers[0].GetEditorMeshes().GetEditorMesh(EditorMeshes.EditorMeshIndex.Edge).editorMesh.vertices);

            // The newest modifier sits on top of the stack and works on the subdivided mesh.
            Run(new InsertModifierCommand { ModifierType = typeof(DecimateModifier), ModifierName = "Decimate" });
            Set(0, nameof(DecimateModifier.Ratio), 0.25f);
            Assert.InRange(mesh.triangles.Length / 3, 8, 16);
            Assert.InRange(mesh.bounds.size.x, 1.2f, 1.99f);
        }
    }
}
