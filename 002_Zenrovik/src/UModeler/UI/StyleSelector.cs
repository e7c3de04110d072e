/*
 * Defines the extension point for choosing a Style for each element and item: subclasses implement
 * OnSelect, and framework code calls the internal Select, which forwards to it unchanged.
 */

namespace Zenrovik.UModeler.UI {
    /// <summary>
    /// 上書き方法を実装して、より複雑な<see cref="Style"/>選択ロジックを提供できます。
    /// </summary>
    public abstract class StyleSelector {
        /// <summary>
        /// <see cref="FrameworkElement"/>と指定された<paramref name="item"/>オブジェクトに従って<see cref="Style"/>を選択します。
        /// <para/>
        /// 各<see cref="FrameworkElement"/>インスタンスに対して、<paramref name="item"/>オブジェクトの選択は一度だけ行われます。
        /// <see cref="ListBox"/><see cref="ItemsControl"/>が<see cref="ItemsPanel"/>を<see cref="VirtualizingPanel"/>で変更したときに<paramref name="item"/>が再利用された場合は、続けて<see cref="OnSelect"/>を呼ぶことがあります。<paramref name="item"/>オブジェクトが<see cref="INotificationObject"/>であった場合には<see cref="OnSelect"/>は通知による更新のたびに呼ばれます。
        /// </summary>
        /// <param name="frameworkElement">
        /// <see cref="Style"/>の適用先である<see cref="FrameworkElement"/>。
        /// </param>
        /// <param name="item">
        /// <see cref="StyleSelector"/>が<see cref="Style"/>を選択するように要求している内容の<see cref="object"/>。
        /// </param>
        /// <returns>
        /// <paramref name="frameworkElement"/><see cref="FrameworkElement"/>に適用する<see cref="Style"/>。
        /// </returns>
        protected abstract Style OnSelect(FrameworkElement frameworkElement, object item);

        /// <summary>
        /// The internal entry point adds no caching or null handling, so whatever OnSelect returns,
        /// including null, reaches the caller.
        /// </summary>
        internal Style Select(FrameworkElement frameworkElement, object item) {
            return OnSelect(frameworkElement, item);
        }
    }
}
