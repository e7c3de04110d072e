/*
 * PropertiesObject.SetField: a value is corrected or refused by the property's validation
 * attributes, then the validate, changing and changed methods run in that order before
 * PropertyChanged; dependent properties and methods follow their source property, and a method
 * follows the event of a source field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xunit;
using Zenrovik.UModeler.Models;

namespace Zenrovik.Tests.Models
{
    public class PropertiesObjectTests
    {
        [UMPropertyGroup("Tests.Shape", Category = "Shape")]
        private class Shape : INotifyPropertyChanged
        {
            private readonly PropertiesObject obj;
            private int sides = 3;
            private string name = "shape";
            private object tag = new object();
            private string color = "red";
            public readonly List<string> Calls = new List<string>();

            public Shape()
            {
                obj = new PropertiesObject(this);
                obj.PropertyChanged += item =>
                {
                    Calls.Add("event " + item);
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(item));
                };
            }

            public event PropertyChangedEventHandler PropertyChanged;

            [UMProperty]
            [ValidationRange(3, 12)]
            public int Sides { get => sides; set => obj.SetField(ref sides, value); }

            [ValidationString(AllowEmpty = false)]
            public string Name { get => name; set => obj.SetField(ref name, value); }

            [ValidationNotNull]
            public object Tag { get => tag; set => obj.SetField(ref tag, value); }

            public string[] Colors { get; } = { "red", "green" };

            [ValidationPropertySet(nameof(Colors))]
            public string Color { get => color; set => obj.SetField(ref color, value); }

            [DependencyProperty(nameof(Sides))]
            public int Corners => sides;

            [OnPropertyValidate(nameof(Sides))]
            private void OnSidesPropertyValidate(int value) => Calls.Add($"validate {value} (was {sides})");

            [OnPropertyChanging(nameof(Sides))]
            private void OnSidesPropertyChanging(int value) => Calls.Add($"changing {value}");

            [OnPropertyChanged(nameof(Sides))]
            private void OnSidesPropertyChanged(int value) => Calls.Add($"changed {value}");

            [DependencyProperty(nameof(Sides))]
            private void OnSidesChanged() => Calls.Add("dependency");

            [DependencySource]
            public readonly Pen Pen = new Pen();

            [DependencyEvent(nameof(Pen), "Moved")]
            private void Pen_Moved(object sender, EventArgs e) => Calls.Add("moved by " + sender);
        }

        private class Pen
        {
            public event EventHandler Moved;
            public void Move() => Moved?.Invoke(this, EventArgs.Empty);
            public override string ToString() => "pen";
        }

        [Fact]
        public void RangeCorrectsValueIntoBounds()
        {
            var shape = new Shape();
            shape.Sides = 40;
            Assert.Equal(12, shape.Sides);
            shape.Sides = 1;
            Assert.Equal(3, shape.Sides);
        }

        [Fact]
        public void RefusedValuesLeaveFieldUnchanged()
        {
            var shape = new Shape();
            Assert.Throws<ArgumentNullException>(() => shape.Tag = null);
            var empty = Assert.Throws<ArgumentException>(() => shape.Name = string.Empty);
            Assert.IsType<UMPropertyException>(empty.InnerException);
            var color = Assert.Throws<ArgumentException>(() => shape.Color = "blue");
            Assert.Equal(nameof(Shape.Color), ((UMPropertyException)color.InnerException).PropertyName);
            shape.Color = "green";
            Assert.Equal(("shape", "green"), (shape.Name, shape.Color));
            Assert.NotNull(shape.Tag);
        }

        [Fact]
        public void CallbacksRunInOrderThenDependentsFollow()
        {
            var shape = new Shape();
            shape.Sides = 5;
            Assert.Equal(new[] { "validate 5 (was 3)", "changing 3", "changed 5", "event Sides", "dependency", "event Corners" }, shape.Calls);

            shape.Calls.Clear();
            shape.Sides = 5;
            Assert.Empty(shape.Calls);

            shape.Pen.Move();
            Assert.Equal(new[] { "moved by pen" }, shape.Calls);
        }
    }
}
