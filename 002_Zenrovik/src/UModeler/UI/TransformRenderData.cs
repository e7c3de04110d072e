/*
 * Watches a Transform on behalf of an element and calls the supplied action whenever the transform
 * is swapped or its Value property changes. Matrix reads the current value when it is asked for.
 */
using System;
using UnityEngine;

namespace Zenrovik.UModeler.UI {
    internal class TransformRenderData {
        private readonly FrameworkElement frameworkElement;
        private readonly Action action;

        private Transform transform;
        private Matrix4x4 matrix = Matrix4x4.identity;

        public TransformRenderData(FrameworkElement frameworkElement, Action action) {
            this.frameworkElement = frameworkElement ?? throw new ArgumentNullException("frameworkElement");
            this.action = action ?? throw new ArgumentNullException("Transform");
        }

        public Transform Transform {
            get {
                return this.transform;
            }
            // Moves the PropertyChanged subscription from the old transform to the new one and
            // then calls the action. Assigning the same instance again does nothing.
            set {
                if (this.transform != value) {
                    if (this.transform != null) {
                        this.transform.PropertyChanged -= Transform_PropertyChanged;
                    }

                    this.transform = value;

                    if (this.transform != null) {
                        this.transform.PropertyChanged += Transform_PropertyChanged;
                    }

                    UpdateMatrix();
                }
            }
        }
        public Matrix4x4 Matrix {
            get {
                // Reads Value fresh on every access and stores it in the field; a null transform
                // yields identity.
                var trans = this.transform;

                if (trans != null) {
                    matrix = trans.Value;
                } else {
                    matrix = Matrix4x4.identity;
                }

                return this.matrix;
            }
        }

        private void Transform_PropertyChanged(object sender, UIElementPropertyChangedEventArgs e) {
            if (e.Property == Transform.ValueProperty) {
                UpdateMatrix();
            }
        }
        private void UpdateMatrix() {
            action();
        }
    }
}
