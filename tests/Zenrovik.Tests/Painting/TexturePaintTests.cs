/*
 * Texture painting as the editor's paint tool drives it: the paint data of the modeller's current
 * material is made, put in its slot and initialised, a channel and layers are added and a stroke is
 * painted into the selected layer and read back; the layers are written as a TIFF and its header
 * and image file directories read back; and the layer and channel rules the painting rests on.
 * The brush itself is drawn on the GPU, which the plain renderer stand-in does not run, so the
 * pixels read back are the layer's transparent start.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;
using Zenrovik.CyneZa.Runtime;
using Zenrovik.Tests.CyneZa;

namespace Zenrovik.Tests.Painting
{
    public class TexturePaintTests : ModelerEditor
    {
        private const int Resolution = 4;

        private readonly TexturePaintData paint;

        public TexturePaintTests()
        {
            paint = ScriptableObject.CreateInstance<TexturePaintData>();
            modeler.PaintingDatas[modeler.PaintingDatas.CurrentIndex] = paint;
            paint.Init(modeler.SourceMesh, null, null);
            paint.SetResolution(Resolution);
            paint.AddNewChannel("Albedo", "_MainTex");
            PaintBrushSettings.Opacity = 100;
            PaintBrushSettings.SelectedChannel = "Albedo";
            PaintBrushSettings.LayerFilter = "Albedo";
        }

        private void Stroke(Vector3 position, bool combinable)
        {
            paint.DrawBrush(position, Vector3.back, 0, Vector3.one, 0.3f, BrushShape.Sphere, 1, new Vector3(0, 0, -5), Vector3.forward, false, Vector3.up, false, false, false, combinable);
        }

        private TexturePaintLayer AddSelectedLayer(int id, string name)
        {
            paint.AddLayer(TexturePaintLayer.Type.Paint, id, name, Color.white, 0, 0);
            paint.Layers.CurrentItem = paint.GetLayer(id);
            paint.TestBrush();
            return paint.GetLayer(id);
        }

        [Fact]
        public void StrokeIsPaintedIntoTheSelectedLayerAndReadBack()
        {
            var layer = AddSelectedLayer(1, "Base");
            int before = paint.HistoryPos;

            Stroke(Vector3.zero, false);
            Assert.Equal(before + 1, paint.HistoryPos);
            // A combinable stamp joins the stroke before it instead of adding a record.
            Stroke(Vector3.right, true);
            Assert.Equal(before + 1, paint.HistoryPos);

            paint.UpdateBitmapLayer();
            var read = new Texture2D(2, 2);
            Assert.True(read.LoadImage(Assert.Single(layer.Bitmaps, b => b.channel == "Albedo").bitmap_image));
            Assert.Equal(Resolution * Resolution, read.GetPixels().Length);

            paint.UpdateHistory(before);
            Assert.Equal(before, paint.HistoryPos);
        }

        [Fact]
        public void TiffHoldsOnePagePerShownLayerBottomFirst()
        {
            AddSelectedLayer(1, "Base");
            AddSelectedLayer(2, "Top");
            AddSelectedLayer(3, "Hidden").visible = false;

            var file = new MemoryStream();
            paint.EncodeTiffWithLayer("Albedo").Save(file);
            var tiff = file.ToArray();

            Assert.Equal(new byte[] { (byte)'I', (byte)'I', 42, 0 }, tiff.Take(4).ToArray());
            var names = new List<string>();
            for (uint ifd = BitConverter.ToUInt32(tiff, 4); ifd != 0;)
            {
                int count = BitConverter.ToUInt16(tiff, (int)ifd);
                var entries = Enumerable.Range(0, count).Select(i => (int)ifd + 2 + i * 12).ToDictionary(at => BitConverter.ToUInt16(tiff, at));
                Assert.Equal(entries.Keys.OrderBy(tag => tag), entries.Keys);
                uint Value(ushort tag) => BitConverter.ToUInt32(tiff, entries[tag] + 8);
                Assert.Equal((uint)Resolution, Value(256));
                Assert.Equal((uint)Resolution, Value(257));
                Assert.Equal((uint)(Resolution * Resolution * 4), Value(279));
                Assert.True(Value(273) + Value(279) <= tiff.Length);
                // The page name is held in the entry when it fits in four bytes.
                int nameLength = (int)BitConverter.ToUInt32(tiff, entries[285] + 4);
                int nameAt = nameLength <= 4 ? entries[285] + 8 : (int)Value(285);
                names.Add(Encoding.ASCII.GetString(tiff, nameAt, nameLength - 1));
                ifd = BitConverter.ToUInt32(tiff, (int)ifd + 2 + count * 12);
            }
            Assert.Equal(new[] { "Base", "Top" }, names);
        }

        [Fact]
        public void LayerRules()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => paint.AddLayer(TexturePaintLayer.Type.Paint, 0, "Zero", Color.white, 0, 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => paint.AddLayer(TexturePaintLayer.Type.Paint, 59999, "Over", Color.white, 0, 0));

            // A paint layer paints with the brush's own property; a fill layer has an active copy.
            var painted = AddSelectedLayer(1, "Painted");
            paint.AddLayer(TexturePaintLayer.Type.Fill, 2, "Fill", Color.white, 0, 0);
            Assert.Same(TexturePaintProperty.BrushProperties["Albedo"], painted.Properties["Albedo"]);
            var fill = paint.GetLayer(2).Properties["Albedo"];
            Assert.NotSame(TexturePaintProperty.DefaultProperties["Albedo"], fill);
            Assert.True(fill.IsActive);
            Assert.Throws<ArgumentException>(() => paint.GetLayer(2).Properties.Add(fill.Clone()));

            // Undo drops the added layer from the list and the tree; redo brings it back.
            int added = paint.HistoryPos;
            paint.UpdateHistory(added - 1);
            Assert.Null(paint.GetLayer(2));
            Assert.DoesNotContain(paint.RootLayer.Childs, l => l.id == 2);
            paint.UpdateHistory(added);
            Assert.Equal(TexturePaintLayer.Type.Fill, paint.GetLayer(2).type);
        }

        [Fact]
        public void UndoPutsARemovedLayerBackAndDropsACreatedMask()
        {
            paint.AddLayer(TexturePaintLayer.Type.Paint, 1, "Base", Color.white, 0, 0);
            paint.AddLayer(TexturePaintLayer.Type.Fill, 2, "Top", Color.white, 0, 0);
            int before = paint.HistoryPos;
            paint.CreateMask(2, Color.white, null, true);
            paint.RemoveLayer(1, true);

            paint.UpdateHistory(before);
            Assert.Equal(new[] { 2, 1 }, paint.RootLayer.Childs.Select(l => l.id));
            Assert.Equal(TexturePaintLayer.Type.Paint, paint.GetLayer(1).type);
            Assert.DoesNotContain(paint.GetLayer(2).Bitmaps, b => b.channel == "mask");
        }

        [Fact]
        public void MergeCopiesNoMaskTheSourceLacksAndUndoReplaysTheSource()
        {
            paint.AddLayer(TexturePaintLayer.Type.Paint, 1, "Source", Color.white, 0, 0);
            paint.AddLayer(TexturePaintLayer.Type.Paint, 2, "Merged", Color.white, 0, 1);
            paint.MergeGroup(2, 1);
            Assert.DoesNotContain(paint.GetLayer(2).Bitmaps, b => b.channel == "mask");

            // Undoing a later record on the source replays its history across the merge record.
            int merged = paint.HistoryPos;
            paint.ClearLayer(1, "Albedo", Color.red);
            paint.UpdateHistory(merged);
            Assert.Equal(merged, paint.HistoryPos);
        }

        [Fact]
        public void RectangleSelectionTakesATriangleItCutsOnEverySide()
        {
            // Clipped by the rectangle's four sides in turn, the triangle becomes a seven-sided polygon.
            var mesh = new Mesh { vertices = new Vector3[3], uv = new[] { new Vector2(1.25f, 0.75f), new Vector2(-0.75f, -0.5f), new Vector2(0.5f, 1.25f) }, triangles = new[] { 0, 1, 2 } };
            var selection = new MeshSelection(mesh, 0);

            Assert.Equal(1, selection.GatherPolygon(new Rect(0, 0, 1, 1), null)[0]);
        }

        [Fact]
        public void ChannelRules()
        {
            var layer = AddSelectedLayer(1, "Base");

            // A single-value channel writes only the alpha of its packed texture.
            var metallic = paint.AddNewChannel("Metallic", "_MetallicGlossMap");
            Assert.Equal(ChannelMask.A, metallic.channelmask);
            Assert.Equal(ChannelMask.All, paint.FindChannel("Albedo").channelmask);
            Assert.True(layer.Properties.Contains("Metallic"));

            paint.RemoveChannel("Metallic", true);
            Assert.Null(paint.FindChannel("Metallic"));
            Assert.False(layer.Properties.Contains("Metallic"));
        }
    }
}
