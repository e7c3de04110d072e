/*
 * A view model of one item of a tree: the object it stands for (Owner), its parent and children,
 * and whether it is expanded. Expanding or collapsing raises Expanded or Collapsed, which a
 * TreeViewItemsSource follows to show or hide the children.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Zenrovik.UModeler.UI.ViewModels
{
    public class TreeViewItemViewModel : ViewModelBase, IHierarchy
    {
        private readonly ObservableCollection<TreeViewItemViewModel> childs = new ObservableCollection<TreeViewItemViewModel>();
        private bool isExpanded;

        public TreeViewItemViewModel(object owner, TreeViewItemViewModel parent)
        {
            this.Owner = owner;
            this.Parent = parent;
            parent?.childs.Add(this);
        }

        public event EventHandler Expanded;

        public event EventHandler Collapsed;

        public object Owner { get; }

        public TreeViewItemViewModel Parent { get; }

        public int Depth => this.Parent != null ? this.Parent.Depth + 1 : 0;

        public IList<TreeViewItemViewModel> Childs => this.childs;

        public bool IsExpanded
        {
            get => this.isExpanded;
            set
            {
                if (this.isExpanded != value)
                {
                    this.SetField(ref this.isExpanded, value, nameof(this.IsExpanded));
                    (value ? this.Expanded : this.Collapsed)?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        IHierarchy IHierarchy.Parent => this.Parent;

        IEnumerable<IHierarchy> IHierarchy.Childs => this.childs;

        public override string ToString()
        {
            return this.Owner?.ToString() ?? base.ToString();
        }
    }
}
