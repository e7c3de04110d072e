/*
 * A control that holds a float Value and a RangeFloat Range as UI element properties; Range
 * defaults to a range built from 0 and 100. Each change to Value goes through the registered
 * change callback, which raises the ValueChanged routed event.
 */
using Zenrovik.UModeler.UI.Data;
using UnityEngine;

namespace Zenrovik.UModeler.UI.Controls
{
    public class Slider : Control
    {
        public static readonly UIElementProperty RangeProperty = UIElementProperty.Register<Slider, RangeFloat>(nameof(Range), new RangeFloat(0f, 100f));
        public static readonly UIElementProperty ValueProperty = UIElementProperty.Register<Slider, float>(nameof(Value), ValuePropertyChangedCallback);
        public static readonly UIElementEvent ValueChangedEvent = UIElementEvent.Register(typeof(Slider), nameof(ValueChanged));

        public RangeFloat Range { get => (RangeFloat)GetValue(RangeProperty); set => SetValue(RangeProperty, value); }
        public float Value { get => (float)GetValue(ValueProperty); set => SetValue(ValueProperty, value); }

        public event UIElementEventHandler ValueChanged { add => AddHandler(ValueChangedEvent, value); remove => RemoveHandler(ValueChangedEvent, value); }

        private static void ValuePropertyChangedCallback(Slider slider, float oldValue, float newValue)
        {
            // Raised with the shared empty arguments, so handlers read the new value from the
            // Slider itself.
            slider.InvokeEvent(ValueChangedEvent, UIElementEventArgs.Empty);
        }
    }
}
