/*
 * Lays out a headered control in two rows. The top row sizes to the Header, shown by a presenter
 * whose Source is "Header", and the bottom row takes the remaining height for the content, shown
 * by a presenter with no Source set.
 */
using Zenrovik.UModeler.UI.UnityEngineBridge;
using Zenrovik.UModeler.UI.Controls;

namespace Zenrovik.UModeler.UI.Templates
{
    /// <summary>
    /// <see cref="HeaderedContentControl"/> 의 기본 템플릿입니다.
    /// </summary>
    public sealed class HeaderedContentControlContentTemplate : ContentTemplate<HeaderedContentControl>
    {
        /// <summary>
        /// 기본 템플릿입니다.
        /// </summary>
        public static HeaderedContentControlContentTemplate Default { get; } = new HeaderedContentControlContentTemplate();

        /// <inheritdoc/>
        protected override FrameworkElement OnCreateTemplate(HeaderedContentControl templatedParent)
        {
            return new Grid()
            {
                Rows =
                {
                    GridLengthType.Auto,
                    GridLengthType.Star
                },
                Items =
                {
                    new ContentPresenter() { Source = "Header" },
                    new ContentPresenter() { [Grid.RowProperty] = 1 }
                }
            };
        }
    }
}
