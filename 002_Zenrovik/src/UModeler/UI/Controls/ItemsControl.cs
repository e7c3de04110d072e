/*
 * Generates one container element per item and keeps those containers in step with the item list.
 * Items flow one way: an assigned ItemsSource is copied into the internal itemList, and its
 * collection notifications are mirrored there. Every change to itemList then creates, pools,
 * re-binds or moves containers in containerList, which is handed to the current panel as its
 * Items, so the panel shows the same sequence. Containers come from a per-item pool first and from
 * OnCreateContainer otherwise, and are styled by selector, by explicit style or by a type-keyed
 * resource. Any item change sets isDirty, and the next measure pass renumbers alternation indices.
 */
using System;

using System.Collections;

using System.Collections.Generic;

using System.Collections.Specialized;

using System.Collections.ObjectModel;





using Zenrovik.UModeler.Extensions;

using Zenrovik.UModeler.UI.Controls;

using Zenrovik.UModeler.UI.Controls.Extensions;

using Zenrovik.UModeler.UI.Data;

using Zenrovik.UModeler.UI.Templates;





namespace Zenrovik.UModeler.UI.Controls
{
    [KeyboardContainer]
    
    
    
    /// <summary>
    /// ItemsControl
    /// </summary>
    public class ItemsControl : Control
    {
        #region Callback function members
        #endregion //Callback function members
        #region Dependency properties

        #region Property registers
        /// <summary>
        /// Changing this reloads itemList through Refresh and moves the change subscription from
        /// the old source to the new one.
        /// </summary>
        public static readonly UIElementProperty           ItemsSourceProperty       = UIElementProperty.Register<ItemsControl, IEnumerable>("ItemsSource"   
                                                                                                                    , ItemsSourcePropertyChnagedCallback);

        /// <summary>
        /// A change to this or to ContainerStyleSelector restyles every existing container through
        /// RefreshItemContainerStyle.
        /// </summary>
        public static readonly UIElementProperty           ContainerStyleProperty    = UIElementProperty.Register<ItemsControl, Style> ("ContainerStyle"
                                                                                                                    , ContainerStylePropertyChangedCallback);

        public static readonly UIElementProperty           ContainerStyleSelectorProperty
                                                                                        = UIElementProperty.Register<ItemsControl, StyleSelector> ("ContainerStyleSelector"
                                                                                                                    , ContainerStyleSelectorPropertyChangedCallback);


        /// <summary>
        /// Has no change callback, so existing containers are not rebuilt; Initialize and Release
        /// calls use whichever template is current at that moment.
        /// </summary>
        public static readonly UIElementProperty           ContainerTemplateProperty = UIElementProperty.Register<ItemsControl, ContainerTemplate>("ContainerTemplate");
        
       

        /// <summary>
        /// A null template falls back to the default StackPanel in
        /// PanelTemplatePropertyChangedCallback.
        /// </summary>
        public static readonly UIElementProperty           PanelTemplateProperty     = UIElementProperty.Register<ItemsControl, PanelTemplate>("PanelTemplate"
                                                                                                                    , PanelTemplatePropertyChangedCallback);
                                                                                      
        
        /// <summary>
        /// Must be at least 1, so the modulo in UpdateAlternationIndex never divides by zero; the
        /// default of 1 gives every container index 0.
        /// </summary>
        public static readonly UIElementProperty           AlternationCountProperty  = UIElementProperty.Register<ItemsControl, int>("AlternationCount", new FrameworkElementPropertySettings<ItemsControl, int>()
                                                                                                                    {
                                                                                                                        ValidateCallback = AlternationCountPropertyValidateCallback,
                                                                                                                        ChangedCallback  = AlternationCountPropertyChangedCallback,
                                                                                                                        DefaultValue     = 1
                                                                                                                    });


        /// <summary>
        /// The validate callback rejects templates whose ElementType cannot hold this control's
        /// type, and the change callback swaps the generated content.
        /// </summary>
        public static readonly UIElementProperty           ItemsTemplateProperty     = UIElementProperty.Register<ItemsControl, ItemsTemplate>("ItemsTemplate",  new FrameworkElementPropertySettings<ItemsControl, ItemsTemplate>(FrameworkElementPropertyFlags.Layout)
                                                                                                                    {
                                                                                                                        ChangedCallback  = ItemsTemplatePropertyChangedCallback,
                                                                                                                        ValidateCallback = ItemsTemplatePropertyValidateCallback
                                                                                                                    });
        #endregion //Property registers

        #region Attached properties

        #region Property registers
        /// <summary>
        /// Set on the active panel and on every initialized container so they can reach their
        /// owner; only this class holds the key, so other code can read the value but not write it.
        /// </summary>
        private static readonly UIElementPropertyKey       ItemsControlPropertyKey         = UIElementProperty.RegisterAttachedReadOnly<ItemsControl, ItemsControl, FrameworkElement>("GetItemsControl");
        public static readonly UIElementProperty           ItemsControlProperty            = ItemsControlPropertyKey.Property;



        /// <summary>
        /// Holds each container's position modulo AlternationCount, written by
        /// UpdateAlternationIndex.
        /// </summary>
        static readonly UIElementPropertyKey               AlternationIndexPropertyKey     = UIElementProperty.RegisterAttachedReadOnly<ItemsControl, int, FrameworkElement>("GetAlternationIndex");
        public static readonly UIElementProperty           AlternationIndexProperty        = AlternationIndexPropertyKey.Property;
        #endregion //Property registers

        #region Attached property - static accessors definition
        /// <summary>
        /// Reads the owner recorded through ItemsControlPropertyKey; ComboBoxItem uses this to
        /// reach its ComboBox.
        /// </summary>
        public static ItemsControl                      GetItemsControl(FrameworkElement frameworkElement)
        {
            return (ItemsControl)frameworkElement.GetValue(ItemsControlProperty);
        }
        public static int                               GetAlternationIndex(FrameworkElement frameworkElement)
        {
            return (int)frameworkElement.GetValue(AlternationIndexProperty);
        }
        #endregion //Attached property - static accessors definition
        #endregion //Attached properties
        #endregion

        #region State properties
        /// <summary>
        /// Internal item list that every change goes through; within this class its
        /// CollectionChanged handler is the only place containers are added to or taken from
        /// containerList.
        /// </summary>
        private ObservableCollection<object>            itemList;
        /// <summary>
        /// Maps items to the containers currently showing them; GetManyByItem lets one item have
        /// several containers.
        /// </summary>
        readonly ContainerCollection                    containerByItem     = new ContainerCollection();
        /// <summary>
        /// Released containers, stored under the item they last showed, so CreateContainer can hand
        /// the same one back when that item is added again.
        /// </summary>
        readonly ContainerCollection                    containerPools      = new ContainerCollection();
        /// <summary>
        /// Containers in item order; the same instance is the panel's Items, so edits here appear
        /// in the panel directly.
        /// </summary>
        readonly FrameworkElementCollection             containerList       = new FrameworkElementCollection();
        
        Panel                                           panel;
        /// <summary>
        /// Used when no PanelTemplate is set, and restored when the template is cleared.
        /// </summary>
        readonly Panel                                  defaultPanel        = new StackPanel();
        readonly ItemsPresenter                         itemsPresenter      = new ItemsPresenter();
        /// <summary>
        /// Root element produced by the ItemsTemplate, parented to this control; it is the element
        /// measured and arranged with Padding.
        /// </summary>
        FrameworkElement                                content;
        /// <summary>
        /// Set after any item change and cleared by OnMeasure once alternation indices are
        /// renumbered.
        /// </summary>
        bool                                            isDirty;
        #endregion //State properties

        #region Constructors
        public ItemsControl()
        {
            this.itemList               = new ObservableCollection<object>();
            // Subscribed before any items exist, so every later change, including those copied
            // from ItemsSource, builds containers.
            this.itemList.CollectionChanged += ItemList_CollectionChanged;
            
            // Attaches containerList to the default panel at once, so containers added before a
            // PanelTemplate is set already have a panel.
            this.ItemsPanel             = defaultPanel;
            
        }
        #endregion //Constructors

        #region Properties
        #region ItemsSource property backing 1
        /// <summary>
        /// Exposes itemList itself: adding or removing here goes through ItemList_CollectionChanged
        /// just as ItemsSource changes do, and later ItemsSource notifications edit the same list.
        /// </summary>
        public IList                                    Items
        {
            get => this.itemList;
        }


        public IEnumerable                              ItemsSource
        {
            get => (IEnumerable)this.GetValue(ItemsControl.ItemsSourceProperty);
            set => this.SetValue(ItemsControl.ItemsSourceProperty, value);
        }
        #endregion //ItemsSource property backing 1



        #region ContainerStyle property backing 1
        public Style                                    ContainerStyle
        {
            get => (Style)this.GetValue(ItemsControl.ContainerStyleProperty);
            set => this.SetValue(ItemsControl.ContainerStyleProperty, value);
        }
        #endregion //ContainerStyle property backing

        #region ContainerStyleSelector
        public StyleSelector                            ContainerStyleSelector
        {
            get => (StyleSelector)this.GetValue(ItemsControl.ContainerStyleSelectorProperty);
            set => this.SetValue(ItemsControl.ContainerStyleSelectorProperty, value);
        }
        #endregion //ContainerStyleSelector

        #region ContainerTemplate property backing
        public ContainerTemplate                        ContainerTemplate
        {
            get => (ContainerTemplate)this.GetValue(ContainerTemplateProperty);
            set => this.SetValue(ContainerTemplateProperty, value);
        }
        #endregion //ContainerTemplate21

        #region PanelTemplate property backing 1
        public PanelTemplate                            PanelTemplate
        {
            get => (PanelTemplate)this.GetValue(ItemsControl.PanelTemplateProperty);
            set => this.SetValue(ItemsControl.PanelTemplateProperty, value);
        }
        #endregion //PanelTemplate property backing 1
        #region AlternationCount property backing 1
        public int                                      AlternationCount
        {
            get => (int)this.GetValue(ItemsControl.AlternationCountProperty);
            set => this.SetValue(ItemsControl.AlternationCountProperty, value);
        }
        #endregion //AlternationCount property backing 1
        #region ItemsPanel property backing

        public Panel                                    ItemsPanel
        {
            get => this.panel;
            // Detaches the old panel fully before attaching the new one: the presenter stops
            // showing it, its owner mark is reset and it stops sharing containerList.
            private set
            {
                if(this.panel != null)
                {
                    this.itemsPresenter.Panel = null;
                    this.panel.ResetValue(ItemsControl.ItemsControlPropertyKey);
                    this.panel.Items = null;
                }
                this.panel  = value;
                if(this.panel != null)
                {
                    this.panel.Items    = this.containerList;
                    this.panel.SetValue(ItemsControl.ItemsControlPropertyKey, this);
                    this.itemsPresenter.Panel       = this.panel;
                }
            }
        }

        public ItemsTemplate                            ItemsTemplate
        {
            get => (ItemsTemplate)this.GetValue(ItemsControl.ItemsTemplateProperty);
            set => this.SetValue(ItemsControl.ItemsTemplateProperty, value);
        }

        #endregion //ItemsPanel property backing
        #endregion //Properties

        #region Methods
        private static void ItemsTemplatePropertyChangedCallback(ItemsControl element, ItemsTemplate oldValue, ItemsTemplate newValue)
        {
            // Old content is released first: OnReleaseItemsTemplate runs while the content is
            // still parented, and only then is it detached.
            if(element.content != null)
            {
                element.OnReleaseItemsTemplate();
                element.content.VisualParent = null;
            }

            // A null template falls back to ItemsControlItemsTemplate.Default; the single
            // itemsPresenter, which holds the current panel, is handed to whichever template
            // builds the content.
            element.content = (newValue ?? ItemsControlItemsTemplate.Default).Create(element, element.itemsPresenter);

            if(element.content != null)
            {
                element.content.VisualParent = element;
                element.OnInitializeItemsTemplate();
            }
        }


        private static void ItemsTemplatePropertyValidateCallback(ItemsControl itemsControl, ItemsTemplate value)
        {
            // For example, a template whose ElementType is ComboBox is rejected on a plain
            // ItemsControl, because ItemsControl is not assignable to ComboBox; null passes and
            // selects the default content.
            if(value != null && !value.ElementType.IsAssignableFrom(itemsControl.GetType())) throw new ArgumentException($"'{value}' template of type b is not available for '{itemsControl}'.", nameof(value));
        }


        /// <summary>
        /// Containers are registered in OnInitializeContainer and removed in OnReleaseContainer, so
        /// a released or pooled container is not returned.
        /// </summary>
        public FrameworkElement                         GetContainerByItem(object item)
        {
            return this.containerByItem.GetByItem(item);
        }


        public IEnumerable<FrameworkElement>            GetContainersByItem(object item)
        {
            return this.containerByItem.GetManyByItem(item);
        }

        
        /// <param name="index">value: -1 ~ List.Count - 1</param>
        public FrameworkElement                         GetContainerByIndex(int index)
        {
            // -1 and any index at or past Count return null rather than throwing.
            if(index < 0 || index >= this.containerList.Count) return null;
            return this.containerList[index];
        }

        

        #region Overrides
        protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
        }

        protected virtual void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            
        }



        /// <summary>
        /// Alternation indices are refreshed here lazily rather than on every item change, so a
        /// batch of changes is renumbered once.
        /// </summary>
        protected override Size OnMeasure(Size availableSize)
        {
            if(this.isDirty)
            {
                this.UpdateAlternationIndex();
                this.isDirty    = false;

            }

            var result  = base.OnMeasure(availableSize);

            var content = this.content;
            // When content exists and can be measured, its size with Padding replaces the base
            // result; otherwise the base measure stands.
            if(content != null && content.CanMeasure()) return LayoutUtility.MeasureSize(content, availableSize, this.Padding);
            return result;
        }

        protected override Size OnArrange(Size availableSize)
        {
            var    result  = base.OnArrange(availableSize);
            
            var content = this.content;
            // Mirrors OnMeasure: the content is arranged inside Padding when it is present and
            // measurable.
            if(content != null && content.CanMeasure()) return LayoutUtility.ArrangeSize(content, availableSize, this.Padding);
            return result;
        }

        /// <summary>
        /// Falls back in order: the ContainerTemplate's container, then the item itself when it is
        /// already a FrameworkElement, then a new ContentControl.
        /// </summary>
        protected virtual FrameworkElement              OnCreateContainer(object item)
        {
            var result  = this.ContainerTemplate?.CreateContainer(this, item);
            if(result != null) return result;
            if(item is FrameworkElement container) return container;
            return new ContentControl();
        }


        protected override void OnPropertyChanged(UIElementPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if(e.Property == FrameworkElement.StyleProperty)
            {
                // A change to this control's own Style re-runs GetContainerStyle for every
                // container, as RefreshItemContainerStyle does.
                foreach(var c in this.containerList) c.Style = this.GetContainerStyle(c, c.DataContext);
            }
        }

        protected virtual void OnInitializeContainer(FrameworkElement container, object item)
        {
            // The owner mark is set first, so the container can already reach this control while
            // its style and template are applied.
            container.SetValue(ItemsControl.ItemsControlPropertyKey, this);
            
            // DataContext is what Remove, Reset and Replace later read back to learn which item a
            // container showed.
            container.DataContext   = item;
            container.Style         = this.GetContainerStyle(container, item);
            this.ContainerTemplate?.Initialize(this, container, item);

            // Registered last, after styling and template setup.
            this.containerByItem.Add(item, container);
        }

        protected virtual void OnReleaseContainer(FrameworkElement container, object item)
        {
            // Undoes OnInitializeContainer in reverse: unregister, template release, then owner
            // mark reset; DataContext and Style are left as they are.
            this.containerByItem.Remove(item, container);
            this.ContainerTemplate?.Release(this, container, item);
            container.ResetValue(ItemsControl.ItemsControlPropertyKey);
        }



        protected virtual void OnInitializeItemsTemplate()
        {

        }
        protected virtual void OnReleaseItemsTemplate()
        {

        }
        #endregion //Overrides
        
        #region Drag and Drop

        #endregion //Drag and Drop

        #region Logical tree

        #endregion //Logical tree
        #endregion //Methods

        #region Private members
        #region Overrides
        protected override void OnLoaded(UIElementEventArgs e)
        {

            base.OnLoaded(e);
            if(this.content == null)
            {
                // Covers the case where ItemsTemplate was never set, so its change callback never
                // ran; once content exists, later loads leave it alone.
                this.content = (this.ItemsTemplate ?? ItemsControlItemsTemplate.Default).Create(this, this.itemsPresenter);

                this.content.VisualParent = this;
                this.OnInitializeItemsTemplate();
            }
        }
        #endregion //Overrides

        #region Callbacks
        static void ItemsSourcePropertyChnagedCallback(ItemsControl itemsControl, IEnumerable oldValue, IEnumerable newValue)
        {
            itemsControl.Refresh(oldValue, newValue);
        }



        static void ContainerStylePropertyChangedCallback(ItemsControl itemsControl, Style oldValue, Style newValue)
        {
            itemsControl.RefreshItemContainerStyle();
        }

        static void ContainerStyleSelectorPropertyChangedCallback(ItemsControl itemsControl, StyleSelector oldValue, StyleSelector newValue)
        {
            itemsControl.RefreshItemContainerStyle();
        }



        static void PanelTemplatePropertyChangedCallback(ItemsControl itemsControl, PanelTemplate oldValue, PanelTemplate newValue)
        {
            // When the template recycles, Create returns the panel it already made for this
            // control.
            itemsControl.ItemsPanel     = newValue?.Create(itemsControl) ?? itemsControl.defaultPanel;
        }

        private static void AlternationCountPropertyValidateCallback(ItemsControl element, int value)
        {
            // Zero and negative counts are rejected.
            if(value < 1) throw new ArgumentOutOfRangeException(nameof(value));
        }

        private static void AlternationCountPropertyChangedCallback(ItemsControl element, int oldValue, int newValue)
        {
            // Renumbers at once rather than waiting for the next measure pass.
            element.UpdateAlternationIndex();
        }
        #endregion //Callbacks

        private Style                                   GetContainerStyle(FrameworkElement container, object item)
        {
            // Lookup order is a non-null result from ContainerStyleSelector, then ContainerStyle,
            // then a resource keyed by the container's type or any base type. For a ComboBoxItem
            // this tries ComboBoxItem, then SelectorItem, and further base types up to object,
            // returning null if none matches.
            if(this.ContainerStyleSelector is StyleSelector selector && selector.Select(container, item) is Style containerStyle) return containerStyle;
            if(this.ContainerStyle != null) return this.ContainerStyle;

            for(var ownerType = container.GetType();
                     ownerType != null; 
                     ownerType = ownerType.BaseType)
            {
                if(this.FindResource(ownerType) is Style s) return s;
            }

            return null;
        }
        private IEnumerable<object>                     GetItems()
        {
            foreach(var item in this.itemList) yield return item;
        }

        private FrameworkElement                        CreateContainer(object item)
        {
            // A pooled container that last showed this item is reused; otherwise OnCreateContainer
            // builds one.
            var availableContainer  = this.containerPools.Pop(item);
            if(availableContainer != null) return availableContainer;

            return this.OnCreateContainer(item);
        }

        private void                                    DestroyContainer(object item, FrameworkElement container)
        {
            // Released containers are kept, not dropped, under the item they last displayed.
            this.containerPools.Add(item, container);
        }

        private void                                    ItemList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch(e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        // New containers are inserted at NewStartingIndex + i, keeping
                        // containerList aligned with itemList by position. For example, two items
                        // added at index 3 get containers at positions 3 and 4.
                        for(var    i  = 0; 
                                   i  < e.NewItems.Count; 
                                 ++i)
                        {
                            var item            = e.NewItems[i];
                            var insertionIndex  = e.NewStartingIndex + i;

                            var container       = this.CreateContainer(item);
                            this.OnInitializeContainer(container, item);
                            this.containerList.Insert(insertionIndex, container);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    {
                        // Each removed container is found by position, taken out of the panel
                        // list, released, then pooled under its item.
                        var startIndex  = e.OldStartingIndex;
                        for(var    i  = 0; 
                                   i  < e.OldItems.Count; 
                                 ++i)
                        {
                            var index       = startIndex + i;
                            var container   = this.containerList[index];
                            var item        = container.DataContext;

                            this.containerList.RemoveAt(index);
                            this.OnReleaseContainer(container, item);
                            this.DestroyContainer(item, container);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                    // Move reorders the existing container; nothing is created or released.
                    this.containerList.Move(e.OldStartingIndex, e.NewStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    // The same container is kept at each replaced position and re-bound: released
                    // for its old DataContext, then initialized for the new item.
                    for(var    i  = 0; 
                                   i  < e.OldItems.Count; 
                                 ++i)
                    {
                        var index   = e.OldStartingIndex + i;
                        var newItem = e.NewItems[i];

                        var container   = this.containerList[index];
                        this.OnReleaseContainer(container, container.DataContext);
                        this.OnInitializeContainer(container, newItem);
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Walks from the end, releasing and pooling each container, and then clears
                    // the list in one step.
                    for(var i = this.containerList.Count - 1; i >= 0; --i)
                    {
                        var container   = this.containerList[i];
                        var item        = container.DataContext;

                        this.OnReleaseContainer(container, item);
                        this.DestroyContainer(item, container);
                    }

                    this.containerList.Clear();
                    break;
            }

            // The subclass hook runs after the containers match the items; isDirty then schedules
            // alternation renumbering for the next measure.
            this.OnItemsChanged(e);
            this.isDirty   = true;
        }
        #endregion //Private members

        #region Methods
        #region ItemsSource
        #region Private methods
        void Refresh(IEnumerable oldValue, IEnumerable newValue)
        {
            // Unsubscribes from the old source before loading the new one, so the old source's
            // notifications stop reaching itemList.
            if(oldValue is INotifyCollectionChanged oldCollection) oldCollection.CollectionChanged -= this.ItemsSource_CollectionChanged;
            // Clears only when an old source existed, so the first assignment keeps any items
            // already added directly through Items.
            if(oldValue != null) this.itemList.Clear();
            if(newValue != null) this.itemList.AddRange(newValue);
            if(newValue is INotifyCollectionChanged newCollection) newCollection.CollectionChanged += this.ItemsSource_CollectionChanged;


            this.OnItemsSourceChanged(oldValue, newValue);
        }

        private void                                    ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch(e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    for(var i = 0; i < e.NewItems.Count; ++i)
                    {
                        var insertionIndex  = e.NewStartingIndex + i;
                        var item            = e.NewItems[i];
                        this.itemList.Insert(insertionIndex, item);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // A negative OldStartingIndex means the source gave no position, so each item
                    // is removed by value. Otherwise positions are removed from last to first so
                    // earlier indices stay valid; for example, start 3 with two items removes
                    // index 4, then index 3.
                    if(e.OldStartingIndex < 0) foreach(var item in e.OldItems) this.itemList.Remove(item);
                    else for(var i = e.OldItems.Count - 1; i >= 0; --i) this.itemList.RemoveAt(e.OldStartingIndex + i);
                    break;
                case NotifyCollectionChangedAction.Move:
                    this.itemList.Move(e.OldStartingIndex, e.NewStartingIndex);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    for(var i = 0; i < e.NewItems.Count; ++i)
                    {
                        var item    = (e.NewItems[i]);

                        // Assigning by index raises Replace on itemList, which re-binds the
                        // container at that position.
                        this.itemList[e.NewStartingIndex + i] = item;
                    }
                    
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Reset carries no item list, so the whole source is read again.
                    this.itemList.Clear();
                    if(this.ItemsSource != null) this.itemList.AddRange(this.ItemsSource);
                    break;
            }
        }
        #endregion //Private methods
        #endregion //ItemsSource

        #region ItemContainerStyle
        #region Private methods
        void RefreshItemContainerStyle()
        {
            
            // Containers keep their positions; only Style is reassigned.
            foreach(var e in this.containerList) e.Style = this.GetContainerStyle(e, e.DataContext);
        }
        #endregion //Private methods
        #endregion //ItemContainerStyle

        #region AlternationCount
        #region Private methods
        void UpdateAlternationIndex()
        {
            // Walks the panel's Items, which is containerList. With AlternationCount 3, containers
            // 0 to 4 get indices 0, 1, 2, 0, 1.
            for(var i = 0; i < this.ItemsPanel.Items.Count; ++i)
            {
                var container   = this.ItemsPanel.Items[i];
                var index       = i % this.AlternationCount;
                container.SetValue(ItemsControl.AlternationIndexPropertyKey, index);
            }
        }
        #endregion //Private methods
        #endregion //AlternationCount
        #endregion //Methods
    }
}
