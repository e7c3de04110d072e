/*
 * UMPropertyContext reads a class's [UMProperty] members into descriptors: a stored value is
 * loaded, a missing one takes the default and is stored, and later changes are committed to the
 * store in the descriptor's serialization form. A static settings class works the same way, and
 * a colour setting is stored as HTML text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;
using Xunit;
using Zenrovik.CyneZa.Runtime;
using Zenrovik.UModeler.Models;

namespace Zenrovik.Tests.Models
{
    public class PropertyContextTests
    {
        /// <summary>
        /// This in-memory store lets the test seed values before a context loads them and inspect
        /// what it commits.
        /// </summary>
        private class Store : IPropertySerializer
        {
            public readonly Dictionary<string, object> Values = new Dictionary<string, object>();

            /// <summary>
            /// A missing key returns DBNull.Value rather than null, which the tests show leads the
            /// context to use the default and store it.
            /// </summary>
            public object GetValue(string key, Type propertyType) => Values.TryGetValue(key, out object value) ? value : DBNull.Value;

            public void SetValue(string key, Type propertyType, object value) => Values[key] = value;

            public void DeleteValue(string key) => Values.Remove(key);

            /// <summary>
            /// The store reports it is writable; the tests show defaults and changes being written
            /// back to it.
            /// </summary>
            public bool CanWrite => true;
        }

        /// <summary>
        /// The group name is the first part of every built key. The Category is used for properties
        /// without their own, giving "Tests.Brush.Brush.Size".
        /// </summary>
        [UMPropertyGroup("Tests.Brush", Category = "Brush")]
        private class Brush : INotifyPropertyChanged
        {
            private readonly PropertiesObject obj;
            private int size;
            private Vector3 offset;
            private Type kind;
            private int width;

            public Brush()
            {
                obj = new PropertiesObject(this);
                obj.PropertyChanged += item => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(item));
            }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Size is not stored in any test, so it loads as 8, and 8 is written under its key.
            /// </summary>
            [UMProperty(DefaultValue = 8)]
            public int Size { get => size; set => obj.SetField(ref size, value); }

            /// <summary>
            /// The own Category replaces the group's in the key, giving "Tests.Brush.Tip.Offset". A
            /// Vector3 is stored as text such as "1, 2.5, 3".
            /// </summary>
            [UMProperty(DisplayName = "Tip Offset", Category = "Tip")]
            public Vector3 Offset { get => offset; set => obj.SetField(ref offset, value); }

            /// <summary>
            /// An explicit Key replaces the built one. The Type is stored as its
            /// AssemblyQualifiedName.
            /// </summary>
            [UMProperty(Key = "brush.kind")]
            public Type Kind { get => kind; set => obj.SetField(ref kind, value); }

            /// <summary>
            /// When neither "brush.oldWidth" nor the built key is stored, Width takes 4 and it is
            /// written under the built key, not the old one.
            /// </summary>
            [UMProperty(DefaultValue = 4, OtherKey = "brush.oldWidth")]
            public int Width { get => width; set => obj.SetField(ref width, value); }
        }

        /// <summary>
        /// There is no Category here, and the test finds Step under "Tests.Grid.Misc.Step".
        /// </summary>
        [UMPropertyGroup("Tests.Grid")]
        private static class GridSettings
        {
            /// <summary>
            /// The PropertiesObject is built over the type rather than an instance, so it serves
            /// the static properties.
            /// </summary>
            private static readonly PropertiesObject obj = new PropertiesObject(typeof(GridSettings));
            private static float step;

            static GridSettings()
            {
                // For a static class the event's sender is null, since there is no instance.
                obj.PropertyChanged += item => PropertyChanged?.Invoke(null, new PropertyChangedEventArgs(item));
            }

            public static event PropertyChangedEventHandler PropertyChanged;

            [UMProperty(DefaultValue = 0.5f)]
            public static float Step { get => step; set => obj.SetField(ref step, value); }
        }

        [Fact]
        public void DescriptorsDescribeMarkedProperties()
        {
            using (var context = new UMPropertyContext(new Brush(), new Store()))
            {
                UMPropertyDescriptor offset = context.Descriptors["Offset"];
                Assert.Equal(("Tests.Brush", "Tip Offset", "Tip", "Tests.Brush.Tip.Offset"), (context.Name, offset.DisplayName, offset.Category, offset.Key));
                // Offset's serialization type is string, matching the text stored for it.
                Assert.Equal(typeof(string), offset.SerializationType);
                Assert.Equal(("Brush", 8), (context.Descriptors["Size"].Category, context.Descriptors["Size"].DefaultValue));
            }
        }

        [Fact]
        public void ContextLoadsDefaultsAndCommitsChanges()
        {
            var store = new Store();
            // The value is seeded before the context exists, so the constructor loads it into the
            // brush.
            store.Values["Tests.Brush.Tip.Offset"] = "1, 2.5, 3";
            var brush = new Brush();
            using (new UMPropertyContext(brush, store))
            {
                Assert.Equal(new Vector3(1f, 2.5f, 3f), brush.Offset);
                Assert.Equal(8, brush.Size);
                Assert.Equal(8, store.Values["Tests.Brush.Brush.Size"]);

                // Each set is committed at once through PropertyChanged, with no explicit save.
                brush.Size = 12;
                brush.Kind = typeof(string);
                Assert.Equal(12, store.Values["Tests.Brush.Brush.Size"]);
                Assert.Equal(typeof(string).AssemblyQualifiedName, store.Values["brush.kind"]);
            }

            // After the context is disposed, changes are no longer committed, so the store still
            // holds 12.
            brush.Size = 20;
            Assert.Equal(12, store.Values["Tests.Brush.Brush.Size"]);
        }

        [Fact]
        public void PropertyWithAnOldKeyTakesItsDefaultWhenNeitherKeyIsStored()
        {
            var store = new Store();
            var brush = new Brush();
            using (new UMPropertyContext(brush, store))
            {
                Assert.Equal(4, brush.Width);
                Assert.Equal(4, store.Values["Tests.Brush.Brush.Width"]);
            }
        }

        [Fact]
        public void StaticClassContextUsesItsStaticEvent()
        {
            var store = new Store();
            using (new UMPropertyContext(typeof(GridSettings), store))
            {
                Assert.Equal(0.5f, GridSettings.Step);
                GridSettings.Step = 2f;
                // A float is stored as a float, without conversion to text.
                Assert.Equal(2f, store.Values["Tests.Grid.Misc.Step"]);
            }
        }

        [Fact]
        public void ColorSettingIsStoredAsHtmlText()
        {
            var store = new Store();
            using (var context = new UMPropertyContext(typeof(MaterialSettings), store))
            {
                string key = context.Descriptors["MaterialColor"].Key;
                // The default colour is stored as eight-digit HTML text, including alpha.
                Assert.Equal("#999999FF", store.Values[key]);

                store.Values[key] = "#0000ff";
                // Update reloads the named property from the store. Six-digit text with no alpha
                // reads back as opaque Color.blue.
                context.Update("MaterialColor");
                Assert.Equal(Color.blue, MaterialSettings.MaterialColor);
            }
        }
    }
}
