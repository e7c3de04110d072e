/* The mesh that the library tests build through ModelerEditor.Build: a 3x3 grid of quads in z = 0. */
using UnityEngine;

namespace Zenrovik.Tests.Libraries
{
    internal static class LibraryMeshes
    {
        /// <summary>
        /// The four quads of Grid, each wound the same way.
        /// </summary>
        public static readonly int[][] GridFaces = { new[] { 0, 1, 4, 3 }, new[] { 1, 2, 5, 4 }, new[] { 3, 4, 7, 6 }, new[] { 4, 5, 8, 7 } };

        /// <summary>
        /// Vertices 0..8 at (x, y, 0) for x, y in 0..2, row by row, with vertex 4 at centre.
        /// </summary>
        public static Vector3[] Grid(Vector3 centre)
        {
            var vertices = new Vector3[9];
            for (int i = 0; i < 9; i++)
            {
                vertices[i] = i == 4 ? centre : new Vector3(i % 3, i / 3, 0f);
            }
            return vertices;
        }
    }
}
