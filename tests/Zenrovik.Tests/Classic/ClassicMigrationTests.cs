/*
 * Classic migration as the editor runs it: a classic modeller object (made from the JSON in
 * classic.json, as the start's `classic` line makes it) is migrated into a modeller through the
 * classic library's migrator, as one undoable command, its materials, smoothing groups and
 * mirror with it; an object that is not a classic one is left alone; and the classic mesh's
 * packed polygon stream is decoded after deserialization.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Zenrovik.CyneZa.Editor;
using Zenrovik.CyneZa.Runtime;
using Zenrovik.CyneZa.UModelerClassic;
using Zenrovik.Tests.CyneZa;

namespace Zenrovik.Tests.Classic
{
    public class ClassicMigrationTests : ModelerEditor
    {
        [Fact]
        public void ClassicObjectBecomesTheModellersMeshInOneUndoableStep()
        {
            var classic = new GameObject("UModeler").AddComponent<zenrovik.UModeler.UModeler>();
            JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "Classic", "classic.json")), classic);

            Assert.True(UModelerClassicMigration.Migrate(classic, modeler));
            Tick();

            // The square and the triangle share their edge's two vertices.
            var edMesh = modeler.GetEdMesh();
            Assert.Equal(5, new VertexIter(edMesh).Count());
            Assert.Equal(new[] { 1, 4, 2 }, new FaceVertexIter(edMesh, 1).ToArray());
            Assert.Equal(new Vector2(0, 1), edMesh.UVPool.GetUV(edMesh.LoopPool.GetUVID(new FaceLoopIter(edMesh, 1).Last())));
            Assert.Equal(3, modeler.GetRenderableMesh().SharedMesh.triangles.Length / 3);

            UMXCommandService.GetCommand(UMXCommandService.Commands[0]).IsUndo = true;
            Tick();
            Assert.Empty(new VertexIter(modeler.GetEdMesh()));
        }

        [Fact]
        public void MaterialsSmoothingGroupsAndMirrorComeIntoTheModeller()
        {
            var classic = new GameObject("UModeler").AddComponent<zenrovik.UModeler.UModeler>();
            JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "Classic", "classic.json")), classic);
            classic.materials = new Material[2];
            classic.polygons[1].materialID = 1;
            classic.polygons[1].smoothingGroups = 4;
            classic.mirror.normal = Vector3.right;
            classic.mirror.distance = 2f;

            Assert.True(UModelerClassicMigration.Migrate(classic, modeler));
            Tick();

            // The two classic slots follow the modeller's own one.
            Assert.Equal(3, modeler.Materials.Count);
            Assert.Equal(2, modeler.GetEdMesh().FacePool.GetMatID(1));
            Assert.Equal(4, modeler.GetEdMesh().FacePool.GetSmoothingMask(1));
            var mirror = Assert.IsType<MirrorModifier>(Assert.Single(modeler.Modifiers));
            Assert.Equal(Vector3.right, mirror.MirrorPlaneNormal);
            Assert.Equal(2f, mirror.MirrorDistance);

            Undo();
            Assert.Empty(modeler.Modifiers);
        }

        [Fact]
        public void ObjectThatIsNotClassicIsNotMigrated()
        {
            Assert.False(UModelerClassicMigration.Migrate(new GameObject("Other").AddComponent<MeshFilter>(), modeler));
            Assert.Equal(0, UMXCommandService.Commands.Count);
        }

        [Fact]
        public void PackedPolygonsReplaceTheSerializedOnesAfterDeserialize()
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(1);
                writer.Write(1);
                writer.Write(7UL);
                writer.Write(2);
                writer.Write(1);
                foreach (float value in new[] { 1f, 2f, 3f, 0.5f, 0.25f, 1f, 1f, 1f, 1f })
                    writer.Write(value);
            }
            var mesh = new EditableMesh { mainPolygonsStream = stream.ToArray() };
            mesh.mainPolygons_.Add(new SimplePolygon());

            mesh.AfterDeserialize();

            var polygon = Assert.Single(mesh.mainPolygons_);
            Assert.Equal(7UL, polygon.polygonID_);
            Assert.Equal(2, polygon.materialID_);
            Assert.Equal(new Vector3(1, 2, 3), Assert.Single(polygon.vertices_).pos);
        }
    }
}
