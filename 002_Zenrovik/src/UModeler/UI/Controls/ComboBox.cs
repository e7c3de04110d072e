/*
 * Implements a drop-down selector whose central state is IsDropDown: its change callback opens or
 * closes the template popup, moves the SelectingIndex highlight and raises DropDownOpened or
 * DropDownClosed. SelectingIndex is a keyboard highlight kept apart from the inherited
 * SelectedIndex. It is copied from SelectedIndex on opening, reset to -1 on closing, and mirrored
 * onto each ComboBoxItem's IsSelecting flag. The button, popup and content parts are looked up by
 * name when the items template initializes and unhooked on release. While the list is open, a
 * preview key handler on the popup content steps the highlight with the arrow keys and commits it
 * with Return.
 */
using System;
using System.ComponentModel;
using Zenrovik.UModeler.UI.Controls.Extensions;
using Zenrovik.UModeler.UI.Input;
using UnityEngine;

namespace Zenrovik.UModeler.UI.Controls
{
    /// <summary>
    /// Names of the template parts looked up in OnInitializeItemsTemplate. A template lacking any
    /// of them leaves the matching field null, and every use of those fields checks for null first.
    /// </summary>
    [TemplateItem(Template_SelectedContent, typeof(ContentControl))]
    [TemplateItem(Template_DropdownButton, typeof(Button))]
    [TemplateItem(Template_Popup, typeof(Popup))]
    public class ComboBox : Selector
    {
        /// <summary>
        /// Highlights the given item by its position in Items. The SelectingIndex validate callback
        /// throws if the resulting index falls outside -1 to Items.Count - 1.
        /// </summary>
        internal void SelectingItem(object item)
        {
            this.SelectingIndex = this.Items.IndexOf(item);
        }

        public const string Template_SelectedContent = "Template_SelectedContent";
        public const string Template_DropdownButton = "Template_DropdownButton";
        public const string Template_Popup = "Template_Popup";

        /// <summary>
        /// Open state of the drop-down. Its change callback keeps the popup, the highlight and the
        /// opened/closed events in step with it.
        /// </summary>
        public static readonly UIElementProperty IsDropDownProperty = UIElementProperty.Register<ComboBox, bool>(
             "IsDropDown",
             new UIElementPropertySettings<ComboBox, bool>()
             {
                 ChangedCallback = IsDropDownPropertyChangedCallback,
             });

        /// <summary>
        /// Index of the highlighted row while the list is open, with -1 meaning none. For 3 items
        /// the validate callback accepts -1, 0, 1 and 2, and throws for 3 or -2.
        /// </summary>
        public static readonly UIElementProperty SelectingIndexProperty = UIElementProperty.Register<ComboBox, int>(
            "SelectingIndex",
            new UIElementPropertySettings<ComboBox, int>()
            {
                DefaultValue = -1,
                ChangedCallback = SelectingIndexPropertyChangedCallback,
                ValidateCallback = SelectingIndexPropertyValidateCallback,
            });

        public static readonly UIElementProperty SelectedContentStyleProperty = UIElementProperty.Register<ComboBox, Style>(
            "SelectedContentStyle",
            SelectedContentStylePropertyChangedCallback);

        public static readonly UIElementEvent DropDownOpenedEvent = UIElementEvent.Register(typeof(ComboBox), "DropDownOpened");

        public static readonly UIElementEvent DropDownClosedEvent = UIElementEvent.Register(typeof(ComboBox), "DropDownClosed");

        /// <summary>
        /// Template parts found by name. Each is null when the template has no matching part.
        /// </summary>
        private Popup popup;

        private Button dropDownButton;

        private ContentControl selectedContent;

        private bool isUpdating;
        
        /// <summary>
        /// Forwards a new SelectedContentStyle to the content part if one is present. When the part
        /// appears later, OnInitializeItemsTemplate copies the current style onto it.
        /// </summary>
        private static void SelectedContentStylePropertyChangedCallback(
            ComboBox comboBox,
            Style oldValue,
            Style newValue)
        {
            if(comboBox.selectedContent != null)
            {
                comboBox.selectedContent.Style = newValue;
            }
        }

        /// <summary>
        /// Overrides IsFocusable to default to true for every ComboBox, so the control can take
        /// keyboard focus.
        /// </summary>
        static ComboBox()
        {
            FrameworkElement.IsFocusableProperty.AddOverride(
                typeof(ComboBox),
                new UIElementPropertySettings()
                {
                    DefaultValue = true,
                });
        }

        public ComboBox()
        {
            // Arrow keys pressed on the combo box itself step the selection through the inherited
            // SelectPrev and SelectNext, gated by CanSelectPrev and CanSelectNext. Unity reports
            // arrow keys with the FunctionKey modifier, which is why that modifier is required
            // here.
            InputActions.Add(new KeyDownAction()
            {
                HandleCondition = false,
                KeyCode = KeyCode.UpArrow,
                Modifier = EventModifiers.FunctionKey,
                Action = new RelayAction(SelectPrev, () => CanSelectPrev)
            });

            InputActions.Add(new KeyDownAction()
            {
                HandleCondition = false,
                KeyCode = KeyCode.DownArrow,
                Modifier = EventModifiers.FunctionKey,
                Action = new RelayAction(SelectNext, () => CanSelectNext)
            });
        }

        public bool IsDropDown
        {
            get => (bool)this.GetValue(IsDropDownProperty);
            set => this.SetValue(IsDropDownProperty, value);
        }

        public int SelectingIndex
        {
            get => (int)this.GetValue(SelectingIndexProperty);
            set => this.SetValue(SelectingIndexProperty, value);
        }

        public Style SelectedContentStyle
        {
            get => (Style)this.GetValue(SelectedContentStyleProperty);
            set => this.SetValue(SelectedContentStyleProperty, value);
        }

        public event UIElementEventHandler DropDownOpened
        {
            add { this.AddHandler(ComboBox.DropDownOpenedEvent, value); }
            remove { this.RemoveHandler(ComboBox.DropDownOpenedEvent, value); }
        }

        public event UIElementEventHandler DropDownClosed
        {
            add { this.AddHandler(ComboBox.DropDownClosedEvent, value); }
            remove { this.RemoveHandler(ComboBox.DropDownClosedEvent, value); }
        }

        /// <summary>
        /// Uses the ContainerTemplate when one is set and it returns a container. Otherwise each
        /// item gets a plain ComboBoxItem, the type UpdateSelecting needs in order to show the
        /// highlight.
        /// </summary>
        protected override FrameworkElement OnCreateContainer(object item)
        {
            return this.ContainerTemplate?.CreateContainer(this, item) ?? new ComboBoxItem();
        }

        protected override void OnInitializeItemsTemplate()
        {
            base.OnInitializeItemsTemplate();

            this.dropDownButton = this.ItemsTemplate.Find(this, Template_DropdownButton) as Button;
            if (this.dropDownButton != null)
            {
                // Clicking the button opens the drop-down through DropDownButton_Click.
                this.dropDownButton.Click += DropDownButton_Click;
            }

            this.popup = this.ItemsTemplate.Find(this, Template_Popup) as Popup;
            if (this.popup != null)
            {
                // The items panel takes focus when the popup opens. OnPropertyChanged refreshes
                // this target when the panel template changes.
                this.popup.DefaultFocus = this.ItemsPanel;
                // The popup's own open and close events feed back into IsDropDown, so the combo
                // box stays in step when the popup opens or closes by its own means.
                this.popup.Opened += Popup_Opened;
                this.popup.Closed += Popup_Closed;
            }

            this.selectedContent = this.ItemsTemplate.Find(this, Template_SelectedContent) as ContentControl;
            if(this.selectedContent != null)
            {
                // The content part shows the current SelectedItem as its DataContext.
                // OnSelectionChanged keeps it current afterwards.
                this.selectedContent.Style = this.SelectedContentStyle;
                this.selectedContent.DataContext = this.SelectedItem;
            }
        }

        protected override void OnReleaseItemsTemplate()
        {
            if(this.selectedContent != null)
            {
                // Clears the style and data context pushed onto the content part, so the part
                // keeps no values set by this control once the template is released.
                this.selectedContent.ResetValue(FrameworkElement.StyleProperty);
                this.selectedContent.ResetValue(FrameworkElement.DataContextProperty);
            }

            if (this.popup != null)
            {
                this.popup.Opened -= Popup_Opened;
                this.popup.Closed -= Popup_Closed;
            }

            // Handlers are removed before the references are dropped, so a released popup or
            // button no longer calls back into this combo box.
            this.popup = null;

            if (this.dropDownButton != null)
            {
                this.dropDownButton.Click -= DropDownButton_Click;
            }

            this.dropDownButton = null;

            base.OnReleaseItemsTemplate();
        }

        /// <summary>
        /// A mouse press anywhere on the control focuses it when allowed, then opens the drop-down.
        /// The press is marked handled.
        /// </summary>
        protected override void OnMouseDown(Input.MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (this.CanFocus())
            {
                this.Focus();
            }

            this.SetFinalValue(IsDropDownProperty, true);
            e.Handled = true;
        }

        protected override void OnSelectionChanged(UIElementEventArgs e)
        {
            base.OnSelectionChanged(e);

            if (this.selectedContent != null)
            {
                this.selectedContent.DataContext = this.SelectedItem;
            }
        }

        protected override void OnPropertyChanged(UIElementPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // ItemsPanel can change with the panel template, so the popup's default focus target
            // is pointed at the current panel.
            if (e.Property == ItemsControl.PanelTemplateProperty && this.popup != null)
            {
                this.popup.DefaultFocus = this.ItemsPanel;
            }
        }

        /// <summary>
        /// Raises the <see cref="ComboBox.DropDownOpened"/> event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected virtual void OnDropDownOpened(UIElementEventArgs e)
        {
            // The public event is raised first and the key handler is attached afterwards.
            // OnDropDownClosed removes the handler before DropDownClosed is raised, so it is
            // active only while the list is open.
            this.InvokeEvent(DropDownOpenedEvent, UIElementEventArgs.Empty);
            if(this.popup?.Content != null)
            {
                this.popup.Content.PreviewKeyDown += this.PopupContent_PreviewKeyDown;
            }
        }

        /// <summary>
        /// Raises the <see cref="ComboBox.DropDownClosed"/> event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected virtual void OnDropDownClosed(UIElementEventArgs e)
        {
            if (this.popup?.Content != null)
            {
                this.popup.Content.PreviewKeyDown -= this.PopupContent_PreviewKeyDown;
            }
            this.InvokeEvent(DropDownClosedEvent, UIElementEventArgs.Empty);
        }

        private static void SelectingIndexPropertyChangedCallback(
            ComboBox comboBox,
            int oldValue,
            int newValue)
        {
            comboBox.UpdateSelecting(oldValue, newValue);
        }

        private static void SelectingIndexPropertyValidateCallback(ComboBox comboBox, int value)
        {
            // Index -1 means nothing is highlighted. Any value from 0 upward must address an
            // existing item.
            if (value < -1 || value >= comboBox.Items.Count)
            {
                throw new ArgumentOutOfRangeException(nameof(value));
            }
        }

        /// <summary>
        /// Handles both directions of the open state. On closing, it shuts the popup if it is still
        /// open, clears the highlight and raises DropDownClosed. On opening, it opens the popup if
        /// needed, highlights the current SelectedIndex and raises DropDownOpened.
        /// </summary>
        private static void IsDropDownPropertyChangedCallback(ComboBox comboBox, bool oldValue, bool newValue)
        {
            if (oldValue)
            {
                if (comboBox.popup != null && comboBox.popup.IsOpen)
                {
                    // Popup_Closed is detached while IsOpen is set to false, so this programmatic
                    // close does not run it. That handler writes IsDropDown and SelectingIndex
                    // itself, and this branch already does both.
                    comboBox.popup.Closed -= comboBox.Popup_Closed;
                    comboBox.popup.SetFinalValue(UI.Controls.Popup.IsOpenProperty, false);
                    comboBox.popup.Closed += comboBox.Popup_Closed;
                }

                comboBox.SelectingIndex = -1;
                comboBox.OnDropDownClosed(UIElementEventArgs.Empty);
            }

            if (newValue)
            {
                if (comboBox.popup != null && !comboBox.popup.IsOpen)
                {
                    // Popup_Opened is detached in the same way for the programmatic open, so it
                    // does not write IsDropDown again from inside this callback.
                    comboBox.popup.Opened -= comboBox.Popup_Opened;
                    comboBox.popup.SetFinalValue(UI.Controls.Popup.IsOpenProperty, true);
                    comboBox.popup.Opened += comboBox.Popup_Opened;
                }

                // Example: with SelectedIndex 2, opening highlights the third row.
                comboBox.SelectingIndex = comboBox.SelectedIndex;
                comboBox.OnDropDownOpened(UIElementEventArgs.Empty);
            }
        }

        /// <summary>
        /// Moves the IsSelecting flag from the old row's container to the new one. Indices below 0
        /// mean no row. Null containers, and containers that are not ComboBoxItem, such as those
        /// from a custom ContainerTemplate, are left alone.
        /// </summary>
        private void UpdateSelecting(int oldValue, int newValue)
        {
            if (oldValue >= 0)
            {
                if (this.GetContainerByIndex(oldValue) is ComboBoxItem comboBoxItem)
                { 
                    comboBoxItem.IsSelecting = false;
                }
            }

            if (newValue >= 0)
            {
                if (this.GetContainerByIndex(newValue) is ComboBoxItem comboBoxItem)
                {
                    comboBoxItem.IsSelecting = true;
                }
            }
        }

        private void DropDownButton_Click(object sender, UIElementEventArgs args)
        {
            this.SetFinalValue(IsDropDownProperty, true);
            // The highlight is set here directly as well as through the IsDropDown change
            // callback, so it matches SelectedIndex after every click.
            this.SelectingIndex = this.SelectedIndex;
            this.TryFocus();
            args.Handled = true;
        }

        /// <summary>
        /// Mirrors a popup that opened outside the IsDropDown callback into the highlight and the
        /// open state.
        /// </summary>
        private void Popup_Opened(object sender, UIElementEventArgs args)
        {
            this.SelectingIndex = this.SelectedIndex;
            this.SetFinalValue(IsDropDownProperty, true);
        }

        /// <summary>
        /// Mirrors a popup that closed outside the IsDropDown callback. The highlight is cleared,
        /// and IsDropDown is set to false, whose callback then raises DropDownClosed.
        /// </summary>
        private void Popup_Closed(object sender, UIElementEventArgs args)
        {
            this.SelectingIndex = -1;
            this.SetFinalValue(IsDropDownProperty, false);
        }

        /// <summary>
        /// Arrow keys move the highlight to the next or previous row whose container is visible or
        /// not yet created, skipping hidden rows. Return commits the highlight. Arrow presses that
        /// find no row are left unhandled.
        /// </summary>
        private void PopupContent_PreviewKeyDown(object sender, Input.KeyEventArgs e)
        {
            if (e.Modifier == EventModifiers.FunctionKey)
            {
                if (e.KeyCode == KeyCode.DownArrow)
                {
                    int i;
                    // Example: with SelectingIndex 1, 5 items, row 2 hidden and row 3 visible, the
                    // scan stops at i = 3. If every later row is hidden, i ends at Items.Count and
                    // nothing changes. Starting from -1, the scan begins at row 0.
                    for (i = this.SelectingIndex + 1; i < this.Items.Count; ++i)
                    {
                        var container = this.GetContainerByIndex(i);
                        // A null container counts as a stop, so rows that have no container yet
                        // can still be highlighted.
                        if (container == null || container.IsVisible)
                        {
                            break;
                        }
                    }
                    if (i < this.Items.Count)
                    {
                        this.SelectingIndex = i;
                        e.Handled = true;
                        return;
                    }
                }
                else if (e.KeyCode == KeyCode.UpArrow)
                {
                    int i;
                    // Scanning upward from -1 starts at -2, so with no highlight the Up arrow does
                    // nothing here.
                    for (i = this.SelectingIndex - 1; i >= 0; --i)
                    {
                        var container = this.GetContainerByIndex(i);
                        if (container == null || container.IsVisible)
                        {
                            break;
                        }
                    }
                    if (i >= 0)
                    {
                        this.SelectingIndex = i;
                        e.Handled = true;
                        return;
                    }
                }
            }
            else if (e.Modifier == EventModifiers.None && 
                e.KeyCode == KeyCode.Return)
            {
                // Return with no highlight (-1) keeps the current selection but still closes the
                // list.
                if (this.SelectingIndex >= 0)
                {
                    this.SetFinalValue(Selector.SelectedItemProperty, this.Items[this.SelectingIndex]);
                }
                this.SetFinalValue(IsDropDownProperty, false);
                e.Handled = true;
            }
        }
    }
}
