/*
 * Holds a 4x4 matrix as a read-only UI property that affects rendering, and keeps a validity flag
 * in step with it. Subclasses write Value through the protected setter, which goes through the
 * private key, and every change runs the callback that recomputes IsValid.
 */
using Zenrovik.UModeler.UI.Data;
using UnityEngine;

namespace Zenrovik.UModeler.UI {
    /// <summary>
    /// 適用する<see cref="FrameworkElement"/><see cref="UIElement"/>に変換を取得または設定するための<see cref="RenderTransform"/>を提供します。
    /// <para/>
    /// <see cref="Transform"/><see cref="RenderTransform"/><see cref="FrameworkElement"/><see cref="UIElement"/>の表示だけを変化させます。
    /// 座標の変化はありません。<see cref="FrameworkElement"/><see cref="UIElement"/>の座標を変化させたい場合は<see cref="Thickness"/><see cref="Margin"/>を変更します。
    /// <see cref="Margin"/>の使用方法は下の具体的な<see cref="Transform"/><see cref="RenderTransform"/>クラスを参照してください。
    /// </summary>
    public abstract class Transform : UIElement {
        /// <summary>
        /// The property is registered read-only, so only holders of this key can set it. The
        /// identity default agrees with IsValid starting as true.
        /// </summary>
        private static readonly UIElementPropertyKey ValuePropertyKey = UIElementProperty.RegisterReadOnly<Transform, Matrix4x4>("Value", new FrameworkElementPropertySettings<Transform, Matrix4x4>(FrameworkElementPropertyFlags.Render) {
            DefaultValue = Matrix4x4.identity,
            ChangedCallback = ValuePropertyChangedCallback
        });

        /// <summary>
        /// <see cref="Transform"/><see cref="RenderTransform"/>を表す<see cref="Matrix4x4"/><see cref="UIElement"/><see cref="Binding"/>を識別します。
        /// </summary>
        public static readonly UIElementProperty ValueProperty = ValuePropertyKey.Property;

        /// <summary>
        /// インスタンスを初期化します。
        /// </summary>
        protected Transform() {
        }

        /// <summary>
        /// <see cref="Transform"/><see cref="RenderTransform"/>を表す<see cref="Matrix4x4"/>を取得します。このクラスからは<see cref="ValueProperty"/>のみ参照できます。
        /// </summary>
        public Matrix4x4 Value {
            get { return (Matrix4x4)GetValue(ValueProperty); }
            protected set { SetValue(ValuePropertyKey, value); }
        }

        /// <summary>
        /// <see cref="Matrix4x4"/>の値が有効であるかを取得します。
        /// </summary>
        public bool IsValid {
            get;
            private set;
        } = true;

        /// <summary>
        /// IsValid is false whenever any of the three diagonal entries is exactly zero. For
        /// instance, a scale of (0, 1, 1) gives m00 = 0 and so an invalid transform, while identity
        /// stays valid.
        /// </summary>
        private static void ValuePropertyChangedCallback(Transform transform, Matrix4x4 oldValue, Matrix4x4 newValue) {
            transform.IsValid = (newValue.m00 != 0.0f) && (newValue.m11 != 0.0f) && (newValue.m22 != 0.0f);
        }
    }
}
