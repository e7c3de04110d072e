/*
 * Tracks the brush assigned to an element, reduces it to one colour, and calls the supplied
 * callback each time that colour is recomputed. Setting Value moves the PropertyChanged
 * subscription from the old brush to the new one, so any change on the current brush also
 * refreshes Color.
 */
using System;
using UnityEngine;
using Zenrovik.UModeler.UI.Data;
using Color = Zenrovik.UModeler.UI.Data.Color;

namespace Zenrovik.UModeler.UI.RenderDatas {
    internal class BrushRenderData {
        private readonly Action action;
        private Brush brush;
        private Color color;

        public BrushRenderData(Action action) {
            this.action = action ?? throw new ArgumentNullException(nameof(Value)); ;
        }

        public Brush Value {
            get => this.brush;
            set {
                if (this.brush != value) {
                    if (brush != null)
                        brush.PropertyChanged -= this.Brush_PropertyChanged;

                    brush = value;

                    if (brush != null)
                        brush.PropertyChanged += this.Brush_PropertyChanged;

                    // Runs on every real change, including a change to null, so Color becomes
                    // transparent and the callback still fires.
                    this.UpdateColor();
                }
            }
        }

        public Color Color {
            get => color;
        }

        private void Brush_PropertyChanged(object sender, UIElementPropertyChangedEventArgs args) {
            this.UpdateColor();
        }

        private void UpdateColor() {
            if (this.brush is SolidColorBrush solidColorBrush) {
                color = solidColorBrush.Color;
            }
            else if (this.brush is ThemeColorBrush themeColorBrush) {
                color = themeColorBrush.ThemeColor;
            }
            else {
                // Null, and any brush that is neither solid nor theme, renders as transparent.
                color = Colors.Transparent;
            }

            // The callback fires after every recompute, even when the colour has not changed.
            this.action.Invoke();
        }
    }
}
