/*
 * The modifier stack through its commands on a box: each modifier, inserted and given a setting
 * through UMXModifierPropertyCommand, changes the built Unity mesh and undoing both gives the box
 * back; an FFD follows a dragged cage point and lets go of it on undo; the stack's move, select,
 * remove and collapse undo and redo; and every modifier's settings come back from a saved data
 * pack (a radial array's rotation constraint and flip were not saved, a linear array's length
 * type not loaded).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Zenrovik.CyneZa.Runtime;
using Zenrovik.CyneZa.Runtime.Commands;

namespace Zenrovik.Tests.Commands
{
    /// <summary>
    /// Every test starts from the box that BuildBox makes in the constructor, which has 8 source
    /// vertices and corners including (0,0,0) and (1,1,1).
    /// </summary>
    public class ModifierTests : ModelerStartFixture
    {
        public ModifierTests()
        {
            BuildBox(modeler);
        }

        /// <summary>
        /// The positions that the built mesh's triangles use, as a sorted set (its vertex array
        /// keeps spare room).
        /// </summary>
        private SortedSet<(int, int, int)> BuiltVertices(CyneZaEditableMesh modeler = null)
        {
            // The modeler parameter hides the field, and null means the fixture's own modeler.
            var mesh = (modeler ?? this.modeler).GetRenderableMesh().SharedMesh;
            var vertices = mesh.vertices;
            // Only vertices reached by triangle indices are kept, and the set merges positions
            // that several triangles share.
            return new SortedSet<(int, int, int)>(mesh.triangles.Select(i => Key(vertices[i])));
        }

        private static (int, int, int) Key(Vector3 v)
        {
            // Each coordinate is scaled by 1000 and rounded to an integer, so (0.2504, 1, -0.9996)
            // becomes (250, 1000, -1000) and float noise below 0.0005 gives the same key.
            return (Mathf.RoundToInt(v.x * 1000), Mathf.RoundToInt(v.y * 1000), Mathf.RoundToInt(v.z * 1000));
        }

        private UMXModifier Insert(Type type)
        {
            Run(new InsertModifierCommand { ModifierType = type, ModifierName = type.Name });
            // The modifier is found by its exact type with Single, so a test can insert each type
            // only once.
            return modeler.Modifiers.Single(m => m.GetType() == type);
        }

        private void Set(UMXModifier modifier, string property, object value)
        {
            // PropertyType comes from the boxed value's runtime type, so the literal in the test
            // data, 3 as int or 0.25f as float, decides what type the command receives.
            Run(new UMXModifierPropertyCommand { Target = modifier, PropertyName = property, PropertyType = value.GetType(), NewValue = value });
        }

        [Theory]
        [InlineData(typeof(MirrorModifier), "Distance", 0.25f)]
        [InlineData(typeof(BendModifier), "Angle", 90f)]
        [InlineData(typeof(PushModifier), "PushSize", 0.2f)]
        [InlineData(typeof(ShellModifier), "OuterSize", 0.5f)]
        [InlineData(typeof(LinearArrayModifier), "BatchCount", 3)]
        [InlineData(typeof(RadialArrayModifier), "RotationConstraints", false)]
        public void ModifierWithItsSettingChangesTheBuiltMeshAndUndoes(Type type, string property, object value)
        {
            var box = BuiltVertices();

            Set(Insert(type), property, value);
            // The inserted modifier is the only one in the stack, so it sits at index 0.
            Assert.Equal(value, type.GetProperty(property).GetValue(modeler.Modifiers[0]));
            var modified = BuiltVertices();
            Assert.NotEqual(box, modified);
            // The source mesh stays the box.
            Assert.Equal(8, new VertexIter(modeler.GetEdMesh()).Count());

            // The first undo reverts the setting and the second reverts the insert. The two redos
            // replay them in the same order.
            Undo();
            Undo();
            Assert.Empty(modeler.Modifiers);
            Assert.Equal(box, BuiltVertices());
            Redo();
            Redo();
            Assert.Equal(modified, BuiltVertices());
        }

        [Theory]
        [InlineData(typeof(FFD2x2x2Modifier))]
        [InlineData(typeof(FFD3x3x3Modifier))]
        [InlineData(typeof(FFD4x4x4Modifier))]
        public void FfdMovesTheBoxCornerWithItsCagePoint(Type type)
        {
            var cage = ((FFDModifier)Insert(type)).CageMesh.GetEdMesh();
            int corner = new VertexIter(cage).Single(v => cage.VertexPool.GetPos(v) == Vector3.one);
            // A drag of the cage point: the command runs, then follows the handle before the tick.
            var move = new TranslateElementCommand(cage, modeler, new List<int> { corner }, new Dictionary<int, float>(), Vector3.one);
            UMXCommandService.Execute(move);
            move.UpdatePosition(Vector3.one, Quaternion.identity, Vector3.one);
            Tick();

            var built = BuiltVertices();
            Assert.Contains(Key(Vector3.one * 2), built);
            Assert.DoesNotContain(Key(Vector3.one), built);
            Assert.Contains(Key(Vector3.zero), built);
            Undo();
            Assert.Contains(Key(Vector3.one), BuiltVertices());
        }

        [Fact]
        public void FfdBendsAFlatQuad()
        {
            var quad = NewModeler("quad");
            BuildFace(quad, Vector3.zero, Vector3.right, new Vector3(1, 0, 1), Vector3.forward);
            Run(new InsertModifierCommand { ModifierType = typeof(FFD2x2x2Modifier), ModifierName = "FFD" }, quad);
            var cage = ((FFDModifier)quad.Modifiers[0]).CageMesh.GetEdMesh();
            // The cage points with z = 1 cover the quad's far edge. Raising them by one unit lifts
            // the quad's corner (1,0,1) to (1,1,1).
            var far = new VertexIter(cage).Where(v => cage.VertexPool.GetPos(v).z == 1).ToList();
            var move = new TranslateElementCommand(cage, quad, far, new Dictionary<int, float>(), new Vector3(0.5f, 0, 1));
            UMXCommandService.Execute(move);
            move.UpdatePosition(Vector3.up, Quaternion.identity, Vector3.one);
            Tick();

            Assert.Contains(Key(new Vector3(1, 1, 1)), BuiltVertices(quad));
        }

        [Fact]
        public void StackCommandsMoveSelectRemoveAndCollapseWithUndo()
        {
            var push = Insert(typeof(PushModifier));
            var array = Insert(typeof(LinearArrayModifier));
            // The second insert comes before the first, at index 0.
            Assert.Equal(new[] { array, push }, modeler.Modifiers.ToArray());

            // Moving array to index 1 puts push back at index 0.
            Run(new MoveModifierCommand { Modifier = array, NewIndex = 1 });
            Assert.Equal(new[] { push, array }, modeler.Modifiers.ToArray());
            Run(new SelectModifierCommand { NewModifier = array });
            Assert.Same(array, modeler.Modifiers.CurrentItem);
            Run(new RemoveModifierCommand { Modifier = push });
            Assert.Equal(new[] { array }, modeler.Modifiers.ToArray());
            Undo();
            Assert.Equal(new[] { push, array }, modeler.Modifiers.ToArray());
            Redo();

            // Collapsing bakes the array into the source mesh.
            var built = BuiltVertices();
            Run(new CollapseModifiersCommand { Modifier = array });
            Assert.Empty(modeler.Modifiers);
            // The collapsed array gives 16 source vertices, the box's 8 plus one copy, and the
            // built positions stay the same as before collapsing.
            Assert.Equal(16, new VertexIter(modeler.GetEdMesh()).Count());
            Assert.Equal(built, BuiltVertices());
            Undo();
            // Undoing the collapse gives back both the 8-vertex source mesh and the same array
            // instance.
            Assert.Equal(8, new VertexIter(modeler.GetEdMesh()).Count());
            Assert.Same(array, modeler.Modifiers.Single());
        }

        [Fact]
        public void InsertedModifierGoesAboveTheSelectedOneAndUndoes()
        {
            var push = Insert(typeof(PushModifier));
            var array = Insert(typeof(LinearArrayModifier));
            Run(new SelectModifierCommand { NewModifier = push });
            var bend = Insert(typeof(BendModifier));
            // With push selected, bend is placed at push's index and push moves one place down.
            Assert.Equal(new[] { array, bend, push }, modeler.Modifiers.ToArray());
            Undo();
            Assert.Equal(new[] { array, push }, modeler.Modifiers.ToArray());
        }

        [Fact]
        public void SavedDataPackGivesBackEveryModifiersSettings()
        {
            var settings = new (Type type, string property, object value)[]
            {
                (typeof(MirrorModifier), "Distance", 0.25f), (typeof(BendModifier), "Angle", 30f),
                (typeof(PushModifier), "PushSize", 0.2f), (typeof(ShellModifier), "OuterSize", 0.5f),
                (typeof(LinearArrayModifier), "LengthType", LengthType.Interval), (typeof(RadialArrayModifier), "BatchCount", 4),
                (typeof(FFD2x2x2Modifier), null, null), (typeof(FFD3x3x3Modifier), null, null), (typeof(FFD4x4x4Modifier), null, null),
            };
            foreach (var (type, property, value) in settings)
            {
                var modifier = Insert(type);
                if (property != null)
                    Set(modifier, property, value);
                // IsEnabled is set directly, not through a command, and only the mirror is turned
                // off, so the load has to bring back a disabled state as well.
                modifier.IsEnabled = type != typeof(MirrorModifier);
            }
            // Tick runs before the stack is saved, and SaveObjectModifierStack returns whether the
            // save succeeded.
            Tick();
            var saved = ScriptableObject.CreateInstance<UMXObjectData>();
            Assert.True(UMXObjectDataSerializer.SaveObjectModifierStack(modeler, saved));

            var loaded = NewModeler("loaded");
            UMXObjectDataSerializer.LoadObject(loaded, saved);
            // The loaded modeler is built before its mesh is compared with the original's.
            loaded.Build(true);

            Assert.Equal(modeler.Modifiers.Select(m => m.GetType()), loaded.Modifiers.Select(m => m.GetType()));
            foreach (var (type, property, value) in settings.Where(s => s.property != null))
            {
                var modifier = loaded.Modifiers.Single(m => m.GetType() == type);
                Assert.Equal(value, type.GetProperty(property).GetValue(modifier));
                Assert.Equal(type != typeof(MirrorModifier), modifier.IsEnabled);
            }
            // Both modelers build the same set of rounded positions, which makes this check
            // independent of vertex order and spare room.
            Assert.Equal(BuiltVertices(), BuiltVertices(loaded));
        }
    }
}
