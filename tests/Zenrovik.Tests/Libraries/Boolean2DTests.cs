/*
 * The 2D booleans as their tools drive them (execute, Assign, UpdateMesh), with the clipping done
 * by the Clipper2 package behind the project's Clipper names: a line drawn across a quad cuts it
 * in two along the line, and a quad glued over part of another cuts the overlap out of it, with
 * new vertices where their edges cross, which a face standing on the crossed edge takes in too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Zenrovik.CyneZa.Editor.Modelings;
using Zenrovik.CyneZa.Runtime;
using Zenrovik.Tests.CyneZa;

namespace Zenrovik.Tests.Libraries
{
    public class Boolean2DTests : ModelerEditor
    {
        private static readonly Vector3[] Squares =
        {
            new Vector3(0, 0, 0), new Vector3(2, 0, 0), new Vector3(2, 2, 0), new Vector3(0, 2, 0),
            new Vector3(1, 1, 0), new Vector3(3, 1, 0), new Vector3(3, 3, 0), new Vector3(1, 3, 0),
        };

        private void Apply(EdMeshShelfCommand command, Action assign)
        {
            Run(command, c => assign());
        }

        /// <summary>
        /// Each face as the positions of its vertices (z only off the plane z = 0), from the lowest
        /// one on, so that the list doesn't depend on where a face's loop starts.
        /// </summary>
        private string[] Faces()
        {
            var edMesh = modeler.GetEdMesh();
            return new FaceIter(edMesh).Select(f =>
            {
                var corners = new FaceVertexIter(edMesh, f).Select(v => edMesh.VertexPool.GetPos(v)).Select(p => p.z == 0f ? $"({p.x:0.#},{p.y:0.#})" : $"({p.x:0.#},{p.y:0.#},{p.z:0.#})").ToList();
                int first = corners.IndexOf(corners.Min());
                return string.Join(" ", corners.Skip(first).Concat(corners.Take(first)));
            }).OrderBy(f => f).ToArray();
        }

        [Fact]
        public void LineAcrossAQuadCutsItInTwo()
        {
            Build(Squares.Take(4).ToArray(), new[] { 0, 1, 2, 3 });
            Run(new CreateEdgeCommand(0, 2));

            var line = new Boolean2DLineCommand();
            Apply(line, () => line.Assign(true, 4, new PlaneEx(Vector3.forward, Vector3.zero)));

            Assert.Equal(new[] { "(0,0) (2,0) (2,2)", "(0,0) (2,2) (0,2)" }, Faces());
            Assert.Equal(4, new VertexIter(modeler.GetEdMesh()).Count());
        }

        [Fact]
        public void GluedQuadCutsTheOverlapOutOfTheQuadBelow()
        {
            // A wall stands on the lower quad's edge x = 2, out of the plane.
            var wall = Squares.Concat(new[] { new Vector3(2, 2, 1), new Vector3(2, 0, 1) }).ToArray();
            Build(wall, new[] { 0, 1, 2, 3 }, new[] { 4, 5, 6, 7 }, new[] { 2, 1, 9, 8 });

            var glue = new Boolean2DCommand();
            Apply(glue, () => glue.Assign(true, new[] { 1 }));

            // The quad below without the overlap, the overlap, and the glued quad's rest, joined at
            // the crossings (2,1) and (1,2); the wall's edge is split at (2,1) too.
            Assert.Equal(new[] { "(0,0) (2,0) (2,1) (1,1) (1,2) (0,2)", "(1,1) (2,1) (2,2) (1,2)", "(1,2) (2,2) (2,1) (3,1) (3,3) (1,3)", "(2,0,1) (2,2,1) (2,2) (2,1) (2,0)" }, Faces());
        }

        [Fact]
        public void GlueTakesTheNewFacesOfAnInset()
        {
            Build(Squares, new[] { 0, 1, 2, 3 }, new[] { 4, 5, 6, 7 });
            var inset = Run(new InsetCommand(), c => c.Assign(new[] { 1 }, -0.5f, true, true));
            var glue = new Boolean2DCommand();
            Apply(glue, () => glue.Assign(true, inset));

            // The inset face (1.5..2.5) cuts its overlap out of the quad below; the inset's side
            // faces stay (seven faces in all).
            var faces = Faces();
            Assert.Contains("(0,0) (2,0) (2,1.5) (1.5,1.5) (1.5,2) (0,2)", faces);
            Assert.Contains("(1.5,1.5) (2,1.5) (2,2) (1.5,2)", faces);
            Assert.Equal(7, faces.Length);
        }
    }
}
