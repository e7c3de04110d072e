/*
 * Draws a Slider with Unity's horizontal slider and the default skin styles, and asks layout for a
 * fixed 75×18 plus padding.
 */
using Zenrovik.UModeler.UI.Controls;
using Zenrovik.UModeler.UI.Data;
using UnityEngine;
using Rect = Zenrovik.UModeler.UI.Data.Rect;

namespace Zenrovik.UModeler.UI.RenderDatas
{
    [RenderData(typeof(Slider))]
    class SliderRenderData<T> : ControlRenderData<T> where T : Slider
    {
        private readonly T slider;

        public SliderRenderData(T slider, Application application) : base(slider, application)
        {
            this.slider = slider;
        }

        protected override Size OnMeasure(Size availableSize, GUIStyle style)
        {
            var size = new Size(75, 18);
            return size + slider.Padding;
        }

        protected override bool OnRender(Rect rect, GUIStyle style)
        {
            // The padded rect is the track. Whatever value the GUI call returns, changed or not,
            // is written back to slider.Value on every render pass.
            float value = GUI.HorizontalSlider(rect - slider.Padding, slider.Value, slider.Range.Start, slider.Range.End, GUI.skin.horizontalSlider, GUI.skin.horizontalSliderThumb);
            slider.Value = value;
            return true;
        }
    }
}
