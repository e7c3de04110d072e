/*
 * Renders a panel's background through the base class styler. The constructor applies the initial
 * Background brush, and later BackgroundProperty changes pass the new brush along, cast from the
 * event's untyped NewValue.
 */
using Zenrovik.UModeler.UI.Controls;
using Zenrovik.UModeler.UI.Data;
using UnityEngine;

namespace Zenrovik.UModeler.UI.RenderDatas {
    [RenderData(typeof(Panel))]
    internal class PanelRenderData<T> : FrameworkElementRenderData<T> where T : Panel {
        private readonly T panel;

        public PanelRenderData(T panel, Application application) : base(panel, application) {
            this.panel = panel;

            this.Styler.UpdateBackground(panel.Background);
        }

        protected override void OnPropertyChanged(UIElementPropertyChangedEventArgs e) {
            base.OnPropertyChanged(e);

            if (e.Property == Panel.BackgroundProperty) {
                this.Styler.UpdateBackground((Brush)e.NewValue);
            }
        }

        protected override bool HasStyle => true;
    }
}
