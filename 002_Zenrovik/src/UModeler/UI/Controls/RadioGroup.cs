/*
 * Shows the items of a selector as toggle buttons, of which at most one is checked. The selected
 * item follows whichever toggle the user checks. Selection changes only mark the group dirty, and
 * the check states are brought in line with SelectedItem at the next pre-render. The Checked and
 * Unchecked handlers are detached around every programmatic IsChecked change, so these changes do
 * not loop back into selection.
 */
using System;
using System.Linq;
using Zenrovik.UModeler.UI.Controls.Extensions;

namespace Zenrovik.UModeler.UI.Controls
{
    public class RadioGroup : Selector
    {
        /// <summary>
        /// Any number of selection changes before a pre-render lead to a single sync.
        /// </summary>
        protected override void OnPreRender()
        {
            base.OnPreRender();
            if (isDirty) {
                SyncIsChecked();
                isDirty = false;
            }
        }

        protected override void OnSelectionChanged(UIElementEventArgs e)
        {
            isDirty = true;
            base.OnSelectionChanged(e);
        }

        /// <summary>
        /// A container template is tried first. The fallback is a ToggleButton whose Content is the
        /// item itself.
        /// </summary>
        protected override FrameworkElement OnCreateContainer(object item)
        {
            var container = this.ContainerTemplate?.CreateContainer(this, item);
            if (container == null) {
                container = new ToggleButton();
                container[ContentControl.ContentProperty] = item;
            }
            return container;
        }

        /// <summary>
        /// Only ToggleButton containers take part in checking and selection. Other containers from
        /// a template are ignored by the handlers and by SyncIsChecked.
        /// </summary>
        protected override void OnInitializeContainer(FrameworkElement container, object item)
        {
            base.OnInitializeContainer(container, item);

            var toggle = container as ToggleButton;
            if (toggle != null) {
                toggle.Checked += Toggle_Checked;
                toggle.Unchecked += Toggle_Unchecked;
            }
        }

        /// <summary>
        /// Handlers are detached before the base release, mirroring OnInitializeContainer, which
        /// attaches them after the base setup.
        /// </summary>
        protected override void OnReleaseContainer(FrameworkElement container, object item)
        {
            var toggle = container as ToggleButton;
            if (toggle != null) {
                toggle.Checked -= Toggle_Checked;
                toggle.Unchecked -= Toggle_Unchecked;
            }

            base.OnReleaseContainer(container, item);
        }

        private void Toggle_Checked(object sender, EventArgs e)
        {
            var toggle = sender as ToggleButton;

            if (toggle != null) {
                // The previous selection's toggle is unchecked with its Unchecked handler
                // detached, or Toggle_Unchecked would clear SelectedItem in the middle of this
                // switch.
                if (SelectedItem != null) {
                    // 現在の選択要素を特定する
                    var element = GetContainerByItem(SelectedItem) as ToggleButton;
                    if (element != null) {
                        element.Unchecked -= Toggle_Unchecked;
                        element.IsChecked = false;
                        element.Unchecked += Toggle_Unchecked;
                    }
                }
                // The checked toggle's DataContext becomes SelectedItem, so selection is tracked
                // by DataContext rather than by the toggle.
                SetFinalValue(SelectedItemProperty, (sender as ToggleButton).DataContext);
                OnSelectionChanged(UIElementEventArgs.Empty);
            }
        }

        /// <summary>
        /// Unchecking a toggle clears the selection only when that toggle's DataContext is the
        /// current SelectedItem. Other uncheck events leave it alone.
        /// </summary>
        private void Toggle_Unchecked(object sender, EventArgs e)
        {
            var toggle = sender as ToggleButton;
            if (toggle != null && this.SelectedItem == toggle.DataContext) {
                SetFinalValue(SelectedItemProperty, null);
                OnSelectionChanged(UIElementEventArgs.Empty);
            }
        }

        private void SyncIsChecked()
        {
            // A lazy query, run again by each of the three loops below, so GetContainerByItem is
            // called once per item per loop.
            var containers = Items.OfType<object>()
                .Select(item => new { item, element = GetContainerByItem(item) })
                .Select(a => a.element as ToggleButton)
                .Where(toggle => toggle != null);

            // Handlers are removed first, so setting IsChecked in the next loop does not fire
            // Toggle_Checked or Toggle_Unchecked and change SelectedItem again.
            foreach (var item in containers) {
                item.Checked -= Toggle_Checked;
                item.Unchecked -= Toggle_Unchecked;
            }

            // The match is a reference comparison between SelectedItem and each toggle's
            // DataContext, since both are typed as object.
            foreach (var item in containers) {
                // ※ 本当は ToggleGroup を使いたいが、Items に任意のオブジェクトを設定できるため
                // ToggleGroup がランタイムで見つけられない為。なので以下のように最終的に同期しています。
                // 基本的に Header などにも IsChecked に何らかのバインド設定して外側から直接
                // IsChecked で操作します。
                item.IsChecked = (SelectedItem == item.DataContext);
            }

            foreach (var item in containers) {
                item.Checked += Toggle_Checked;
                item.Unchecked += Toggle_Unchecked;
            }
        }

        /// <summary>
        /// Set by OnSelectionChanged and cleared after SyncIsChecked runs in OnPreRender.
        /// </summary>
        private bool isDirty;
    }
}
