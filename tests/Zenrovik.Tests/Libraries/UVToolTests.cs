/*
 * The UV tools on a 3x3 grid of quads through UMXCommandService, grouped by the path they share:
 * the projections and the tools that move UVs of one channel (UVPositionCommand, with undo), the
 * tools that join, split and reassign UVs (composite commands of loop and UV commands), and the
 * autolayout, channel and UV-parameter commands.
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
    public class UVToolTests : ModelerEditor
    {
        private static readonly int[] AllFaces = { 0, 1, 2, 3 };

        private readonly EdMesh edMesh;

        public UVToolTests()
        {
            Build(LibraryMeshes.Grid(new Vector3(1f, 1f, 0f)), LibraryMeshes.GridFaces);
            edMesh = modeler.GetEdMesh();
        }

        /// <summary>
        /// The UV of the vertex's loop in the face, channel 0.
        /// </summary>
        private int UVID(int faceID, int vertexID)
        {
            int loopID = new FaceLoopIter(edMesh, faceID).First(l => edMesh.LoopPool.GetVertexID(l) == vertexID);
            return new EdLoopHelper(edMesh, loopID).GetUVID(0);
        }

        private Vector2 UV(int faceID, int vertexID)
        {
            return edMesh.UVPool.GetUV(UVID(faceID, vertexID));
        }

        private static void Near(Vector2 expected, Vector2 actual)
        {
            Assert.True((expected - actual).magnitude < 1e-4f, $"expected {expected}, got {actual}");
        }

        /// <summary>
        /// Unwraps all faces together (one UV a vertex) and lays them on the z plane: UV = (x, y).
        /// </summary>
        private void UnwrapOnPlane()
        {
            Run(new UVUnwrapCommand(modeler, AllFaces, 0, false));
            Run(new UVPlaneUnwrapCommand(modeler, Matrix4x4.identity, AllFaces, 0, UVPlaneUnwrapCommand.ProjectionAxis.Z, false));
        }

        [Fact]
        public void ProjectionsLayTheFacesOutInTheirPlane()
        {
            Run(new UVUnwrapCommand(modeler, AllFaces, 0, false));
            Assert.Equal(9, new UVIter(edMesh).Count());
            Assert.All(AllFaces, f => Assert.True(new EdFaceHelper(edMesh, f).GetUnwrappedChannel(0)));

            Run(new UVPlaneUnwrapCommand(modeler, Matrix4x4.identity, AllFaces, 0, UVPlaneUnwrapCommand.ProjectionAxis.Z, false));
            Near(new Vector2(2f, 2f), UV(3, 8));
            Near(new Vector2(1f, 1f), UV(0, 4));

            var uvIDs = new UVIter(edMesh).ToArray();
            Run(new UVCubeUnwrapCommand(modeler, UVCubeUnwrapCommand.ProjectionAxis.X, false) { SelectedFaceIDs = AllFaces, UVIDs = uvIDs, UVChannel = 0 });
            Near(new Vector2(2f, 2f), UV(3, 8));

            // The LSCM stand-in flattens without stretching: UV distances are the edges' lengths.
            Run(new UVLSCMUnwrapCommand(modeler, AllFaces, 0));
            Assert.Equal(2f, (UV(0, 0) - UV(1, 2)).magnitude, 3);
            Assert.Equal(Mathf.Sqrt(8f), (UV(0, 0) - UV(3, 8)).magnitude, 3);
        }

        [Fact]
        public void ProjectionSkipsAFaceNotUnwrappedAndUndoes()
        {
            Run(new UVUnwrapCommand(modeler, new[] { 0 }, 0, false));
            var before = UV(0, 4);
            Run(new UVPlaneUnwrapCommand(modeler, Matrix4x4.identity, AllFaces, 0, UVPlaneUnwrapCommand.ProjectionAxis.Z, false));
            Near(new Vector2(1f, 1f), UV(0, 4));
            Assert.False(new EdFaceHelper(edMesh, 1).GetUnwrappedChannel(0));
            Undo();
            Near(before, UV(0, 4));
        }

        [Fact]
        public void PositionToolsMoveTheChosenUVsAndUndoPutsThemBack()
        {
            UnwrapOnPlane();

            Run(new UVTransformCommand(modeler, new[] { UVID(3, 8) }, 0) { Pos = new Vector2(0.5f, 0.25f), Scale = Vector2.one });
            Near(new Vector2(2.5f, 2.25f), UV(3, 8));
            // Follow quad: the quads beyond the anchor face follow its square again.
            Run(new UVAlignmentFollowQuadCommand(modeler, 0, AllFaces));
            Near(new Vector2(2f, 2f), UV(3, 8));
            // Alignment: both to the larger u of the two.
            Run(new UVAlignmentCommand(modeler, false, UVAlignmentCommand.UVAlignmentAxis.X, UVAlignmentCommand.UVAlignmentType.Max) { UVIDs = new[] { UVID(0, 0), UVID(0, 4) } });
            Near(new Vector2(1f, 0f), UV(0, 0));
            // Auto alignment: the chosen UVs span more in v, so they meet at their centre in u.
            Run(new UVAutoAlignmentCommand(modeler, 0, false, false, UVAlignmentCommand.UVAlignmentAxis.Auto, UVAlignmentCommand.UVAlignmentType.Center) { UVIDs = new[] { UVID(1, 2), UVID(3, 7) } });
            Near(new Vector2(1.5f, 0f), UV(1, 2));
            Near(new Vector2(1.5f, 2f), UV(3, 7));
            Run(new UVMoveToCommand(modeler, new[] { UVID(2, 6), UVID(3, 8) }, UVMoveToCommand.UVMoveTarget.Center));
            Near(new Vector2(1f, 2f), UV(3, 8));
            Near(UV(3, 8), UV(2, 6));
            // Space: evenly between the outer two along u.
            Run(new UVSpaceCommand(modeler, new List<int> { UVID(0, 3), UVID(0, 4), UVID(1, 2) }, UVSpaceCommand.UVSpaceAxis.X));
            Near(new Vector2(0.75f, 1f), UV(0, 4));
            // Fit: the whole layout, 0..2 both ways, halved into the unit square.
            Run(new UVFitBoundaryCommand(modeler, new AABB(Vector3.zero, Vector3.one), AllFaces, 0));
            Near(new Vector2(0.5f, 1f), UV(3, 8));

            // Undo of the fit puts back the UVs it moved.
            var command = UMXCommandService.GetCommand(UMXCommandService.Commands[UMXCommandService.Commands.Count - 1]);
            command.IsUndo = true;
            Tick();
            Near(new Vector2(1f, 2f), UV(3, 8));
        }

        private int Loop(int faceID, int vertexID)
        {
            return new FaceLoopIter(edMesh, faceID).First(l => edMesh.LoopPool.GetVertexID(l) == vertexID);
        }

        [Fact]
        public void JoinAndSplitToolsReassignTheLoopsUVs()
        {
            Run(new UVUnwrapCommand(modeler, AllFaces, 0, true));
            Assert.Equal(16, new UVIter(edMesh).Count());

            Run(new MergeUVCommand(new[] { UVID(2, 4), UVID(3, 4) }));
            Assert.Equal(UVID(2, 4), UVID(3, 4));
            Assert.Equal(15, new UVIter(edMesh).Count());
            // Sew face 1 onto face 0 along their shared edge: both corners take face 0's UVs.
            Run(new UVMoveSewCommand(new[] { Loop(1, 1), Loop(1, 2) }, new[] { Loop(0, 1), Loop(0, 4) }, 0));
            Assert.Equal((UVID(0, 1), UVID(0, 4)), (UVID(1, 1), UVID(1, 4)));
            Run(new UVDetachCommand(modeler, new FaceLoopIter(edMesh, 1).ToArray()));
            Assert.NotEqual(UVID(0, 1), UVID(1, 1));
            Assert.NotEqual(UVID(0, 4), UVID(1, 4));

            Run(new UVCollapseCommand(modeler, new List<int> { UVID(0, 0), UVID(0, 1) }, UVMoveToCommand.UVMoveTarget.Center));
            Assert.Equal(UV(0, 0), UV(0, 1));
            Run(new SetLoopUVIDCommand(0, new[] { Loop(0, 0) }, UVID(0, 3)));
            Assert.Equal(UVID(0, 3), UVID(0, 0));
            Run(new UVUnwrapCancelCommand(modeler, new[] { 3 }, 0));
            Assert.False(new EdFaceHelper(edMesh, 3).GetUnwrappedChannel(0));
            Assert.True(new EdFaceHelper(edMesh, 2).GetUnwrappedChannel(0));
        }

        [Fact]
        public void AutolayoutFitsAFaceWithNoPlacedNeighbourIntoTheUnitSquare()
        {
            Run(new UVAutolayoutUnwrapCommand(modeler, new List<int> { 3 }, new List<int>(), 0));
            var uvs = new FaceLoopIter(edMesh, 3).Select(l => new EdLoopHelper(edMesh, l).GetUV(0)).ToArray();
            Near(Vector2.zero, new Vector2(uvs.Min(uv => uv.x), uvs.Min(uv => uv.y)));
            Near(Vector2.one, new Vector2(uvs.Max(uv => uv.x), uvs.Max(uv => uv.y)));
        }

        [Fact]
        public void AutolayoutChannelsAndUVParameters()
        {
            Run(new SetEnableMultiChannelUVCommand { UVChannel = 1, ChannelEnable = true });
            Assert.True(edMesh.LoopPool.GetMultiUVEnabled(1));

            // Each face unwrapped on its own plane and placed beside the others.
            Run(new UVAutolayoutUnwrapCommand(modeler, AllFaces.ToList(), new List<int>(), 0));
            Assert.All(AllFaces, f => Assert.True(new EdFaceHelper(edMesh, f).GetUnwrappedChannel(0)));
            var centres = AllFaces.Select(f => new FaceLoopIter(edMesh, f).Aggregate(Vector2.zero, (c, l) => c + new EdLoopHelper(edMesh, l).GetUV(0) / 4f)).ToArray();
            Assert.Equal(4, centres.Distinct().Count());

            var pool = edMesh.GetExtraPool<EdFaceUVParamPool>();
            var param = new FaceUVParam { uvParamType = FaceUVParam.FaceUVParamType.Planar, uvScale = new Vector2(2f, 2f) };
            Run(new SetUVParamCommand { FaceIDs = new[] { 0 }, UVParam = param });
            Assert.Equal(param.uvScale, pool.GetUVParam(pool.GetExtraID(0), 0)?.uvScale);
            Run(new RemoveUVParamCommand { FaceIDs = new[] { 0 } });
            Assert.Equal(-1, pool.GetExtraID(0));
        }
    }
}
