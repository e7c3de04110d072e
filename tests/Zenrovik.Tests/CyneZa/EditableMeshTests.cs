/*
 * The editable mesh as the editor drives it: the bootstrap, a modeller object in an open scene,
 * commands through UMXCommandService and one editor tick after each. A quad is built from four
 * vertices and a face, read back through the pools and the built Unity mesh, saved and loaded as
 * a data pack (the current version and the version-0 pack), undone and redone, and a transaction
 * is rolled back.
 */
using System.Linq;
using MessagePack;
using UnityEngine;
using Xunit;
using Zenrovik.CyneZa.Runtime;
using Zenrovik.CyneZa.Runtime.Commands;

namespace Zenrovik.Tests.CyneZa
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each one starts with an empty modeller and
    /// history.
    /// </summary>
    public class EditableMeshTests : ModelerEditor
    {
        /// <summary>
        /// A unit quad wholly on the negative x side, counter-clockwise seen from +z.
        /// </summary>
        private static readonly Vector3[] QuadCorners = { new Vector3(-1, 0, 0), new Vector3(0, 0, 0), new Vector3(0, 1, 0), new Vector3(-1, 1, 0) };

        private void BuildQuad()
        {
            Build(QuadCorners, new[] { 0, 1, 2, 3 });
        }

        [Fact]
        public void FaceFromVerticesReadsBackThroughThePools()
        {
            BuildQuad();
            var edMesh = modeler.GetEdMesh();

            int face = new FaceIter(edMesh).Single();
            Assert.Equal(new[] { 0, 1, 2, 3 }, new FaceVertexIter(edMesh, face).ToArray());
            // Four edges, one per side of the closed loop, none doubled.
            Assert.Equal(4, new EdgeIter(edMesh).Count());
            // Each loop of the face holds the edge that reaches its vertex from the previous one.
            foreach (int loop in new FaceLoopIter(edMesh, face))
            {
                int v0 = edMesh.LoopPool.GetVertexID(edMesh.LoopPool.GetLoopPrevID(loop));
                int v1 = edMesh.LoopPool.GetVertexID(loop);
                Assert.Equal(edMesh.FindEdgeID(v0, v1), edMesh.LoopPool.GetEdgeID(loop));
                Assert.Equal(face, edMesh.LoopPool.GetFaceID(loop));
            }
            Assert.Equal(QuadCorners, Positions(edMesh));
        }

        [Fact]
        public void BuildWritesTheUnityMesh()
        {
            BuildQuad();

            var mesh = modeler.GetRenderableMesh().SharedMesh;
            Assert.Equal(4, mesh.vertexCount);
            var triangles = mesh.GetTriangles(0);
            // Six indices, two triangles for the quad.
            Assert.Equal(6, triangles.Length);
            // Every triangle winds the same way as the normals it is written with.
            var vertices = mesh.vertices;
            var normals = mesh.normals;
            for (int t = 0; t < triangles.Length; t += 3)
            {
                var winding = Vector3.Cross(vertices[triangles[t + 1]] - vertices[triangles[t]], vertices[triangles[t + 2]] - vertices[triangles[t]]).normalized;
                // A dot above 0.99 allows about 8 degrees between winding and normal.
                Assert.True(Vector3.Dot(winding, normals[triangles[t]]) > 0.99f);
            }
            // x spans -1 to 0 and y 0 to 1, so the centre is (-0.5, 0.5, 0).
            Assert.Equal(new Vector3(-0.5f, 0.5f, 0f), mesh.bounds.center);
        }

        [Fact]
        public void ModifierOutputIsBuiltAndFollowsItsSettings()
        {
            BuildQuad();
            Run(new InsertModifierCommand { ModifierType = typeof(MirrorModifier), ModifierName = "Mirror" });

            // The quad on the negative side of the x = 0 mirror gains its mirrored copy.
            Assert.Equal(8, modeler.GetRenderableMesh().SharedMesh.vertexCount);

            // The setting is changed directly, not by a command, and Tick runs before the mesh is
            // read again.
            modeler.Modifiers[0].IsEnabled = false;
            Tick();
            Assert.Equal(4, modeler.GetRenderableMesh().SharedMesh.vertexCount);
        }

        [Fact]
        public void SaveThenLoadGivesTheSameMesh()
        {
            BuildQuad();
            var saved = ScriptableObject.CreateInstance<UMXObjectData>();
            Assert.True(UMXObjectDataSerializer.SaveObjectModifierStack(modeler, saved));

            var loaded = NewModeler();
            UMXObjectDataSerializer.LoadObject(loaded, saved);
            // The loaded modeller is built before its Unity mesh is compared with the original's.
            loaded.Build(true);

            Assert.Equal(Positions(modeler.GetEdMesh()), Positions(loaded.GetEdMesh()));
            Assert.Equal(new FaceVertexIter(modeler.GetEdMesh(), 0).ToArray(), new FaceVertexIter(loaded.GetEdMesh(), 0).ToArray());
            Assert.Equal(modeler.GetRenderableMesh().SharedMesh.vertices, loaded.GetRenderableMesh().SharedMesh.vertices);
        }

        [Fact]
        public void VersionZeroDataPackIsRead()
        {
            BuildQuad();
            var oldPack = new Zenrovik.CyneZa.Runtime.DataPackV0.CyneZaEditableMeshDataPack();
            oldPack.Serialize(modeler);
            var objectData = ScriptableObject.CreateInstance<UMXObjectData>();
            // The version-0 pack is wrapped in the same header and MessagePack stream that
            // LoadObject reads.
            objectData.DataType = UMXObjectData.UMXObjectDataType.UMXModifierStackList;
            objectData.DataVersion = UMXObjectData.UMXObjectDataVersion.Version5;
            objectData.DataStream = MessagePackSerializer.Serialize(new UMXDataPack { modelerXEditableMeshDataPack = oldPack });

            var loaded = NewModeler();
            UMXObjectDataSerializer.LoadObject(loaded, objectData);

            Assert.Equal(QuadCorners, Positions(loaded.GetEdMesh()));
            Assert.Single(new FaceIter(loaded.GetEdMesh()));
        }

        [Fact]
        public void UndoAndRedoReplayTheFirstCommand()
        {
            Run(new CreateVertexCommand(Vector3.one));
            var command = UMXCommandService.GetCommand(UMXCommandService.Commands[0]);

            // Undo and redo happen on the tick, by the command's IsUndo flag; CurrentIndex counts
            // commands applied, 0 then 1.
            command.IsUndo = true;
            Tick();
            Assert.Empty(new VertexIter(modeler.GetEdMesh()));
            Assert.Equal(0, UMXCommandService.Commands.CurrentIndex);

            command.IsUndo = false;
            Tick();
            Assert.Equal(new[] { Vector3.one }, Positions(modeler.GetEdMesh()));
            Assert.Equal(1, UMXCommandService.Commands.CurrentIndex);
        }

        [Fact]
        public void RolledBackTransactionLeavesMeshAndHistoryAsBefore()
        {
            Run(new CreateVertexCommand(Vector3.zero));
            int historyBefore = UMXCommandService.Commands.Count;

            // The editor's tick rolls back a transaction still open, so none runs before the end.
            var transaction = UMXCommandService.BeginTransaction("two vertices");
            // Execute, not Run, so no tick runs while the transaction is open.
            Execute(new CreateVertexCommand(Vector3.right));
            Execute(new CreateVertexCommand(Vector3.up));
            Assert.True(transaction.IsModified);
            transaction.Rollback();

            Assert.Equal(new[] { Vector3.zero }, Positions(modeler.GetEdMesh()));
            Assert.Equal(historyBefore, UMXCommandService.Commands.Count);
            // Rollback also closes the transaction.
            Assert.False(UMXCommandService.IsTransactional);
        }

        [Fact]
        public void NormalPoolMovesItsLoopIDsByTheLoopOffsetAndMapper()
        {
            var pool = new EdNormalPool();
            pool.Add(0, new EdElemHeader { alive = true }, new EdNormal { loopID = 2 }, Quaternion.identity, new EdElemOffset { vOffset = 10, lOffset = 20 });
            // The loop offset 20 is added to loopID 2, giving 22; the vertex offset does not touch
            // it.
            Assert.Equal(22, pool.EdNormals[0].loopID);

            var map = new System.Collections.Generic.Dictionary<int, int> { [22] = 5 };
            var none = new System.Collections.Generic.Dictionary<int, int>();
            // The first map sends 22 to 1 and the third to 5; the result 5 shows loop IDs are read
            // through the third.
            pool.RemapIDs(new EdElemPoolIDMapper(new System.Collections.Generic.Dictionary<int, int> { [22] = 1 }, none, map, none, none, none));
            Assert.Equal(5, pool.EdNormals[0].loopID);
        }

        [Fact]
        public void BoneWeightsComeBackAfterThePoolShrankWhileTheyWereOff()
        {
            var edMesh = ScriptableObject.CreateInstance<EdMesh>();
            for (int i = 0; i < 5; i++)
            {
                edMesh.CreateVertex(Vector3.one * i);
            }
            edMesh.EnableBoneWeights();
            edMesh.DisableBoneWeights();
            for (int i = 1; i < 5; i++)
            {
                edMesh.KillVertex(i);
            }
            edMesh.ClearDead();

            edMesh.EnableBoneWeights();
            // After ClearDead one vertex is left, so re-enabling gives one weight, not the five
            // there were when the weights were turned off.
            Assert.Single(edMesh.VertexPool.BoneWeights);
        }
    }
}
