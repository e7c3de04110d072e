/*
 * Keeps the command list in an ObservableCollection and exposes read access, a Count change notice
 * and collection-change events, while only code in the same assembly may add, insert, replace or
 * remove items. A cursor is held as both Current and CurrentIndex, and setting either one
 * recomputes the other. The list edits never touch the cursor, so callers must reset it after
 * changing the list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Zenrovik.CyneZa.Runtime {
  #region UA

  /// <summary>
  /// Collection that holds command objects.
  /// </summary>
  public class UMXCommandCollection : IEnumerable<object>, INotifyPropertyChanged, INotifyCollectionChanged
  {
    public UMXCommandCollection()
    {
      // ObservableCollection implements INotifyPropertyChanged explicitly, so this cast is needed
      // to hook its Count notices.
      var ninotify_items = (INotifyPropertyChanged)items;
      if (ninotify_items != null)
        ninotify_items.PropertyChanged += Items_PropertyChanged;
    }

    private readonly ObservableCollection<object> items = new ObservableCollection<object>();

    private object current;
    public int IndexOf(object item) => items.IndexOf(item);

    public object Current {
      get { return current; }
      internal set {
        current = value;
        // A null item means "past the end": with three items, setting Current to null gives index
        // 3, and an item not in the list gives -1.
        currentIndex = value == null ? items.Count : items.IndexOf(value);
      }
    }

    private int currentIndex;
    public int CurrentIndex {
      get { return currentIndex; }
      internal set {
        currentIndex = value;
        // This is the inverse rule: a CurrentIndex equal to Count, such as 3 of 3, gives a null
        // Current. Any other index must be valid, or the indexer throws.
        current = value == items.Count ? null : items[value];
      }
    }

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
    {
      PropertyChanged?.Invoke(this, e);
    }

    protected void InvokePropertyChangedEvent(string propertyName)
    {
      OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
    }

    private void Items_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "Count")
        InvokePropertyChangedEvent("Count");
    }

    #endregion

    #region INotiryCollectionChange Members

    public event NotifyCollectionChangedEventHandler CollectionChanged {
      // Handlers attach directly to the inner collection, so they receive it as the sender, not
      // this object.
      add { items.CollectionChanged += value; }
      remove { items.CollectionChanged -= value; }
    }

    #endregion

    #region IEnumerable<object> Members

    public int Count
    {
      get { return items.Count; }
    }

    public object this[int index] {
      get { return items[index]; }
    }

    #endregion

    internal void Insert(int index, object item)
    {
      items.Insert(index, item);
    }

    internal void Add(object item)
    {
      items.Add(item);
    }

    internal void Remove(object item)
    {
      // Removing an item that is not in the list is treated as an error, not as a silent no-op.
      if (!items.Remove(item))
        throw new System.ArgumentOutOfRangeException("item");
    }

    internal void Replace(int index, object item)
    {
      // Done as a removal followed by an insertion, so listeners receive two collection-change
      // events rather than one replace.
      items.RemoveAt(index);
      items.Insert(index, item);
    }

    internal void RemoveAt(int index)
    {
      items.RemoveAt(index);
    }

    internal void Clear()
    {
      items.Clear();
    }

    IEnumerator<object> IEnumerable<object>.GetEnumerator()
    {
      foreach (object item in items)
      {
        yield return item;
      }
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      foreach (object item in items)
      {
        yield return item;
      }
    }
  }
  #endregion
}
