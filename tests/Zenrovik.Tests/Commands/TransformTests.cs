/*
 * The transform commands as the editor's tools drive them: made on a 2 x 2 grid of quads in the
 * modeller, executed through UMXCommandService, then moved as a gizmo drag moves them, undone and
 * redone. TransformTests.Modeler, the editor of ModelerEditor with the grid built, is shared by
 * this folder's selection and flag tests.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Zenrovik.CyneZa.Runtime;
using Zenrovik.Tests.CyneZa;

namespace Zenrovik.Tests.Commands
{
    public class TransformTests : System.IDisposable
    {
        /// <summary>
        /// The editor bootstrap with one modeller object holding a 2 x 2 grid of quads in the xz
        /// plane: vertex r * 3 + c at (c, 0, r) with a UV (c, r), face r * 2 + c.
        /// </summary>
        internal sealed class Modeler : ModelerEditor
        {
            public Modeler()
            {
                for (int i = 0; i < 9; i++)
                {
                    Run(new CreateVertexCommand(new Vector3(i % 3, 0, i / 3)));
                    Run(new CreateUVCommand(i, new Vector2(i % 3, i / 3)));
                }
                for (int f = 0; f < 4; f++)
                {
                    int v = f / 2 * 3 + f % 2;
                    var corners = new List<int> { v, v + 1, v + 4, v + 3 };
                    Run(new CreateFaceCommand(corners, corners));
                }
            }

            public CyneZaEditableMesh Mesh => modeler;

            public EdMesh EdMesh => modeler.GetEdMesh();

            public Vector3 Pos(int vertexID) => EdMesh.VertexPool.GetPos(vertexID);
        }

        private readonly Modeler modeler = new Modeler();

        public void Dispose()
        {
            modeler.Dispose();
        }

        private static void Near(Vector3 expected, Vector3 actual)
        {
            Assert.True((expected - actual).magnitude < 1e-4f, $"expected {expected}, got {actual}");
        }

        [Fact]
        public void TranslateElementMovesItsVerticesAndRedoReplaysTheDrag()
        {
            var command = modeler.Execute(new TranslateElementCommand(modeler.EdMesh, modeler.Mesh, new List<int> { 0, 1 }, new Dictionary<int, float>(), Vector3.zero));
            command.UpdatePosition(Vector3.up, Quaternion.identity, Vector3.one);
            modeler.Tick();
            Near(new Vector3(1, 1, 0), modeler.Pos(1));
            Assert.Equal(1f, modeler.Mesh.GetRenderableMesh().SharedMesh.bounds.size.y);

            modeler.Undo();
            Near(new Vector3(1, 0, 0), modeler.Pos(1));
            modeler.Undo(false);
            Near(new Vector3(1, 1, 0), modeler.Pos(1));
            Near(new Vector3(2, 0, 0), modeler.Pos(2));
        }

        [Fact]
        public void RotationTurnsAboutThePivotAndMoveIndividualFollowsTheNormal()
        {
            // The turn is in the world: the object's scale stretches it in the mesh, on redo too.
            modeler.Mesh.transform.localScale = new Vector3(1, 3, 1);
            var rotation = modeler.Run(new RotationCommand(modeler.EdMesh, modeler.Mesh, new List<int> { 6, 7, 8 }, new Vector3(0, 0, 1)));
            rotation.UpdateFromToRotation(Vector3.forward, Vector3.up);
            Near(new Vector3(2, 1 / 3f, 1), modeler.Pos(8));
            modeler.Undo();
            Near(new Vector3(2, 0, 2), modeler.Pos(8));
            modeler.Undo(false);
            Near(new Vector3(2, 1 / 3f, 1), modeler.Pos(8));
            modeler.Mesh.transform.localScale = Vector3.one;

            // The grid winds clockwise seen from above, so its faces look down.
            modeler.Run(new MoveIndividualCommand(modeler.Mesh, new List<int> { 0, 1, 3, 4 }, new List<int> { 0 }, MoveIndividualCommand.Option.AverageNormal) { Distance = 2 });
            Near(new Vector3(1, -2, 1), modeler.Pos(4));
            modeler.Undo();
            Near(new Vector3(1, 0, 1), modeler.Pos(4));
        }

        [Fact]
        public void MovePivotAndResetXFormKeepTheMeshInPlaceInTheWorld()
        {
            modeler.Run(new MovePivotCommand { NewPosition = new Vector3(1, 0, 0) });
            Near(new Vector3(1, 0, 0), modeler.Mesh.transform.position);
            Near(new Vector3(-1, 0, 0), modeler.Pos(0));
            modeler.Undo();
            Near(Vector3.zero, modeler.Mesh.transform.position);
            Near(Vector3.zero, modeler.Pos(0));

            var transform = modeler.Mesh.transform;
            modeler.Run(new TranslateTransformCommand { Transform = transform, Pos = Vector3.up, Rot = Quaternion.Euler(0, 90, 0), Scale = new Vector3(2, 2, 2) });
            var world = transform.localToWorldMatrix.MultiplyPoint(modeler.Pos(8));
            modeler.Run(new ResetXFormCommand(ResetXFormCommand.Type.All));
            Near(world, modeler.Pos(8));
            Assert.Equal(Matrix4x4.identity, transform.localToWorldMatrix);

            modeler.Undo();
            Near(new Vector3(2, 0, 2), modeler.Pos(8));
            Near(world, transform.localToWorldMatrix.MultiplyPoint(modeler.Pos(8)));
        }

        [Fact]
        public void MovePivotOfATurnedModelerLeavesItsChildInPlace()
        {
            var transform = modeler.Mesh.transform;
            modeler.Run(new TranslateTransformCommand { Transform = transform, Pos = Vector3.up, Rot = Quaternion.Euler(0, 90, 0), Scale = new Vector3(2, 2, 2) });
            var child = new GameObject("Child").transform;
            child.SetParent(transform);
            child.position = new Vector3(3, 0, 0);

            modeler.Run(new MovePivotCommand { NewPosition = new Vector3(1, 1, 1) });
            Near(new Vector3(3, 0, 0), child.position);
        }

        [Fact]
        public void TranslateTransformsUndoesToTheTransformsBeforeTheDrag()
        {
            var transform = modeler.Mesh.transform;
            var command = modeler.Run(new TranslateTransformsCommand(new[] { transform }));
            command.UpdateTransform(transform, new Vector3(5, 0, 0), Quaternion.identity);

            modeler.Undo();
            Near(Vector3.zero, transform.position);
            modeler.Undo(false);
            Near(new Vector3(5, 0, 0), transform.position);
        }

        [Fact]
        public void FollowInstantSweepsTheProfileAroundThePathAndFollowEvolvingAlongIt()
        {
            int faces = new FaceIter(modeler.EdMesh).Count();
            var path = new[] { new Vector3(0, 5, 0), new Vector3(4, 5, 0), new Vector3(4, 5, 4), new Vector3(0, 5, 4) }
                .Select(p => modeler.Run(new CreateVertexCommand(p)).NewVertexID).ToArray();
            var profile = new[] { new Vector3(2, 4.5f, -0.5f), new Vector3(2, 5.5f, -0.5f), new Vector3(2, 5.5f, 0.5f), new Vector3(2, 4.5f, 0.5f) }
                .Select(p => modeler.Run(new CreateVertexCommand(p)).NewVertexID).ToList();
            int profileFace = modeler.Run(new CreateFaceCommand(profile)).NewFaceID;

            modeler.Run(new FollowInstantCommand { PathVertexIDs = path, ProfileFaceID = profileFace });
            // Four sides along each of the four path edges; profile and path are gone.
            Assert.Equal(faces + 16, new FaceIter(modeler.EdMesh).Count());
            Assert.DoesNotContain(path[0], new VertexIter(modeler.EdMesh));
            modeler.Undo();
            Assert.Equal(faces + 1, new FaceIter(modeler.EdMesh).Count());

            var follow = modeler.Run(new FollowEvolvingCommand
            {
                Path = new[] { Vector3.zero, new Vector3(0, 0, 1), new Vector3(0, 1, 2) },
                ProfilePoisitons = new List<Vector3> { Vector3.zero, Vector3.right, new Vector3(1, 1, 0), Vector3.up },
            });
            follow.UpdateMesh();
            // Two caps and four sides on each of the two path edges.
            Assert.Equal(faces + 1 + 10, new FaceIter(modeler.EdMesh).Count());
            modeler.Undo();
            Assert.Equal(faces + 1, new FaceIter(modeler.EdMesh).Count());
        }

        [Fact]
        public void FollowInstantSweepsAnOpenPathAlongItsEdgesOnly()
        {
            int faces = new FaceIter(modeler.EdMesh).Count();
            var path = new[] { new Vector3(0, 5, 0), new Vector3(4, 5, 0), new Vector3(4, 5, 1), new Vector3(0, 5, 1) }
                .Select(p => modeler.Run(new CreateVertexCommand(p)).NewVertexID).ToList();
            // The profile lies nearer the gap between the path's ends than any of its edges.
            var profile = new[] { new Vector3(0.5f, 4.8f, -0.2f), new Vector3(0.5f, 5.2f, -0.2f), new Vector3(0.5f, 5.2f, 0.2f), new Vector3(0.5f, 4.8f, 0.2f) }
                .Select(p => modeler.Run(new CreateVertexCommand(p)).NewVertexID).ToList();
            int profileFace = modeler.Run(new CreateFaceCommand(profile)).NewFaceID;

            modeler.Run(new FollowInstantCommand(path, profileFace, true));
            // Four sides along each of the three path edges and a cap at each end.
            Assert.Equal(faces + 14, new FaceIter(modeler.EdMesh).Count());
        }
    }
}
