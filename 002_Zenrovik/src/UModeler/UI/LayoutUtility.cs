/*
 * Computes where an element is placed and how big it asks to be, as static helpers over Rect, Size
 * and Thickness. Arrange is pure arithmetic: it grows a box by the margin, places that box inside
 * an available rectangle according to the two alignments, and takes the margin off again. The
 * MeasureSize and ArrangeSize extensions wrap an element's own Measure and Arrange calls and take
 * padding off the space handed in. When measuring, they then add the padding and the element's
 * margin back onto the result. The single-argument overloads pass Thickness.Empty as the padding.
 */
using Zenrovik.UModeler.UI.Data;

namespace Zenrovik.UModeler.UI {
    /// <summary>
    /// このクラスは他のクラスからレイアウトに関するメソッドの呼び出しを行います。
    /// </summary>
    public static class LayoutUtility {

        /// <summary>
        /// <paramref name="actualSize"/><see cref="Data.Size"/>と<paramref name="availableRect"/><see cref="Data.Rect"/>と<paramref name="margin"/><see cref="Data.Thickness"/>と<paramref name="verticalAlignment"/>と<paramref name="horizontalAlignment"/>から<see cref="Data.Rect"/>を計算します。
        /// </summary>
        /// <param name="availableRect">
        /// 指定された<paramref name="actualSize"/><see cref="Data.Size"/>を配置できる領域を示す<see cref="Data.Rect"/>。
        /// </param>
        /// <param name="actualSize">
        /// 実際のサイズを示す<see cref="Data.Size"/>。
        /// </param>
        /// <param name="margin">
        /// 指定された<paramref name="actualSize"/><see cref="Data.Size"/>に指定される空白の量を示す<see cref="Data.Thickness"/>。
        /// </param>
        /// <param name="verticalAlignment">
        /// 指定された<paramref name="actualSize"/><see cref="Data.Size"/>に適用される垂直方向の配置特性を示す<see cref="VerticalAlignment"/>。
        /// </param>
        /// <param name="horizontalAlignment">
        /// 指定された<paramref name="actualSize"/><see cref="Data.Size"/>に適用される水平方向の配置特性を示す<see cref="HorizontalAlignment"/>。
        /// </param>
        /// <returns>
        /// 配置する<see cref="Data.Size"/>の<paramref name="margin"/><see cref="Data.Thickness"/>によって指定される空白と、<paramref name="verticalAlignment"/><see cref="VerticalAlignment"/>と<paramref name="horizontalAlignment"/><see cref="HorizontalAlignment"/>に従う配置から決定された配置後の<see cref="Data.Rect"/>。
        /// </returns>
        public static Rect Arrange(Rect availableRect, Size actualSize, Thickness margin, HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment) {
            // The alignment below positions rect as it stands after the margin is added, so the
            // Width and Height it uses are those of the sum, not of actualSize alone. The
            // subtraction at the end removes the same margin once X and Y are fixed.
            var rect = new Rect(Point.Empty, actualSize) + margin;

            // Any horizontal value other than Left or Right falls through to the centring branch.
            if (horizontalAlignment == HorizontalAlignment.Left) {
                rect.X = availableRect.X;

            } else if (horizontalAlignment == HorizontalAlignment.Right) {
                // Right edge flush: with availableRect X 0 and Width 100 and a box 40 wide, X
                // becomes 100 - 40 = 60.
                rect.X = availableRect.Right - rect.Width;

            } else {
                // Centres by halving the slack: for X 0, Width 100 and a box 40 wide, X = 0 + 60 *
                // 0.5 = 30. A box wider than the space gives negative slack and overhangs both
                // sides equally; a box 140 wide gives X = -20.
                rect.X = availableRect.Left + (availableRect.Width - rect.Width) * 0.5f;
            }

            if (verticalAlignment == VerticalAlignment.Top) {
                rect.Y = availableRect.Y;

            } else if (verticalAlignment == VerticalAlignment.Bottom) {
                rect.Y = availableRect.Bottom - rect.Height;

            } else {
                // Same centring rule vertically; any vertical value other than Top or Bottom ends
                // here.
                rect.Y = availableRect.Top + (availableRect.Height - rect.Height) * 0.5f;
            }

            // Subtracting the margin that was added at the start gives the rectangle that is
            // returned for the element itself.
            return rect - margin;
        }

        /// <summary>
        /// <paramref name="frameworkElement"/><see cref="FrameworkElement"/>と<paramref name="availableSize"/><see cref="Data.Size"/>から要求<see cref="Data.Size"/>を計算します。
        /// </summary>
        /// <param name="frameworkElement">
        /// サイズの測定を行う<see cref="FrameworkElement"/>。
        /// </param>
        /// <param name="availableSize">
        /// 使用できる<see cref="Data.Size"/>。
        /// </param>
        /// <returns>
        /// <paramref name="frameworkElement"/><see cref="FrameworkElement"/>が要求する<see cref="Data.Size"/>。
        /// </returns>
        internal static Size MeasureSize(this FrameworkElement frameworkElement, Size availableSize) {
            return MeasureSize(frameworkElement, availableSize, Thickness.Empty);
        }

        /// <summary>
        /// <paramref name="frameworkElement"/><see cref="FrameworkElement"/>と<paramref name="availableSize"/><see cref="Data.Size"/>と<paramref name="padding"/><see cref="Data.Thickness"/>から要求<see cref="Data.Size"/>を計算します。
        /// </summary>
        /// <param name="frameworkElement">
        /// サイズの測定を行う<see cref="FrameworkElement"/>。
        /// </param>
        /// <param name="availableSize">
        /// 使用できる<see cref="Data.Size"/>。
        /// </param>
        /// <param name="padding">
        /// 内領域の描送りに適用される<see cref="Data.Size"/>を示す<see cref="Data.Thickness"/>。
        /// </param>
        /// <returns>
        /// <paramref name="frameworkElement"/><see cref="FrameworkElement"/>が要求する<see cref="Data.Size"/>。
        /// </returns>
        internal static Size MeasureSize(this FrameworkElement frameworkElement, Size availableSize, Thickness padding) {
            // Padding is taken off before measuring, so the element only sees the inner space.
            // DesiredSize is read after this call, so the two lines must stay in this order.
            frameworkElement.Measure(availableSize - padding);

            // The result adds Margin and the same padding back onto DesiredSize, giving the outer
            // size the caller receives.
            return frameworkElement.DesiredSize + frameworkElement.Margin + padding;
        }

        /// <summary>
        /// <paramref name="frameworkElement"/><see cref="FrameworkElement"/>と<paramref name="availableSize"/><see cref="Data.Size"/>から実<see cref="Data.Size"/>を計算します。
        /// </summary>
        /// <param name="frameworkElement">
        /// サイズの測定を行う<see cref="FrameworkElement"/>。
        /// </param>
        /// <param name="availableSize">
        /// <paramref name="frameworkElement"/><see cref="FrameworkElement"/>の領域を配置するために使用できる<see cref="Data.Size"/>。
        /// </param>
        /// <returns>
        /// <paramref name="frameworkElement"/><see cref="FrameworkElement"/>を配置するために実際に使用された<see cref="Data.Size"/>。
        /// </returns>
        internal static Size ArrangeSize(this FrameworkElement frameworkElement, Size availableSize) {
            return ArrangeSize(frameworkElement, availableSize, Thickness.Empty);
        }

        /// <summary>
        /// <paramref name="frameworkElement"/><see cref="FrameworkElement"/>と<paramref name="availableSize"/><see cref="Data.Size"/>と<paramref name="padding"/><see cref="Data.Thickness"/>から実<see cref="Data.Size"/>を計算します。
        /// </summary>
        /// <param name="frameworkElement">
        /// サイズの測定を行う<see cref="FrameworkElement"/>。
        /// </param>
        /// <param name="availableSize">
        /// <paramref name="frameworkElement"/><see cref="FrameworkElement"/>の領域を配置するために使用できる<see cref="Data.Size"/>。
        /// </param>
        /// <param name="padding">
        /// 内領域の描送りに適用される<see cref="Data.Size"/>を示す<see cref="Data.Thickness"/>。
        /// </param>
        /// <returns>
        /// <paramref name="frameworkElement"/><see cref="FrameworkElement"/>を配置するために実際に使用された<see cref="Data.Size"/>。
        /// </returns>
        internal static Size ArrangeSize(this FrameworkElement frameworkElement, Size availableSize, Thickness padding) {
            // The element is arranged at the origin inside availableSize minus padding. Its own
            // size plays no part in the return value, which is always availableSize unchanged.
            frameworkElement.Arrange(new Rect(Point.Empty, availableSize) - padding);

            return availableSize;
        }
    }
}
