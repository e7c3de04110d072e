/*
 * Defines the item container a ComboBox uses for each entry, and reports pointer activity back to
 * the owning ComboBox. The owner is found through ItemsControl.GetItemsControl, which ItemsControl
 * sets on every container it initializes. When the container has no owner, or the owner is not a
 * ComboBox, each handler does nothing beyond the base call. Hovering marks the item's DataContext
 * as the one being selected, clicking closes the drop-down, and hiding an item that is currently
 * selecting clears that mark.
 */
using Zenrovik.UModeler.UI.Controls;



using Zenrovik.UModeler.UI.Data;



using Zenrovik.UModeler.UI.Input;







namespace Zenrovik.UModeler.UI.Controls
{
    /// <summary>
    /// ComboBoxItem
    /// </summary>
    public class ComboBoxItem : SelectorItem
    {
        #region Property registers
        /// <summary>
        /// Read-only registration: only code holding this key can write IsSelecting, which is why
        /// the setter is internal and goes through the key.
        /// </summary>
        static readonly UIElementPropertyKey        IsSelectingPropertyKey = UIElementProperty.RegisterReadOnly<ComboBoxItem, bool>("IsSelecting");
        #endregion //Property registers

        #region Ctors

        #endregion //Ctors

        #region Constructors
        #endregion //Constructors

        #region Fields

        #endregion //Fields
        #region Event

        #endregion //Event
        #region Private members

        #region State

        #endregion //State

        #region Overrides
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Pressing an item closes the list by writing false to the owner's IsDropDown
            // property; the base handler runs first.
            if(ItemsControl.GetItemsControl(this) is ComboBox comboBox) comboBox.SetFinalValue(ComboBox.IsDropDownProperty, false);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            // Passes the data item, not the container, so the ComboBox is told which value the
            // hovered container displays.
            if(ItemsControl.GetItemsControl(this) is ComboBox comboBox) comboBox.SelectingItem(this.DataContext);
        }
        

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
        }

        protected override void OnVisibleChanged(UIElementEventArgs e)
        {
            base.OnVisibleChanged(e);
            // Only an item that is hidden while marked as selecting clears the mark. Becoming
            // visible, or hiding an unmarked item, leaves the owner's state alone, and null is
            // passed so the owner no longer points at an entry that cannot be seen.
            if(this.IsSelecting && !this.IsVisible)
            {
                if(ItemsControl.GetItemsControl(this) is ComboBox comboBox) comboBox.SelectingItem(null);
            }
        }
        #endregion //Overrides
        #endregion //Private members

        #region Properties

        #region DependencyProperty
        #endregion //DependencyProperty

        #region InheritedProperties (ReadOnly)
        #endregion //InheritedProperties (ReadOnly)

        #region Attached properties - static accessors
        #endregion //Attached properties - static accessors

        #region State
        /// <summary>
        /// Public read side of the read-only registration; reads go through this, writes must use
        /// IsSelectingPropertyKey.
        /// </summary>
        public static readonly UIElementProperty           IsSelectingProperty = IsSelectingPropertyKey.Property;

        public bool                             IsSelecting
        {
            get => (bool)GetValue(ComboBoxItem.IsSelectingProperty);
            internal set => SetValue(ComboBoxItem.IsSelectingPropertyKey, value);
        }
        #endregion //State
        #endregion //Properties

        #region Methods
        #region Override methods
        #endregion //Override methods

        #region Private methods
        #endregion //Private methods

        #endregion //Methods
    }
}
