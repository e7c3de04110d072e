/*
 * The flag commands on the 2 x 2 grid of TransformTests.Modeler: edge flags, smoothing groups,
 * face colours, custom normals, face UV parameters and material IDs, read back from the EdMesh's
 * pools and undone. An extra pool command's undo removes the entries it made and restores the
 * ones it changed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Zenrovik.CyneZa.Editor.Modelings;
using Zenrovik.CyneZa.Runtime;

namespace Zenrovik.Tests.Commands
{
    /// <summary>
    /// xUnit creates a new instance for each test and calls Dispose afterwards, so each test gets a
    /// fresh modeler.
    /// </summary>
    public class FlagTests : System.IDisposable
    {
        private readonly TransformTests.Modeler modeler = new TransformTests.Modeler();

        public void Dispose()
        {
            modeler.Dispose();
        }

        /// <summary>
        /// Pool fetches the typed extra pool from the modeler's EdMesh again on every call.
        /// </summary>
        private T Pool<T>() where T : EdExtraPool, IExtraPoolType => modeler.EdMesh.GetExtraPool<T>(true);

        /// <summary>
        /// A GetExtraID of -1 means the edge has no entry in the flag pool, and Flag reports that
        /// as None.
        /// </summary>
        private EdgeFlag Flag(int edgeID)
        {
            int id = Pool<EdEdgeFlagPool>().GetExtraID(edgeID);
            return id == -1 ? EdgeFlag.None : Pool<EdEdgeFlagPool>().GetFlag(id);
        }

        [Fact]
        public void EdgeFlagsMarkAndUnmarkAndUndoRestoresThem()
        {
            modeler.Run(new MarkSharpEdgeCommand { EdgeIDs = new[] { 2 } });
            modeler.Run(new MarkEdgeSeamCommand { EdgeIDs = new[] { 2, 3 } });
            Assert.Equal(EdgeFlag.Sharp | EdgeFlag.UVSeam, Flag(2));
            modeler.Run(new UnmarkEdgeSeamCommand { EdgeIDs = new[] { 2, 3 } });
            Assert.Equal(EdgeFlag.Sharp, Flag(2));
            // Edge 3 had only the seam flag, so removing it drops the edge's entry entirely
            // instead of leaving an entry set to None.
            Assert.Equal(-1, Pool<EdEdgeFlagPool>().GetExtraID(3));

            // The first undo reverts the unmark and the second reverts the seam mark, which
            // removes the entry that the seam mark created for edge 3.
            modeler.Undo();
            Assert.Equal(EdgeFlag.UVSeam, Flag(3));
            modeler.Undo();
            Assert.Equal(EdgeFlag.Sharp, Flag(2));
            Assert.Equal(-1, Pool<EdEdgeFlagPool>().GetExtraID(3));
        }

        [Fact]
        public void SmoothingGroupsAreSetMarkedUnmarkedAndFoundByAngle()
        {
            var faces = modeler.EdMesh.FacePool;
            modeler.Run(new SetSmoothingGroupCommand { FaceIDs = new[] { 0, 1 }, SmoothingGroupMask = 3 });
            modeler.Run(new MarkSmoothingGroupCommand { FaceIDs = new[] { 0 }, SmoothingGroupMask = 2 });
            modeler.Run(new UnmarkSmoothingGroupCommand { FaceIDs = new[] { 1 }, SmoothingGroupMask = 0 });
            // Set replaces the whole mask, while Mark and Unmark take a group number n and set or
            // clear bit 1 << n. Face 0 becomes 3 | 4 = 7 and face 1 becomes 3 & ~1 = 2.
            Assert.Equal(7, faces.GetSmoothingMask(0));
            Assert.Equal(2, faces.GetSmoothingMask(1));
            modeler.Undo();
            Assert.Equal(3, faces.GetSmoothingMask(1));

            // Lift the far corner of face 3, past the 30 degrees: it leaves the group of the other three.
            modeler.Execute(new TranslateElementCommand(modeler.EdMesh, modeler.Mesh, new List<int> { 8 }, new Dictionary<int, float>(), Vector3.zero))
                .UpdatePosition(new Vector3(0, 2, 0), Quaternion.identity, Vector3.one);
            // The asserts check only that faces 0 and 2 share a non-zero mask and that face 3
            // shares no bit with face 0, not which bits are chosen.
            modeler.Run(new AutoSmoothingGroupCommand { FaceIDs = new[] { 0, 1, 2, 3 }, Angle = 30 });
            Assert.Equal(faces.GetSmoothingMask(0), faces.GetSmoothingMask(2));
            Assert.NotEqual(0, faces.GetSmoothingMask(0));
            Assert.Equal(0, faces.GetSmoothingMask(0) & faces.GetSmoothingMask(3));
            modeler.Undo();
            Assert.Equal(7, faces.GetSmoothingMask(0));
        }

        /// <summary>
        /// The kinds of normal in the built mesh, told apart by their height.
        /// </summary>
        private int BuiltNormals() => modeler.Mesh.GetRenderableMesh().SharedMesh.normals.Select(n => Mathf.Round(n.y * 100)).Distinct().Count();

        [Fact]
        public void SmoothingGroupsAndSharpEdgesRebuildTheNormalsAndTheirUndoToo()
        {
            // Tilt the far row: faces 2 and 3 stand at 45 degrees to faces 0 and 1.
            modeler.Execute(new TranslateElementCommand(modeler.EdMesh, modeler.Mesh, new List<int> { 6, 7, 8 }, new Dictionary<int, float>(), Vector3.zero))
                .UpdatePosition(new Vector3(0, 1, 0), Quaternion.identity, Vector3.one);
            // The move was made through Execute and UpdatePosition rather than Run, and Tick
            // follows it before the built mesh is read.
            modeler.Tick();
            // Normals are told apart by their y times 100, rounded. The flat near row gives 100
            // and the tilted far row gives about 71, so there are two kinds.
            Assert.Equal(2, BuiltNormals());
            modeler.Run(new SetSmoothingGroupCommand { FaceIDs = new[] { 0, 1, 2, 3 }, SmoothingGroupMask = 1 });
            // One shared group blends the normals along the middle row of vertices 3, 4 and 5,
            // which adds a third height between 71 and 100.
            Assert.Equal(3, BuiltNormals());
            // Marking both middle-row edges sharp splits the normals there again, so the count
            // falls back to two.
            modeler.Run(new MarkSharpEdgeCommand { EdgeIDs = new[] { modeler.EdMesh.FindEdgeID(3, 4), modeler.EdMesh.FindEdgeID(4, 5) } });
            Assert.Equal(2, BuiltNormals());
            modeler.Undo();
            Assert.Equal(3, BuiltNormals());
            modeler.Undo();
            Assert.Equal(2, BuiltNormals());
        }

        [Fact]
        public void UndoOfAChangedUVParamGivesBackTheOneBefore()
        {
            var cylinder = new FaceUVParam { uvParamType = FaceUVParam.FaceUVParamType.Cylinder, uvScale = Vector2.one };
            modeler.Run(new SetUVParamCommand { FaceIDs = new[] { 0, 1 }, UVParam = cylinder });
            modeler.Run(new SetUVParamCommand { FaceIDs = new[] { 0, 1 }, UVParam = new FaceUVParam { uvParamType = FaceUVParam.FaceUVParamType.Sphere, uvScale = Vector2.one } });
            modeler.Undo();
            var uvParams = Pool<EdFaceUVParamPool>();
            // Face 1's entry after the undo equals the cylinder parameter, so undoing a change
            // restores the replaced value and not just the presence of an entry.
            Assert.Equal(cylinder, uvParams.GetUVParam(uvParams.GetExtraID(1), 0));
        }

        [Fact]
        public void FaceColoursCustomNormalsUVParamsAndMaterialsAreSetAndUndone()
        {
            modeler.Run(new SetFaceColorCommand { FaceIDs = new[] { 0, 1 }, Color = new Color32(255, 0, 0, 255) });
            modeler.Run(new RemoveFaceColorCommand { FaceIDs = new[] { 1 } });
            var colors = Pool<EdFaceColorPool>();
            Assert.Equal(new Color32(255, 0, 0, 255), colors.GetColor(colors.GetExtraID(0)));
            // Removing a face's colour drops its entry from the pool, so face 1 reads -1.
            Assert.Equal(-1, colors.GetExtraID(1));
            modeler.Undo();
            Assert.Equal(new Color32(255, 0, 0, 255), colors.GetColor(colors.GetExtraID(1)));

            var turn = Quaternion.Euler(0, 45, 0);
            // As with a drag, the command is executed, its rotation is set once more through
            // SetCustomNormalRotation, and then Tick runs.
            var normal = modeler.Execute(new SetCustomNormalCommand { LoopIDs = new[] { 0 }, NormalRotation = turn });
            normal.SetCustomNormalRotation(turn);
            modeler.Tick();
            var normals = Pool<EdCustomNormalPool>();
            Assert.Equal(turn, normals.GetNormalRotation(normals.GetExtraID(0)));
            modeler.Undo();
            // Undo removes the entry that the command created for loop 0.
            Assert.Equal(-1, normals.GetExtraID(0));
            // Undo(false) brings the custom normal back, the same state a redo would give.
            modeler.Undo(false);
            Assert.Equal(turn, normals.GetNormalRotation(normals.GetExtraID(0)));
            modeler.Run(new RemoveCustomNormalCommand { LoopIDs = new[] { 0 } });
            Assert.Equal(-1, normals.GetExtraID(0));

            var planar = new FaceUVParam { uvParamType = FaceUVParam.FaceUVParamType.Planar, uvScale = new Vector2(2, 2) };
            modeler.Run(new SetUVParamCommand { FaceIDs = new[] { 2 }, UVParam = planar });
            var uvParams = Pool<EdFaceUVParamPool>();
            Assert.Equal(planar, uvParams.GetUVParam(uvParams.GetExtraID(2), 0));
            modeler.Run(new RemoveUVParamCommand { FaceIDs = new[] { 2 } });
            Assert.Equal(-1, uvParams.GetExtraID(2));
            modeler.Undo();
            Assert.Equal(planar, uvParams.GetUVParam(uvParams.GetExtraID(2), 0));

            // A second material slot, as the inspector adds one; the build resets IDs past the slots.
            modeler.Mesh.Materials.Add(modeler.Mesh.Materials[0]);
            modeler.Run(new AssignMatIDCommand { FaceIDs = new[] { 3 }, MatID = 1 });
            Assert.Equal(1, modeler.EdMesh.FacePool.GetMatID(3));
            // Face 3 is a quad, so it gives 2 triangles and 6 indices in submesh 1.
            Assert.Equal(6, modeler.Mesh.GetRenderableMesh().SharedMesh.GetTriangles(1).Length);
            modeler.Undo();
            Assert.Equal(0, modeler.EdMesh.FacePool.GetMatID(3));
            modeler.Run(new AssignMatIDCommand { FaceIDs = new[] { 3 }, MatID = 2 });
            // With two slots only IDs 0 and 1 exist, so a MatID of 2 reads back as 0.
            Assert.Equal(0, modeler.EdMesh.FacePool.GetMatID(3));
        }
    }
}
