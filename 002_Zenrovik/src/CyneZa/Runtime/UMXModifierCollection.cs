/*
 * Keeps an ordered, observable stack of mesh modifiers with at most one selected entry. Edits go
 * to an ObservableCollection, and its change handler mirrors each add, remove, move or reset into
 * the serialized modifierList. While a mesh is attached, that handler also initializes or releases
 * the affected modifiers. After Unity deserializes the object, the observable collection is
 * rebuilt from modifierList and the stored selection index is restored. Initialize must run before
 * the selection can change, and Release detaches the mesh again.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime {
	[Serializable]
	public class UMXModifierCollection : IList<UMXModifier>, INotifyCollectionChanged, INotifyPropertyChanged, ISerializationCallbackReceiver {
		/// <summary>
		/// This is the serialized copy, and enumeration reads from it. It stays in the same order
		/// as modifiers only through Modifiers_CollectionChanged.
		/// </summary>
		[SerializeReference] private List<UMXModifier> modifierList = new List<UMXModifier>();

		[NonSerialized]
		private readonly ObservableCollection<UMXModifier> modifiers = new ObservableCollection<UMXModifier>();
		/// <summary>
		/// Serialized so the selection survives reloads; -1 means nothing is selected.
		/// </summary>
		[SerializeField]
		private int currentIndex = -1;
		private UMXModifier currentModifier;
		private CyneZaEditableMesh modelerMesh;
		private List<UMXModifier> stackModifierList;

		internal UMXModifierCollection() {
			// Subscribed here, ahead of any outside handler added through CollectionChanged, so
			// modifierList is already updated when those handlers run.
			modifiers.CollectionChanged += Modifiers_CollectionChanged;
		}

		public void Add(UMXModifier item) {
			if (item== null) {
				throw new ArgumentNullException(nameof(item));
			}
			if (item.IsDisposed) {
				throw new ArgumentException("Cannot add a disposed object", nameof(item));
			}
			if (modifiers.Contains(item)) {
				throw new ArgumentException("Identical modifier exists.", nameof(item));
			}
			modifiers.Add(item);
			currentIndex = currentModifier != null ? modifiers.IndexOf(currentModifier) : -1;
		}

		public void Clear() {
			// Clear raises Reset, which releases and drops every entry of modifierList. The former
			// selection is then exited and deselected.
			modifiers.Clear();
			currentIndex = -1;
			currentModifier?.Exit();
			currentModifier?.SetDeselected();
			currentModifier = null;
		}

		public void Insert(int index, UMXModifier item) {
			// The unsigned cast also rejects negative indexes, because -1 becomes a huge value. An
			// index equal to Count appends.
			if ((uint)index > (uint)modifiers.Count) {
				throw new ArgumentOutOfRangeException(nameof(index));
			}
			if (item == null) {
				throw new ArgumentNullException(nameof(item));
			}

			modifiers.Insert(index, item);
			// Inserting before the selected modifier shifts it, so its index is looked up again.
			// For example, with the selection at 2, inserting at 0 makes currentIndex 3.
			currentIndex = currentModifier != null ? modifiers.IndexOf(currentModifier) : -1;
		}

		public bool Contains(UMXModifier item) {
			return modifiers.Contains(item);
		}

		public bool Remove(UMXModifier item) {
			// The selected modifier has to be replaced as CurrentItem before it can be removed.
			var itemIndex = modifiers.IndexOf(item);
			if (itemIndex != -1 && itemIndex == currentIndex) {
				throw new ArgumentException("selected modifier cannot remove.", "index");
			}
			var removed = modifiers.Remove(item);
			currentIndex = currentModifier != null ? modifiers.IndexOf(currentModifier) : -1;
			return removed;
		}

		public void RemoveAt(int index) {
			if (index == currentIndex) {
				throw new ArgumentException("selected modifier cannot remove.", nameof(index));
			}
			modifiers.RemoveAt(index);
			currentIndex = currentModifier != null ? modifiers.IndexOf(currentModifier) : -1;
		}

		public void Move(int oldIndex, int newIndex) {
			modifiers.Move(oldIndex, newIndex);
			currentIndex = currentModifier != null ? modifiers.IndexOf(currentModifier) : -1;
		}

		public int IndexOf(UMXModifier item) {
			return modifiers.IndexOf(item);
		}

		public UMXModifier this[int index] {
			get => modifiers[index];
			set => throw new NotImplementedException();
		}

		public UMXModifier this[Guid modifierID] => modifiers.FirstOrDefault(item => item.ID == modifierID);
	
		public int CurrentIndex {
			get => currentIndex;
			// This requires Initialize to have attached a mesh, and -1 clears the selection. Only
			// a real change exits and deselects the old modifier, then selects and enters the new
			// one, and raises change events for both CurrentIndex and CurrentItem.
			set {
				if (modelerMesh == null) {
					throw new InvalidOperationException();
				}
				if (value < -1 || value >= modifiers.Count) {
					throw new ArgumentOutOfRangeException(nameof(value));
				}

				//Index 変更
				if (currentIndex != value) {
					currentModifier?.Exit();
					currentModifier?.SetDeselected();
					currentIndex = value;
					currentModifier = currentIndex != -1 ? modifiers[currentIndex] : null;
					currentModifier?.SetSelected();
					currentModifier?.Enter();

					InvokePropertyChangedEvent(nameof(CurrentIndex));
					InvokePropertyChangedEvent(nameof(CurrentItem));
				}
			}
		}

		public UMXModifier CurrentItem {
			get => currentModifier;
			set {
				if (modelerMesh == null) {
					throw new InvalidOperationException();
				}
				// Null is allowed and clears the selection; any other value must already be in the
				// stack.
				if (value != null && modifiers.IndexOf(value) == -1) {
					throw new ArgumentException($"'{value}' is not in modifier stack", nameof(value));
				}

				//Item 変更
				if (currentModifier != value) {
					currentModifier?.Exit();
					currentModifier?.SetDeselected();

					currentModifier = value;
					currentIndex = value != null ? modifiers.IndexOf(value) : -1;
					currentModifier?.SetSelected();
					currentModifier?.Enter();

					InvokePropertyChangedEvent(nameof(CurrentIndex));
					InvokePropertyChangedEvent(nameof(CurrentItem));
				}
			}
		}

		public int Count => modifiers.Count;

		/// <summary>
		/// Subscribers attach directly to the inner collection, so the sender they receive is that
		/// collection, not this object.
		/// </summary>
		public event NotifyCollectionChangedEventHandler CollectionChanged {
			add => modifiers.CollectionChanged += value;
			remove => modifiers.CollectionChanged -= value;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		internal bool CheckLoadObject() {
			// True only when at least one modifier was loaded and none of the entries are null.
			return modifierList?.Count > 0 && modifierList.FindIndex(a => a == null) == -1;
		}

		/// <summary>
		/// Sets the serialized list aside and puts an empty one in its place. While it is pushed,
		/// enumeration and mirrored changes use the new list, until PopModifierList restores the
		/// saved one.
		/// </summary>
		public void PushModifierList() {
			stackModifierList = modifierList;
			modifierList = new List<UMXModifier>();
		}

		public void PopModifierList() {
			modifierList = stackModifierList;
			stackModifierList = null;
		}

		internal UMXModifier DeserializeInsertModifier(CyneZaEditableMesh modelerMesh, int insertIndex, string modifierClassName) {
			var descriptor = UMXModifierDescriptor.GetDescriptor(modifierClassName);

			// An index of -1 inserts at the front. Insert then raises Add, which mirrors the
			// modifier into modifierList and initializes it if a mesh is attached.
			insertIndex = insertIndex == -1 ? 0 : insertIndex;
			var modifier = descriptor.DeserializeInstance(modelerMesh);
			Debug.Assert(modifier != null);
			Insert(insertIndex, modifier);

			return modifier;
		}

		internal UMXModifier DeserializeInsertModifier(CyneZaEditableMesh modelerMesh, int insertIndex, Type ModifierType) {
			var descriptor = UMXModifierDescriptor.GetDescriptor(ModifierType);

			insertIndex = insertIndex == -1 ? 0 : insertIndex;
			var modifier = descriptor.DeserializeInstance(modelerMesh);
			Debug.Assert(modifier != null);
			Insert(insertIndex, modifier);

			return modifier;
		}

		internal void OnDuplicate(CyneZaEditableMesh inModeler) {
			if (modifierList != null) {
				var tmpList = new List<UMXModifier>();
				for (var i = 0; i < modifierList.Count; i++) {
					// Each clone is made with UnityEngine.Object.Instantiate from the serialized
					// list and receives the original's name through its own OnDuplicate.
					tmpList.Add(UnityEngine.Object.Instantiate(modifierList[i]));
					tmpList[i].OnDuplicate(inModeler, modifierList[i].Name);
				}
				// Clear raises Reset, which releases the entries of modifierList when a mesh is
				// attached and then empties it. The inserts that follow mirror the clones back in
				// the same order.
				modifiers.Clear();
				for (var i = 0; i < tmpList.Count; i++) {
					modifiers.Insert(i, tmpList[i]);
				}
			}
		}

		internal void Initialize(CyneZaEditableMesh modelerMesh) {
			this.modelerMesh = modelerMesh ?? throw new ArgumentNullException(nameof(modelerMesh));

			// Only an activated mesh strips null entries and initializes the stored modifiers;
			// otherwise only the mesh reference is kept.
			if (modelerMesh.IsCheckActivate()) {
				modifierList.RemoveAll(a => a == null);
				modifiers.CollectionChanged -= Modifiers_CollectionChanged;
				for (var i = modifiers.Count - 1; i >= 0; i--) {
					if (modifiers[i] == null) {
						modifiers.RemoveAt(i);
					}
				}
				modifiers.CollectionChanged += Modifiers_CollectionChanged;
				currentIndex = currentModifier != null ? modifiers.IndexOf(currentModifier) : -1;

				foreach (var modifier in modifierList) {
					modifier.Initialize(modelerMesh);
				}
			}
		}

		internal void Release() {
			foreach (var modifier in modifierList) {
				modifier.Release();
			}

			// Once the mesh is gone, the selection setters throw, and later collection changes no
			// longer initialize or release modifiers.
			modelerMesh = null;
		}

		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e) {
			PropertyChanged?.Invoke(this, e);
		}

		protected void InvokePropertyChangedEvent(string propertyName) {
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		private void Modifiers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
			switch (e.Action) {
				case NotifyCollectionChangedAction.Add: {
						for (var i = 0; i < e.NewItems.Count; i++) {
							var writeIndex = e.NewStartingIndex + i;
							var m = e.NewItems[i] as UMXModifier;
							modifierList.Insert(writeIndex, m);
							if (modelerMesh != null && m != null) {
								m.Initialize(modelerMesh);
							}
						}
						break;
					}
				case NotifyCollectionChangedAction.Remove: {
						for (var i = 0; i < e.OldItems.Count; i++) {
							var readIndex = e.OldStartingIndex + i;
							var m = modifierList[readIndex];
							modifierList.RemoveAt(readIndex);
							if (modelerMesh != null && m != null) {
								m.Release();
							}
						}
						break;
					}
				case NotifyCollectionChangedAction.Replace: {
						throw new NotImplementedException();
					}
				// ObservableCollection.Move reports both indexes, and removing then inserting
				// gives the same order. For example, [A,B,C] with a move from 0 to 2 becomes
				// [B,C,A].
				case NotifyCollectionChangedAction.Move: {
						var oldIndex = e.OldStartingIndex;
						var newIndex = e.NewStartingIndex;
						var mItem = modifierList[oldIndex];
						modifierList.RemoveAt(oldIndex);
						modifierList.Insert(newIndex, mItem);
						break;
					}
				case NotifyCollectionChangedAction.Reset: {
						foreach (var m in modifierList) {
							if (modelerMesh != null) {
								m.Release();
							}
						}
						modifierList.Clear();
						break;
					}
			}
		}

		IEnumerator<UMXModifier> IEnumerable<UMXModifier>.GetEnumerator() {
			foreach (var item in modifierList) {
				yield return item;
			}
		}

		IEnumerator IEnumerable.GetEnumerator() {
			foreach (var item in modifierList) {
				yield return item;
			}
		}

		bool ICollection<UMXModifier>.IsReadOnly => false;

		void ICollection<UMXModifier>.CopyTo(UMXModifier[] array, int arrayIndex) {
			modifiers.CopyTo(array, arrayIndex);
		}

		void ISerializationCallbackReceiver.OnBeforeSerialize() { }

		void ISerializationCallbackReceiver.OnAfterDeserialize() {
			// The handler is detached so that rebuilding modifiers from modifierList does not
			// insert every entry into modifierList a second time.
			modifiers.CollectionChanged -= Modifiers_CollectionChanged;
			if (modifiers.Count > 0) {
				modifiers.Clear();
			}

			foreach (var modifier in modifierList) {
				modifiers.Add(modifier);
			}
			modifiers.CollectionChanged += Modifiers_CollectionChanged;

			// A stored index that is out of range gives no selection. The restored modifier is
			// only marked as selected; Enter is not called.
			currentModifier = (currentIndex < modifiers.Count && currentIndex >= 0) ? modifiers[currentIndex] : null;
			currentModifier?.SetSelected();
		}
	}
}
