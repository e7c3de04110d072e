/*
 * Builds the visual for a system button: a 16 by 16 image whose picture and tooltip are bound,
 * through the templated parent, to that button's ImageSource and Tooltip, so one shared Default
 * instance serves every button.
 */
using Zenrovik.UModeler.UI.UnityEngineBridge;
using Zenrovik.UModeler.UI.Controls;
using Zenrovik.UModeler.UI.Data;
using Zenrovik.UModeler.UI.Runtimes.Controls;

namespace Zenrovik.UModeler.UI.Runtimes.Templates
{
    internal class SystemButtonContentTemplate : ContentTemplate<SystemButton>
    {
        public static SystemButtonContentTemplate Default { get; } = new SystemButtonContentTemplate();

        protected override FrameworkElement OnCreateTemplate(SystemButton templatedParent)
        {
            return new Image()
            {
                Width = 16f,
                Height = 16f,
                [Image.ImageSourceProperty] = new Binding("ImageSource") { SourceType = SourceType.TemplatedParent },
                [TooltipUtility.TooltipProperty] = new Binding("Tooltip") { SourceType = SourceType.TemplatedParent }
            };
        }
    }
}
