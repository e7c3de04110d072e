/*
 * Builds panels for ItemsControl instances from a panel type and a list of property setters.
 * Setters are collected through the indexer, and the first Create locks them with a private key,
 * after which IsRecycling can no longer change. When recycling, each ItemsControl gets one panel,
 * created on its first request and returned on every later one; otherwise every Create makes a new
 * panel. Subclasses supply the panel instance through OnCreate, and CreatePanel applies every
 * setter to it.
 */
using System;

using System.Collections.Generic;



using Zenrovik.UModeler.UI.Controls;







namespace Zenrovik.UModeler.UI.Controls
{

    /// <summary>
    /// PanelTemplate
    /// </summary>
    public abstract class PanelTemplate
    {
        #region Property registers

        #endregion //Property registers


        #region Private members
        readonly SetterCollection                   setters;
        
        protected PanelTemplate(Type panelType)
        {
            this.setters      = new SetterCollection(panelType, key);
        }
        #region state
        readonly Dictionary<ItemsControl, Panel>    panelByItems = new Dictionary<ItemsControl, Panel>();
        readonly object                             key = new object();
        #endregion //state
        #endregion //Private members

        #region Properties

        /// <summary>
        /// Write-only: each assignment appends a setter that is applied to panels created
        /// afterward.
        /// </summary>
        public object                           this[UIElementProperty property] { set { setters.Add(new UIElementPropertySetter(property, value)); } }

        
        #region State
        private bool isRecycling = true;
        #endregion //State
        #endregion //Properties

        #region Methods

        protected abstract Panel OnCreate(ItemsControl itemsControl);
        protected virtual void OnDestroy(ItemsControl itemsControl, Panel panel) { }
        #region Template methods
        #endregion //Template methods


        #region isRecycling
        public bool IsRecycling
        {
            get => this.isRecycling;
            set
            {
                // Throws once the first Create has locked the setters.
                if(this.setters.IsLocked) throw new InvalidOperationException();
                this.isRecycling = value;
            }
        }
        #endregion //isRecycling


        #region PanelFactory interface implements
        internal Panel Create(ItemsControl itemsControl)
        {
            // Locking happens once, on first use, with the key only this instance holds.
            if(!this.setters.IsLocked) this.setters.Lock(this.key);

            if(this.IsRecycling)
            {
                // Keyed by ItemsControl: a second call for the same control returns the same
                // panel, and different controls each get their own.
                if(!this.panelByItems.ContainsKey(itemsControl)) this.panelByItems.Add(itemsControl, this.CreatePanel(itemsControl));
                return this.panelByItems[itemsControl];
            }
            else
            {
                return this.CreatePanel(itemsControl);
            }
        }

        internal void Destroy(ItemsControl itemsControl, Panel panel)
        {
            this.OnDestroy(itemsControl, panel);
            if(this.IsRecycling)
            {
                // In recycling mode, the given panel becomes the one that later Create calls
                // return for this control.
                this.panelByItems[itemsControl] = panel;
            }
        }

        private Panel CreatePanel(ItemsControl itemsControl)
        {
            var  panel = this.OnCreate(itemsControl);
            // Setters run in collection order, so a later setter for the same property overwrites
            // an earlier one.
            foreach(var setter in this.setters) panel[setter.Property] = setter.Value;
            return panel;
        }
        #endregion //IPanelTemplate interface methods
        #endregion //Methods
    }
}
