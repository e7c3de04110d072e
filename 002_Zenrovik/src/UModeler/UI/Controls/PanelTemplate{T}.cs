/*
 * Panel template that creates panels of type T through its parameterless constructor and,
 * optionally, gives each one a name. It adds only construction and naming to the base class;
 * setters and recycling are applied by PanelTemplate.Create around OnCreate.
 */
using System;




using Zenrovik.UModeler.UI.Controls;







namespace Zenrovik.UModeler.UI.Controls
{
    /// <summary>
    /// PanelTemplate<T>
    /// </summary>
    public sealed class PanelTemplate<T> : PanelTemplate where T : Panel
    {
        #region Property registers

        #endregion //Property registers

        #region Ctors

        #endregion //Ctors

       

        #region Constructors
        public PanelTemplate() : base(typeof(T)) { }
        public PanelTemplate(string name) : base(typeof(T))
        {
            // A null name is rejected; the parameterless constructor is the way to get an unnamed
            // panel.
            if(name == null) throw new ArgumentNullException("name");
            this.name = name;
        }
        #endregion //Constructors

        #region Fields
        /// <summary>
        /// An empty string marks no name, and OnCreate then skips naming, so an explicit empty name
        /// behaves the same as none.
        /// </summary>
        readonly string                         name = string.Empty;
        #endregion //Fields
        #region Event

        #endregion //Event
        #region Private members

        #region State
        #endregion //State

        #region Overrides
        protected override Panel OnCreate(ItemsControl itemsControl)
        {
            // Activator.CreateInstance<T> needs a public parameterless constructor on T and throws
            // at run time when there is none, since the constraint only requires Panel.
            var panel = Activator.CreateInstance<T>();
            if(this.name != string.Empty) panel.Name = this.name;
            
            return panel;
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
