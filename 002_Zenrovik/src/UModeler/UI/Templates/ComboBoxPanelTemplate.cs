/*
 * Supplies a combo box's item panel: each call creates a new focusable StackPanel, matching the
 * StackPanel type given to the base constructor.
 */
using Zenrovik.UModeler.UI.UnityEngineBridge;
using Zenrovik.UModeler.UI.Controls;

namespace Zenrovik.UModeler.UI.Templates
{
    public sealed class ComboBoxPanelTemplate : PanelTemplate
    {
        public static ComboBoxPanelTemplate Default { get; } = new ComboBoxPanelTemplate();

        public ComboBoxPanelTemplate()
            : base(typeof(StackPanel))
        {
        }

        protected override Panel OnCreate(ItemsControl itemsControl)
        {
            return new StackPanel() { IsFocusable = true };
        }
    }
}
