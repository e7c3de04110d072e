/* Meshes the library tests build through the modeller's commands: a 3x3 grid of quads in z = 0. */
using System.Collections.Generic;
using UnityEngine;
using Zenrovik.CyneZa.Runtime;
using Zenrovik.Tests.CyneZa;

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

        /// <summary>
        /// Creates the vertices, then the faces, one command each.
        /// </summary>
        public static void Build(this ModelerEditor editor, Vector3[] vertices, params int[][] faces)
        {
            foreach (var vertex in vertices)
            {
                editor.Run(new CreateVertexCommand(vertex));
            }
            foreach (var face in faces)
            {
                editor.Run(new CreateFaceCommand(new List<int>(face)));
            }
        }
    }
}
