/*
 * The older data packs that the modeller's start loads with their version: a triangle written in the
 * layout of versions 3 and 4 (the source mesh as the older DataStructureSourceMesh's JSON, then the
 * EdMesh pools) is read by OldDataPack's loaders; versions 1 and 2 have none and leave the mesh.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Zenrovik.CyneZa.Runtime;
using DataStructureSourceMesh = Zenrovik.CyneZa.Runtime.OldDataPack.DataStructureSourceMesh;

namespace Zenrovik.Tests.CyneZa
{
    public class OldDataPackTests : ModelerEditor
    {
        /// <summary>
        /// Writes the whole pack with a BinaryWriter into a MemoryStream and returns its bytes. The
        /// int version goes first, and the same int becomes the DataVersion in Load, so the two
        /// always agree.
        /// </summary>
        private static byte[] TrianglePack(int version)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            // The length is written as an int holding the char count, then the chars. The count
            // equals the bytes written only while the text is ASCII, as "{}" and "" are.
            void Text(string text)
            {
                writer.Write(text.Length);
                writer.Write(text.ToCharArray());
            }
            void Ints(params int[] values)
            {
                foreach (int value in values)
                    writer.Write(value);
            }
            // Version 3 has the modifier list's JSON where version 4 skips a string; no modifiers.
            Ints(version);
            // For version 4 the empty string goes out as a zero length and no characters.
            Text(version == 3 ? "{}" : "");
            Ints(0);
            Text(JsonUtility.ToJson(ScriptableObject.CreateInstance<DataStructureSourceMesh>()));
            // Each pool opens with its UMXEdMeshPool value and a record count of 3. Its records
            // follow, and PoolEnd closes the list.
            Ints((int)UMXObjectData.UMXEdMeshPool.VertexPool, 3, (int)EActivateBuffer.Default);
            for (int v = 0; v < 3; v++)
            {
                Ints(v); writer.Write(true); Ints(v, 0);
            }
            // The nine floats are three positions as x, y, z: (0,0,0), (1,0,0) and (0,0,1). The
            // test compares them with Vector3.zero, right and forward.
            foreach (float coordinate in new float[] { 0, 0, 0, 1, 0, 0, 0, 0, 1 })
                writer.Write(coordinate);
            // Edges 0-1, 1-2, 2-0, each with its neighbour around either end.
            Ints((int)UMXObjectData.UMXEdMeshPool.EdgePool, 3);
            // The tuple is taken apart per edge. For edge 0, v0 = 0, v1 = 1, v0Next = 2 and v1Next
            // = 1, and each neighbour is written twice.
            foreach (var (e, v0, v1, v0Next, v1Next) in new[] { (0, 0, 1, 2, 1), (1, 1, 2, 0, 2), (2, 2, 0, 1, 0) })
            {
                Ints(e); writer.Write(true); Ints(v0, v1, e, v0Next, v0Next, v1Next, v1Next, 0);
            }
            Ints((int)UMXObjectData.UMXEdMeshPool.LoopPool, 3);
            for (int l = 0; l < 3; l++)
            {
                // The last two values wrap with % 3. Loop 0 writes 2 and 1, and loop 2 writes 1
                // and 0, so the three loops form one ring.
                Ints(l); writer.Write(true); Ints(l, l, 0, -1, -1, l, l, (l + 2) % 3, (l + 1) % 3);
            }
            Ints((int)UMXObjectData.UMXEdMeshPool.FacePool, 1, 0); writer.Write(true); Ints(0, -1, 0, 0); writer.Write(false); Ints(0);
            Ints((int)UMXObjectData.UMXEdMeshPool.PoolEnd, 0);
            return stream.ToArray();
        }

        private void Load(int version)
        {
            var objectData = ScriptableObject.CreateInstance<UMXObjectData>();
            objectData.DataType = UMXObjectData.UMXObjectDataType.UMXModifierStackList;
            objectData.DataVersion = (UMXObjectData.UMXObjectDataVersion)version;
            objectData.DataStream = TrianglePack(version);
            // LoadObject fills the modeller from the pack, then Build(true) builds it so the
            // renderable mesh can be checked.
            UMXObjectDataSerializer.LoadObject(modeler, objectData);
            modeler.Build(true);
        }

        [Theory]
        [InlineData(3)]
        [InlineData(4)]
        public void AnOlderPackIsReadByItsVersionsLoader(int version)
        {
            Load(version);
            var edMesh = modeler.GetEdMesh();
            Assert.Equal(new[] { Vector3.zero, Vector3.right, Vector3.forward }, Positions(edMesh));
            Assert.Equal(new[] { 0, 1, 2 }, new FaceVertexIter(edMesh, 0).ToArray());
            Assert.Single(new FaceIter(edMesh));
            // Three triangle indices make exactly one triangle for the single face.
            Assert.Equal(3, modeler.GetRenderableMesh().SharedMesh.triangles.Length);
        }

        [Fact]
        public void VersionsOneAndTwoHaveNoLoaderAndLeaveTheMesh()
        {
            // Two loose vertices are made through commands first, so there is a mesh that Load(1)
            // and Load(2) must leave as it is.
            Build(new[] { Vector3.zero, Vector3.up });
            Load(1);
            Load(2);
            Assert.Equal(new[] { Vector3.zero, Vector3.up }, Positions(modeler.GetEdMesh()));
        }
    }
}
