/*
 * Carries the single float time value passed when the application raises its Updated event; the
 * value is fixed at construction and read-only afterwards.
 */
using System;

namespace Zenrovik.UModeler.UI {
    /// <summary>
    /// <seealso cref="Application"/>のイベント <see cref="Application.Updated"/> にのみ使用します。
    /// </summary>
    public sealed class ApplicationUpdateEventArgs : EventArgs {
        /// <summary>
        /// インスタンスを初期化します。
        /// </summary>
        public ApplicationUpdateEventArgs(float deltaTime) {
            DeltaTime = deltaTime;
        }

        /// <summary>
        /// Update()を呼んだ時の時間を取得します。
        /// </summary>
        public float DeltaTime {
            get;
        }
    }
}
