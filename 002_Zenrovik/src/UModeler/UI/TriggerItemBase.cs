/*
 * Holds an element and a boolean IsEqual that subclasses set, raising Changed only when the value
 * actually flips. Disposal is exposed only through the explicit IDisposable implementation, which
 * calls the overridable OnDispose.
 */
using System;

namespace Zenrovik.UModeler.UI {
    /// <summary>
    /// この基本クラスからは<see cref="PropertyTrigger"/><see cref="PropertyTriggerCondition"/>のみ派生できます。
    /// <para/>
    /// <see cref="TriggerItemBase"/><see cref="FrameworkElement"/>のキャッシュで、トリガチェックではありません。
    /// 下記サブクラスを参照してください。
    /// </summary>
    public abstract class TriggerItemBase : IDisposable {
        private bool isEqual;

        /// <summary>
        /// インスタンスを初期化します。
        /// </summary>
        protected TriggerItemBase(FrameworkElement frameworkElement) {
            FrameworkElement = frameworkElement ?? throw new ArgumentNullException("frameworkElement");
        }

        /// <summary>
        /// このオブジェクトの<see cref="FrameworkElement"/>を取得します。
        /// </summary>
        public FrameworkElement FrameworkElement {
            get;
        }

        /// <summary>
        /// 対象<see cref="FrameworkElement"/>の状態を示す<see cref="bool"/>を取得・設定します。<see cref="bool"/>は等しいという意味です。state variableではありません。
        /// </summary>
        public bool IsEqual {
            get {
                return this.isEqual;
            }
            set {
                // IsEqual starts false, so setting false before any true raises nothing, and each
                // real flip raises Changed exactly once.
                if (this.isEqual != value) {
                    this.isEqual = value;

                    this.Changed?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// このインスタンスの状態が変化したときに実行されます。
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// <see cref="Changed"/>を発生させます。
        /// </summary>
        /// <param name="e">
        /// イベント データを格納している<see cref="EventArgs"/> 。
        /// </param>
        protected virtual void OnChanged(EventArgs e) {
            // Unlike the IsEqual setter, this raises Changed every time it is called.
            this.Changed?.Invoke(this, e);
        }

        /// <summary>
        /// オブジェクトのリソースの解放をします。
        /// </summary>
        protected virtual void OnDispose() {
        }

        /// <summary>
        /// Can be called only through an IDisposable reference, and each call runs OnDispose again.
        /// </summary>
        void IDisposable.Dispose() {
            OnDispose();
        }
    }
}
