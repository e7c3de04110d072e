/*
 * Hotspot UV as the editor drives it: the Hotspot* commands through UMXCommandService on the
 * editor's active hotspot, with undo; the modeller's automatic hotspot UVs when it takes a layout, when the layout moves and after its options
 * come back from a data pack; then the rules that pick a layout for a face (direction, axis,
 * length, the choice between layouts) and the UV overlay that drops broken layouts.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Zenrovik.CyneZa.Runtime;
using Zenrovik.Tests.CyneZa;
using Rotation = Zenrovik.CyneZa.Runtime.IHotspotFilterRule.Rotation;

namespace Zenrovik.Tests.Hotspot
{
    /// <summary>
    /// The base constructor runs first, giving each test a fresh scene and modeller. This
    /// constructor then installs a new hotspot.
    /// </summary>
    public class HotspotTests : ModelerEditor
    {
        /// <summary>
        /// This is a wall's plane: normal +z through the origin.
        /// </summary>
        private static readonly PlaneEx Side = new PlaneEx(Vector3.forward, 0f);
        // A floor's plane as the hotspot pass hands it to the rules: reversed, as its UV frame.
        private static readonly PlaneEx Top = new PlaneEx(Vector3.down, 0f);

        private readonly CyneZaHotspot hotspot;

        public HotspotTests()
        {
            hotspot = ScriptableObject.CreateInstance<CyneZaHotspot>();
            // The Hotspot* commands edit CyneZaEditableMeshEvents.ActiveHotspot, so it must be set
            // before any of them runs.
            CyneZaEditableMeshEvents.ActiveHotspot = hotspot;
        }

        /// <summary>
        /// The UV editor sets the corners of a new layout as the mouse drags (internal setters).
        /// </summary>
        private void CreateLayout(Vector2 pos0, Vector2 pos1, HotspotRule rule)
        {
            var command = new HotspotLayoutCreateCommand();
            typeof(HotspotLayoutCreateCommand).GetProperty(nameof(command.Pos0)).SetValue(command, pos0);
            typeof(HotspotLayoutCreateCommand).GetProperty(nameof(command.Pos1)).SetValue(command, pos1);
            // Both corners are in place before Run executes the command and ticks.
            Run(command);
            // A freshly created layout is the selected one (after two creations the first test
            // sees index 1), so the rule update lands on it.
            if (rule != null)
                Run(new HotspotRuleUpdateCommand { UpdateRule = rule });
        }

        private static HotspotLayout Layout(HotspotRule rule)
        {
            var layout = new HotspotLayout();
            // Every test layout is 0.5 wide and 0.25 tall. The length rule test relies on this
            // wide shape.
            layout.SetRectangle(Vector2.zero, new Vector2(0.5f, 0.25f));
            if (rule != null)
                layout.limitRules.Add(rule);
            return layout;
        }

        private static bool Optimal(HotspotLayout layout, PlaneEx plane, Vector2 faceSize, float magnification, out Rotation rotation, out float priority)
        {
            priority = 0f;
            // The vertex, UV and index arrays are empty, so only the face box, plane and
            // magnification feed the choice. Priority starts at 0 because GetOptimal accumulates
            // into it by ref.
            return layout.GetOptimal(new AABB(Vector3.zero, faceSize), new Vector3[0], new Vector2[0], new int[0], plane, magnification, out rotation, ref priority);
        }

        [Fact]
        public void LayoutCommandsEditTheActiveHotspotAndUndoRestoresIt()
        {
            CreateLayout(Vector2.zero, new Vector2(0.5f, 0.25f), null);
            CreateLayout(new Vector2(1f, 1f), new Vector2(0.5f, 0f), null);
            Assert.Equal(1, hotspot.SelectedHotspotLayout);
            // The second drag runs from (1,1) to (0.5,0), yet Min is (0.5,0,0): the rectangle's
            // corners are ordered per component.
            Assert.Equal(new Vector3(0.5f, 0f, 0f), hotspot.FindHotspotByIndex(1).GetRectangle().Min);

            Run(new HotspotLayoutSelectCommand { NewSelectedHotspotIndexing = 0 });
            Run(new HotspotRuleUpdateCommand { UpdateRule = new HotspotAxisRule { AxisType = HotspotAxisRule.HotspotAxis.SideOnly } });
            Run(new HotspotDefaultMagnificationCommand { NewMagnification = 2f });
            Run(new HotspotLayoutDeleteCommand());
            // Deleting the selected layout 0 leaves only layout 1 and clears the selection to -1.
            Assert.Equal(new[] { 1 }, hotspot.hotspotLayouts.Select(l => l.LayoutIndex));
            Assert.Equal(-1, hotspot.SelectedHotspotLayout);
            Assert.Equal(2f, hotspot.DefaultMagnification);

            // The first Undo reverses the delete, the last command. It brings back layout 0, its
            // selection and its SideOnly rule. The second Undo reverses the magnification change.
            Undo();
            Assert.Equal(0, hotspot.SelectedHotspotLayout);
            Assert.Equal(HotspotAxisRule.HotspotAxis.SideOnly, hotspot.FindHotspotByIndex(0).GetRule<HotspotAxisRule>().AxisType);
            Undo();
            Assert.Equal(1f, hotspot.DefaultMagnification);
        }

        [Fact]
        public void DraggedLayoutGoesBackOnUndoAndMovesAgainOnRedo()
        {
            CreateLayout(Vector2.zero, new Vector2(0.5f, 0.25f), null);
            var translate = new HotspotLayoutTranslateCommand();
            // The command must be run before the drag, because the drag edits the layout it hands
            // out from GetModifyHotspotLayout.
            Run(translate);
            // The UV editor's drag moves the layout and has the command record it.
            translate.GetModifyHotspotLayout().MoveDelta(new Vector2(0.25f, 0.5f));
            // UpdateHotspotData records the moved rectangle in the command. Without it, undo and
            // redo would have no move to replay.
            translate.UpdateHotspotData();

            Undo();
            Assert.Equal(Vector3.zero, hotspot.FindHotspotByIndex(0).GetRectangle().Min);
            ((ICommand)translate).IsUndo = false;
            // Clearing the mark on the command itself redoes it on this tick. The layout's Min
            // goes back to the dragged (0.25,0.5).
            Tick();
            Assert.Equal(new Vector3(0.25f, 0.5f, 0f), hotspot.FindHotspotByIndex(0).GetRectangle().Min);
        }

        [Fact]
        public void LoadedModellerMapsItsFacesIntoTheMatchingLayout()
        {
            // The top/bottom layout covers (0,0)–(0.25,0.25) and the side layout covers
            // (0.5,0.5)–(1,1). A wall can only end up in the second one.
            CreateLayout(Vector2.zero, new Vector2(0.25f, 0.25f), new HotspotAxisRule { AxisType = HotspotAxisRule.HotspotAxis.TopBottom, LimitAngle = 1f });
            CreateLayout(new Vector2(0.5f, 0.5f), Vector2.one, new HotspotAxisRule { AxisType = HotspotAxisRule.HotspotAxis.SideOnly, LimitAngle = 1f });
            modeler.localOptions.AutoHotspotChannel = 1;
            // The channel and the hotspot are set on the modeller's options, so they are written
            // into the pack.
            modeler.HotspotObject = hotspot;
            var saved = ScriptableObject.CreateInstance<UMXObjectData>();
            Assert.True(UMXObjectDataSerializer.SaveObjectModifierStack(modeler, saved));
            // A fresh modeller is used, so its layout choice can only come from the loaded
            // options.
            var loaded = CyneZaEditableMeshUtility.Create(null);
            UMXObjectDataSerializer.LoadObject(loaded, saved);
            Tick();

            // A wall: its UVs fill the side layout's rectangle.
            foreach (var corner in new[] { new Vector3(0, 0, 0), new Vector3(0, 2, 0), new Vector3(1, 2, 0), new Vector3(1, 0, 0) })
            {
                var vertex = new CreateVertexCommand(corner) { ModelerMesh = loaded };
                // The vertices are executed straight on the loaded modeller rather than through
                // Run, so no tick runs between them. The single Tick after the face builds the
                // mesh.
                UMXCommandService.Execute(vertex);
            }
            UMXCommandService.Execute(new CreateFaceCommand(new List<int> { 0, 1, 2, 3 }) { ModelerMesh = loaded });
            Tick();

            var uvs = loaded.GetRenderableMesh().SharedMesh.uv;
            // The wall is 1 wide and 2 tall in the z = 0 plane. Its UVs still span exactly
            // (0.5,0.5)–(1,1), filling the side layout.
            Assert.Equal(new Vector2(0.5f, 0.5f), new Vector2(uvs.Min(uv => uv.x), uvs.Min(uv => uv.y)));
            Assert.Equal(Vector2.one, new Vector2(uvs.Max(uv => uv.x), uvs.Max(uv => uv.y)));
        }

        [Fact]
        public void ModellerRebuildsItsHotspotUVsWhenItTakesTheLayoutAndWhenTheLayoutMoves()
        {
            CreateLayout(Vector2.zero, new Vector2(0.5f, 0.5f), null);
            // The layout (0,0)–(0.5,0.5) has no rule. The quad is a unit wall in z = 0.
            Build(new[] { new Vector3(0, 0, 0), new Vector3(0, 1, 0), new Vector3(1, 1, 0), new Vector3(1, 0, 0) }, new[] { 0, 1, 2, 3 });
            // The inspector picks the layout for channel 0.
            modeler.localOptions.AutoHotspotChannel = 1;
            modeler.HotspotObject = hotspot;
            modeler.GetEdMesh().autoHotspotUVChannel = 1;
            // The channel and hotspot are set on the modeller and also on its EdMesh. The
            // following Tick rebuilds the UVs, and their maximum is the layout's max corner.
            modeler.GetEdMesh().autoHotspot = hotspot;
            Tick();
            Assert.Equal(new Vector2(0.5f, 0.5f), BuiltUVs().Max);

            var translate = Run(new HotspotLayoutTranslateCommand());
            translate.GetModifyHotspotLayout().MoveDelta(new Vector2(0.25f, 0.25f));
            translate.UpdateHotspotData();
            Tick();
            // Moving the layout by (0.25,0.25) shifts the UV maximum from (0.5,0.5) to (0.75,0.75)
            // with no other change to the modeller.
            Assert.Equal(new Vector2(0.75f, 0.75f), BuiltUVs().Max);
        }

        [Fact]
        public void AutomaticPassPutsAFloorFacingUpIntoTheTopLayout()
        {
            CreateLayout(Vector2.zero, new Vector2(0.5f, 0.5f), new HotspotAxisRule { AxisType = HotspotAxisRule.HotspotAxis.TopOnly, LimitAngle = 1f });
            CreateLayout(new Vector2(0.5f, 0.5f), Vector2.one, new HotspotAxisRule { AxisType = HotspotAxisRule.HotspotAxis.BottomOnly, LimitAngle = 1f });
            // This floor lies in y = 0, wound 0,3,2,1. The assert below confirms that its built
            // normal is +y.
            Build(new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 0, 1), new Vector3(0, 0, 1) }, new[] { 0, 3, 2, 1 });
            modeler.localOptions.AutoHotspotChannel = 1;
            modeler.HotspotObject = hotspot;
            modeler.GetEdMesh().autoHotspotUVChannel = 1;
            modeler.GetEdMesh().autoHotspot = hotspot;
            Tick();
            Assert.Equal(Vector3.up, modeler.GetRenderableMesh().SharedMesh.normals[0]);
            // The UVs cover exactly the TopOnly layout (0,0)–(0.5,0.5), not the BottomOnly one.
            Assert.Equal((Vector2.zero, new Vector2(0.5f, 0.5f)), BuiltUVs());
        }

        private (Vector2 Min, Vector2 Max) BuiltUVs()
        {
            var uvs = modeler.GetRenderableMesh().SharedMesh.uv;
            // These are the per-component minimum and maximum of the built UVs. Min and Max throw
            // on an empty uv array, so the mesh must already be built.
            return (new Vector2(uvs.Min(uv => uv.x), uvs.Min(uv => uv.y)), new Vector2(uvs.Max(uv => uv.x), uvs.Max(uv => uv.y)));
        }

        [Fact]
        public void DirectionRuleAllowsOnlyTheFlaggedTurnsOfTheFace()
        {
            // On the plane of normal +z (a wall facing -z, as the pass hands it) right is +x: +Y keeps the layout up, +X turns it left.
            Assert.True(Optimal(Layout(new HotspotUVDirectRule { YPlus = true, XPlus = true }), Side, Vector2.one, 0f, out var rotation, out var priority));
            Assert.Equal(Rotation.Up | Rotation.Left, rotation);
            // A match scores priority 1.
            Assert.Equal(1f, priority);

            // +Z lies along the wall's normal: no turn fits, so the layout is not a match.
            Assert.False(Optimal(Layout(new HotspotUVDirectRule { ZPlus = true }), Side, Vector2.one, 1f, out rotation, out priority));
            // On failure, rotation is reset to None and priority stays 0.
            Assert.Equal(Rotation.None, rotation);
            Assert.Equal(0f, priority);
        }

        [Fact]
        public void AxisRuleMatchesWithinItsLimitAngleElseScoresHowCloseItCame()
        {
            // Top's down normal is what a floor hands the rules, so TopOnly matches with priority
            // 1.
            Assert.True(Optimal(Layout(new HotspotAxisRule { AxisType = HotspotAxisRule.HotspotAxis.TopOnly, LimitAngle = 1f }), Top, Vector2.one, 0f, out _, out var priority));
            Assert.Equal(1f, priority);

            Assert.False(Optimal(Layout(new HotspotAxisRule { AxisType = HotspotAxisRule.HotspotAxis.TopOnly, LimitAngle = 1f }), Side, Vector2.one, 0f, out _, out priority));
            // Side's normal is 90 degrees from Top's, outside the 1-degree limit. It scores 0.5,
            // checked to four decimals.
            Assert.Equal(0.5f, priority, 4);
        }

        [Fact]
        public void LengthRuleTurnsTheLayoutToTheFacesLongSideButNeverMatches()
        {
            // The layout is wide (0.5 x 0.25): a tall face fits it turned by 90 or 270 degrees.
            var lengthRule = new HotspotLengthRule();
            var layout = Layout(lengthRule);
            // InitRule binds the rule to the hotspot and the layout before GetOptimal uses it.
            lengthRule.InitRule(hotspot, layout);
            // The face is 0.25 wide and 0.5 tall, the layout turned on its side.
            Assert.False(Optimal(layout, Side, new Vector2(0.25f, 0.5f), 1f, out var rotation, out var priority));
            Assert.Equal(Rotation.Degree_90 | Rotation.Degree_270, rotation);
            Assert.True(priority > 1f);

            // Without rules the default size of the layout at the magnification decides the turn.
            Assert.False(Optimal(Layout(null), Side, new Vector2(0.5f, 0.25f), 1f, out rotation, out _));
            Assert.Equal(Rotation.Degree_0 | Rotation.Degree_180, rotation);
            Assert.False(Optimal(Layout(null), Side, new Vector2(0.25f, 0.5f), 0f, out rotation, out _));
            // At magnification 0 the size gives no preference, and every rotation is allowed.
            Assert.Equal(Rotation.All, rotation);
        }

        [Fact]
        public void ChoiceTakesAMatchingLayoutElseTheHighestPriority()
        {
            var planeUV = new List<Vector2>();
            var planePos = new List<Vector3>();
            var outline = new Dictionary<int, int>();
            var face = new AABB(Vector3.zero, Vector3.one);
            // With no layouts nothing is chosen, and rotation comes back as All.
            Assert.Null(hotspot.GetOptimalHotspotData(face, planeUV, planePos, outline, Top, out var rotation));
            Assert.Equal(Rotation.All, rotation);

            var bottom = Layout(new HotspotAxisRule { AxisType = HotspotAxisRule.HotspotAxis.BottomOnly, LimitAngle = 1f });
            var side = Layout(new HotspotAxisRule { AxisType = HotspotAxisRule.HotspotAxis.SideOnly, LimitAngle = 1f });
            var top = Layout(new HotspotAxisRule { AxisType = HotspotAxisRule.HotspotAxis.TopOnly, LimitAngle = 1f });
            hotspot.hotspotLayouts.AddRange(new[] { bottom, side });
            // Neither bottom nor side matches the floor plane, so the higher-priority side layout
            // is chosen over bottom.
            Assert.Same(side, hotspot.GetOptimalHotspotData(face, planeUV, planePos, outline, Top, out _));
            hotspot.hotspotLayouts.Add(top);
            // Once top is added it matches, and it wins even though it comes last in the list.
            Assert.Same(top, hotspot.GetOptimalHotspotData(face, planeUV, planePos, outline, Top, out _));
        }

        [Fact]
        public void OverlayDrawsOneQuadALayoutAndDropsBrokenLayouts()
        {
            hotspot.hotspotLayouts.Add(Layout(null));
            var broken = Layout(null);
            // Removing index 3 leaves the layout with one UV corner short of a quad.
            broken.hotspotUVs.RemoveAt(3);
            hotspot.hotspotLayouts.Add(broken);

            var overlay = new CyneZaHotspotMesh();
            overlay.Build(hotspot);

            // Build removes the broken layout from the hotspot's own list, not only from the
            // drawing.
            Assert.Single(hotspot.hotspotLayouts);
            // Six triangle indices are one quad as two triangles, for the one layout that remains.
            Assert.Equal(6, overlay.EditorMeshes.GetEditorMesh(EditorMeshes.EditorMeshIndex.UVFace).editorMesh.triangles.Length);
        }
    }
}
