/*
 * Keeps a Border's background texture in step with its brushes, thickness and corner radius. The
 * constructor builds the texture once through the shared Styler, and OnPropertyChanged rebuilds it
 * whenever one of those four properties changes.
 */
using Zenrovik.UModeler.UI.Controls;
using Zenrovik.UModeler.UI.Data;
using UnityEngine;
using Rect = Zenrovik.UModeler.UI.Data.Rect;

namespace Zenrovik.UModeler.UI.RenderDatas
{
    [RenderData(typeof(Border))]
    internal class BorderRenderData<T> : FrameworkElementRenderData<T> where T : Border
    {
        private readonly T border;

        public BorderRenderData(T border, Application application) : base(border, application)
        {
            this.border = border;
            this.Styler.GenerateBackground(this.border.BorderThickness, this.border.CornerRadius, this.border.BorderBrush, this.border.Background);
        }

        protected override void OnPropertyChanged(UIElementPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == Border.BackgroundProperty ||
                e.Property == Border.BorderBrushProperty ||
                e.Property == Border.BorderThicknessProperty ||
                e.Property == Border.CornerRadiusProperty)
            {
                // Unlike ControlRenderData, the texture is regenerated at once rather than marked
                // dirty for the next render.
                this.Styler?.GenerateBackground(this.border.BorderThickness, this.border.CornerRadius, this.border.BorderBrush, this.border.Background);
            }
        }

        protected override bool HasStyle => true;
    }
}
