/*
 * Keeps a flat list of IHierarchy nodes in depth-first order, in which a node's children appear
 * only while it is expanded. A node's visible subtree is the run of following rows whose Depth is
 * greater than its own. The collection subscribes to each listed node's Expanded and Collapsed
 * events and to its Childs collection when that raises change notifications. In response it
 * inserts or removes whole subtree ranges and raises one CollectionChanged event per row at the
 * row's index. OnItemAdded and OnItemRemoved are the paired points where subscriptions start and
 * stop.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Zenrovik.UModeler.UI
{
	public abstract partial class HierarchyCollection<T> : IEnumerable<T>, INotifyCollectionChanged
		where T : class, IHierarchy
	{
		/// <summary>
		/// The shared list given to collections built by the key constructor, so they start with no
		/// rows.
		/// </summary>
		private static readonly List<T> emptyList = new List<T>();
		/// <summary>
		/// Maps each observed Childs collection to the node that owns it. A Reset notification
		/// carries no items, so this map is the only way to find the affected parent.
		/// </summary>
		private readonly Dictionary<object, object> childsByParent = new Dictionary<object, object>();
		private readonly List<T> itemList;
		/// <summary>
		/// Non-null only while the root is hidden; see HideRoot and ShowRoot.
		/// </summary>
		private T root;
		/// <summary>
		/// Set only by the protected constructor. Being non-null marks the collection on which
		/// ShowRoot and HideRoot throw.
		/// </summary>
		private object key;

		protected HierarchyCollection(object key)
		{
			this.key = key ?? throw new ArgumentNullException(nameof(key));
			this.itemList = emptyList;
		}

		public HierarchyCollection(T hierarchy) : this(hierarchy, 0)
		{
		}

		/// <summary>
		/// Lists the node followed by its expanded descendants in preorder. Each item is registered
		/// through OnItemAdded, but no CollectionChanged events are raised during construction.
		/// </summary>
		public HierarchyCollection(T hierarchy, int capacity)
		{
			if (hierarchy == null)
				throw new ArgumentNullException(nameof(hierarchy));

			var items = GetItems(hierarchy);

			this.itemList = new List<T>(Math.Max(capacity, items.Count()));

			foreach (var item in items)
			{
				this.itemList.Add(item);
				this.OnItemAdded(item);
			}
		}

		public bool Contains(T item)
		{
			return this.itemList.Contains(item);
		}

		public T this[int index]
		{
			get { return this.itemList[index]; }
		}

		public int IndexOf(T item)
		{
			return this.itemList.IndexOf(item);
		}

		public int Count
		{
			get { return this.itemList.Count; }
		}

		public event NotifyCollectionChangedEventHandler CollectionChanged;

		/// <summary>
		/// AttachChildsEvent adds the node's Childs collection to a dictionary, so registering the
		/// same node twice throws ArgumentException when that collection raises change
		/// notifications.
		/// </summary>
		protected virtual void OnItemAdded(T hierarchy)
		{
			this.AttachChildsEvent(hierarchy);

			hierarchy.Expanded += this.Hierarchy_Expanded;
			hierarchy.Collapsed += this.Hierarchy_Collapsed;
		}

		protected virtual void OnItemRemoved(T hierarchy)
		{
			hierarchy.Collapsed -= this.Hierarchy_Collapsed;
			hierarchy.Expanded -= this.Hierarchy_Expanded;

			this.DetachChildsEvent(hierarchy);
		}

		private void AttachChildsEvent(T hierarchy)
		{
			INotifyCollectionChanged notifyCollectionChanged = hierarchy.Childs as INotifyCollectionChanged;

			if (notifyCollectionChanged != null)
			{
				this.childsByParent.Add(hierarchy.Childs, hierarchy);
				notifyCollectionChanged.CollectionChanged += this.Childs_CollectionChanged;
			}
		}

		private void DetachChildsEvent(T hierarchy)
		{
			INotifyCollectionChanged notifyCollectionChanged = hierarchy.Childs as INotifyCollectionChanged;

			if (notifyCollectionChanged != null)
			{
				notifyCollectionChanged.CollectionChanged -= this.Childs_CollectionChanged;
				this.childsByParent.Remove(hierarchy.Childs);
			}
		}

		private void Hierarchy_Expanded(object sender, EventArgs e)
		{
			T hierarchy = sender as T;

			if (hierarchy != null)
			{
				this.AddChilds(hierarchy);
			}
		}

		private void Hierarchy_Collapsed(object sender, EventArgs e)
		{
			T hierarchy = sender as T;

			if (hierarchy != null)
			{
				this.RemoveChilds(hierarchy);
			}
		}

		/// <summary>
		/// The visible descendants go in right after the node, and the Add events follow in
		/// ascending order. For example, a node on row 3 with two visible descendants puts them on
		/// rows 4 and 5, raising Add at 4 and then Add at 5.
		/// </summary>
		private void AddChilds(T hierarchy)
		{
			int index = this.itemList.IndexOf(hierarchy);
			List<T> items = HierarchyCollection<T>.GetChildsToInsert(hierarchy).ToList();

			int absoluteIndex = index + 1;

			this.itemList.InsertRange(absoluteIndex, items);

			foreach (T item in items)
			{
				this.OnItemAdded(item);
			}

			for (int i = 0; i < items.Count; i++)
			{
				this.InvokeCollectionChangedEvent(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, items[i], absoluteIndex + i));
			}
		}

		/// <summary>
		/// Removes the node's whole visible subtree in one block, then raises Remove events from
		/// the last row to the first. A listener replaying them one by one on its own copy
		/// therefore removes from the end, and the earlier indexes stay valid.
		/// </summary>
		private void RemoveChilds(T hierarchy)
		{
			int index = this.itemList.IndexOf(hierarchy);
			UnityEngine.RangeInt range = this.GetChildRange(hierarchy);

			int absoluteIndex = range.start;
			int itemCount = range.length;

			T[] items = new T[itemCount];

			this.itemList.CopyTo(absoluteIndex, items, 0, itemCount);
			this.itemList.RemoveRange(absoluteIndex, itemCount);

			foreach (T item in items)
			{
				this.OnItemRemoved(item);
			}

			for (int i = itemCount - 1; i >= 0; i--)
			{
				this.InvokeCollectionChangedEvent(new NotifyCollectionChangedEventArgs(
					NotifyCollectionChangedAction.Remove, items[i], absoluteIndex + i));
			}
		}

		/// <summary>
		/// Example: a node on row 2 at depth 1, rows 3 and 4 at depths 2 and 3, and row 5 at depth
		/// 1 give a range starting at 3 with length 2. A node with no deeper rows after it gives
		/// length 0.
		/// </summary>
		private UnityEngine.RangeInt GetChildRange(T hierarchy)
		{
			int index = this.itemList.IndexOf(hierarchy);
			int depth = hierarchy.Depth;

			int absoluteIndex = index + 1;
			int absoluteEndIndex = index + 1;

			while ((absoluteEndIndex < this.itemList.Count) && (this.itemList[absoluteEndIndex].Depth > depth))
			{
				absoluteEndIndex++;
			}

			return new UnityEngine.RangeInt(absoluteIndex, absoluteEndIndex - absoluteIndex);
		}

		/// <summary>
		/// Returns only the direct children currently shown, meaning rows at depth + 1 inside the
		/// node's subtree, in list order.
		/// </summary>
		private T[] GetChilds(T hierarchy)
		{
			var items = new List<T>(hierarchy.Childs.Count());

			int index = this.itemList.IndexOf(hierarchy);
			int depth = hierarchy.Depth;

			for (int i = index + 1; i < this.itemList.Count; i++)
			{
				T obj = this.itemList[i];

				if ((obj == null) || (obj.Depth <= depth))
					break;

				if (obj.Depth == depth + 1)
					items.Add(obj);
			}

			return items.ToArray();
		}

		/// <summary>
		/// Returns the first row after the node's visible subtree, or Count when the subtree runs
		/// to the end of the list.
		/// </summary>
		private int GetNextSiblingIndex(T hierarchy)
		{
			int index = this.itemList.IndexOf(hierarchy);
			int depth = hierarchy.Depth;

			int absoluteIndex = index + 1;

			while ((absoluteIndex < this.itemList.Count) && (this.itemList[absoluteIndex].Depth > depth))
			{
				absoluteIndex++;
			}

			return absoluteIndex;
		}

		/// <summary>
		/// Walks back over deeper rows and returns the first earlier row whose depth is not
		/// greater, which may be the parent. Returns -1 when there is none.
		/// </summary>
		private int GetPrevSiblingIndex(T hierarchy)
		{
			int index = this.itemList.IndexOf(hierarchy);
			int depth = hierarchy.Depth;

			int absoluteIndex = index - 1;

			while ((absoluteIndex >= 0) && (this.itemList[absoluteIndex].Depth > depth))
			{
				absoluteIndex--;
			}

			return absoluteIndex;
		}

		/// <summary>
		/// Rows change only when the parent is expanded, because otherwise its children are not
		/// shown. On Add, the new child takes the row of the visible child now at that index, or
		/// the end of the parent's subtree when the index is past the last visible child. For
		/// example, with visible children [A, B] an item added at index 1 lands on B's row and
		/// pushes B down; its own subtree follows it if it is expanded. Replace and any other
		/// action throw NotImplementedException.
		/// </summary>
		private void Childs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					for (int i = 0; i < e.NewItems.Count; i++)
					{
						T newItem = e.NewItems[i] as T;
						int index = e.NewStartingIndex + i;

						T parent = newItem.Parent as T;

						if (parent.IsExpanded)
						{
							T[] childs = this.GetChilds(parent);
							int absoluteIndex = (index < childs.Length) ? this.itemList.IndexOf(childs[index]) : this.GetNextSiblingIndex(parent);

							this.Insert(newItem, absoluteIndex);

							if (newItem.IsExpanded)
							{
								this.AddChilds(newItem);
							}
						}
					}
					break;

				case NotifyCollectionChangedAction.Remove:
					// The subtree is removed before the row itself, because Remove takes out only
					// the single row.
					foreach (T oldItem in e.OldItems.Cast<T>())
					{
						if (oldItem.Parent.IsExpanded)
						{
							if (oldItem.IsExpanded)
							{
								this.RemoveChilds(oldItem);
							}

							this.Remove(oldItem);
						}
					}
					break;

				case NotifyCollectionChangedAction.Move:
					// Only the first moved item is handled. When moving forward, the walk goes
					// forward one sibling at a time for each index step, then corrects by the
					// difference in subtree sizes and clamps to the last row. When moving
					// backward, the walk goes to earlier siblings and clamps at 0. The item's
					// subtree is taken out before the move and put back after it.
					if (e.OldStartingIndex != e.NewStartingIndex)
					{
						T oldItem = e.OldItems[0] as T;

						if (oldItem.Parent.IsExpanded)
						{
							if (e.OldStartingIndex < e.NewStartingIndex)
							{
								int absoluteIndex = this.itemList.IndexOf(oldItem);
								T newItem = oldItem;

								for (int i = 0; i < e.NewStartingIndex - e.OldStartingIndex; i++)
								{
									absoluteIndex = this.GetNextSiblingIndex(newItem);
									newItem = this.itemList[absoluteIndex];
								}

								var range = this.GetChildRange(newItem);
								var oldRange = this.GetChildRange(oldItem);

								absoluteIndex = System.Math.Min(absoluteIndex + range.length - oldRange.length, this.itemList.Count - 1);

								if (oldItem.IsExpanded)
								{
									this.RemoveChilds(oldItem);
								}

								this.Remove(oldItem);
								this.Insert(oldItem, absoluteIndex);

								if (oldItem.IsExpanded)
								{
									this.AddChilds(oldItem);
								}
							}
							else
							{
								int absoluteIndex = this.itemList.IndexOf(oldItem);
								T newItem = oldItem;

								for (int i = 0; i < e.OldStartingIndex - e.NewStartingIndex; i++)
								{
									absoluteIndex = this.GetPrevSiblingIndex(newItem);
									newItem = this.itemList[absoluteIndex];
								}

								absoluteIndex = System.Math.Max(absoluteIndex, 0);

								if (oldItem.IsExpanded)
								{
									this.RemoveChilds(oldItem);
								}

								this.Remove(oldItem);
								this.Insert(oldItem, absoluteIndex);

								if (oldItem.IsExpanded)
								{
									this.AddChilds(oldItem);
								}
							}
						}
					}
					break;

				case NotifyCollectionChangedAction.Reset:
					{
						// Throws KeyNotFoundException if the sender's Childs collection is not
						// being observed. Every row whose Parent is that parent is removed
						// together with its subtree; the rows are collected into an array first,
						// so the list can change during the loop.
						var parent = this.childsByParent[sender];

						foreach (T item in this.itemList.Where(item => item.Parent == parent).ToArray())
						{
							if (item.IsExpanded)
								this.RemoveChilds(item);

							this.Remove(item);
						}
					}
					break;

				default:
					throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Inserts a single row; any subtree is added separately by the caller through AddChilds.
		/// </summary>
		private void Insert(T hierarchy, int index)
		{
			this.itemList.Insert(index, hierarchy);

			this.OnItemAdded(hierarchy);

			this.InvokeCollectionChangedEvent(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, hierarchy, index));
		}

		/// <summary>
		/// Removes only the node's own row, so callers take out its subtree first. The row index is
		/// looked up by IndexOf, and a node that is not listed gives -1, which makes RemoveAt
		/// throw.
		/// </summary>
		private void Remove(T hierarchy)
		{
			int index = this.itemList.IndexOf(hierarchy);

			this.itemList.RemoveAt(index);

			this.OnItemRemoved(hierarchy);

			this.InvokeCollectionChangedEvent(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, hierarchy, index));
		}

		private void InvokeCollectionChangedEvent(NotifyCollectionChangedEventArgs e)
		{
			if (this.CollectionChanged != null)
				this.CollectionChanged(this, e);
		}

		/// <summary>
		/// Yields in preorder: the node itself, then its expanded descendants.
		/// </summary>
		private static IEnumerable<T> GetItems(T hierarchy)
		{
			yield return hierarchy;

			foreach (T item in HierarchyCollection<T>.GetChildsToInsert(hierarchy))
			{
				yield return item;
			}
		}

		/// <summary>
		/// Yields nothing for a collapsed node, and recurses only into children that are themselves
		/// expanded.
		/// </summary>
		private static IEnumerable<T> GetChildsToInsert(T hierarchy)
		{
			if (hierarchy.IsExpanded)
			{
				foreach (var child in hierarchy.Childs)
				{
					foreach (T item in HierarchyCollection<T>.GetItems(child as T))
					{
						yield return item;
					}
				}
			}
		}
	}
}
