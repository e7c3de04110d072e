/* The native OpenSubdiv library (stubs/OpenSubdiv) through the project's imports: one Catmull-Clark level of a cube. */
using System.Linq;
using UMX3rdParty.OpenSubdiv;
using UnityEngine;
using Xunit;

namespace Zenrovik.Tests.ThirdParty
{
    public class OpenSubdivTests
    {
        [Fact]
        public void SubdividesACubeOnce()
        {
            var verts = new[]
            {
                new Vector3(-1, -1, -1), new Vector3(1, -1, -1), new Vector3(1, 1, -1), new Vector3(-1, 1, -1),
                new Vector3(-1, -1, 1), new Vector3(1, -1, 1), new Vector3(1, 1, 1), new Vector3(-1, 1, 1),
            };
            int[] faces = { 0, 3, 2, 1, 4, 5, 6, 7, 0, 1, 5, 4, 1, 2, 6, 5, 2, 3, 7, 6, 3, 0, 4, 7 };
            int[] uvFaces = Enumerable.Range(0, 24).ToArray();
            var uvs = uvFaces.Select(i => new Vector2(i % 4 / 3f, i / 4 / 5f)).ToArray();
            int vertCount = 0, uvCount = 0, faceCount = 0;

            int id = OpenSubdiv.InitSubdivision(1, 8, 24, 6, Enumerable.Repeat(4, 6).ToArray(), faces, uvFaces,
                ref vertCount, ref uvCount, ref faceCount, OpenSubdiv.SetOption());
            var outVerts = new Vector3[vertCount];
            var outUVs = new Vector2[uvCount];
            var vertIndices = new int[faceCount * 4];
            var uvIndices = new int[faceCount * 4];
            var parents = new int[faceCount];
            OpenSubdiv.UpdateSubdivisionVertexBuffer(id, verts, uvs, outVerts, outUVs);
            OpenSubdiv.UpdateSubdivisionIndexBuffer(id, vertIndices, uvIndices, parents);
            OpenSubdiv.DeleteSubdivision(id);

            Assert.Equal((26, 54, 24), (vertCount, uvCount, faceCount));
            Assert.All(Enumerable.Range(0, 6), f => Assert.Equal(4, parents.Count(p => p == f)));
            Assert.Equal(5f / 9f, outVerts[0].magnitude / Mathf.Sqrt(3f), 4);
            Assert.All(vertIndices, i => Assert.InRange(i, 0, 25));
            Assert.All(uvIndices, i => Assert.InRange(i, 0, 53));
            Assert.False(OpenSubdiv.IsEnableOpenCL());
        }
    }
}
