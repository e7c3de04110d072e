/*
 * Faces triangulated as the modeller builds its Unity mesh: a triangle stays one, a quad with a
 * reflex corner is split along the diagonal inside it, a concave n-gon and a face with a hole go
 * through Poly2Tri (a hole Poly2Tri refuses leaves the outline fanned). The built triangles cover exactly the face's area and wind with its normal.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Zenrovik.CyneZa.Runtime;

namespace Zenrovik.Tests.Commands
{
    public class TriangulatorTests : ModelerStartFixture
    {
        /// <summary>
        /// The built mesh's triangle count and their summed area, each triangle checked to wind with
        /// the face normal +z.
        /// </summary>
        private (int count, float area) BuiltTriangles()
        {
            var mesh = modeler.GetRenderableMesh().SharedMesh;
            var vertices = mesh.vertices;
            var triangles = mesh.triangles;
            float area = 0;
            for (int t = 0; t < triangles.Length; t += 3)
            {
                var cross = Vector3.Cross(vertices[triangles[t + 1]] - vertices[triangles[t]], vertices[triangles[t + 2]] - vertices[triangles[t]]);
                Assert.True(cross.z > 0, "a triangle winds against the face");
                area += cross.magnitude / 2;
            }
            return (triangles.Length / 3, area);
        }

        public static IEnumerable<object[]> Faces()
        {
            yield return new object[] { new[] { new Vector2(0, 0), new Vector2(2, 0), new Vector2(0, 2) }, 1, 2f };
            // A dart: the corner at (0.5, 1) is reflex, so only the diagonal from it lies inside.
            yield return new object[] { new[] { new Vector2(0, 0), new Vector2(2, 1), new Vector2(0, 2), new Vector2(0.5f, 1) }, 2, 1.5f };
            yield return new object[] { new[] { new Vector2(0, 0), new Vector2(2, 0), new Vector2(2, 1), new Vector2(1, 1), new Vector2(1, 2), new Vector2(0, 2) }, 4, 3f };
        }

        [Theory]
        [MemberData(nameof(Faces))]
        public void FaceIsBuiltAsTrianglesCoveringIt(Vector2[] corners, int count, float area)
        {
            BuildFace(modeler, corners.Select(c => (Vector3)c).ToArray());

            var built = BuiltTriangles();
            Assert.Equal(count, built.count);
            Assert.Equal(area, built.area, 4);
        }

        [Fact]
        public void HoleIsLeftOutAndComesBackOnUndo()
        {
            BuildFace(modeler, new Vector3(0, 0), new Vector3(4, 0), new Vector3(4, 4), new Vector3(0, 4));
            foreach (var corner in new[] { new Vector3(1, 1), new Vector3(1, 3), new Vector3(3, 3), new Vector3(3, 1) })
            {
                Run(new CreateVertexCommand(corner));
            }
            Run(new CreateFaceHoleCommand(0, new List<int> { 4, 5, 6, 7 }));

            Assert.Equal((8, 12f), BuiltTriangles());
            Undo();
            Assert.Equal((2, 16f), BuiltTriangles());
        }

        [Fact]
        public void HoleOfTwoVerticesFallsBackToTheOutline()
        {
            BuildFace(modeler, new Vector3(0, 0), new Vector3(4, 0), new Vector3(4, 4), new Vector3(0, 4));
            Run(new CreateVertexCommand(new Vector3(1, 1)));
            Run(new CreateVertexCommand(new Vector3(2, 2)));
            Run(new CreateFaceHoleCommand(0, new List<int> { 4, 5 }));

            Assert.Equal((2, 16f), BuiltTriangles());
        }
    }
}
