/*
 * Keeps one texture-paint slot per entry of the mesh's material collection and follows that
 * collection's current index. Added materials get null slots at the same positions, removed
 * materials drop their slots, and a reset clears everything. Each non-null item that is inserted
 * is bound to the owning mesh, and each removed or replaced one is unbound. Outside callers see a
 * read-only list, and internal edits lower that flag only while they run. Initialize attaches the
 * stored data and starts listening to the materials, and Release undoes it.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

using UnityEngine;

using Zenrovik.CyneZa.Runtime.Collections;
using Zenrovik.CyneZa.Runtime.Extensions;

#endregion

namespace Zenrovik.CyneZa.Runtime
{
    public sealed class TexturePaintDataCollection : BindableCollection< TexturePaintData >
    {
        private readonly CyneZaEditableMesh modelerMesh;

        // 이 컬렉션은 데이터를 가지고 있는 것이 아니라 MaterialCollection을 따릅니다.

        private readonly MaterialCollection materials;

        /// <summary>
        /// While true, insert, remove and clear throw. It is true from construction on and is
        /// lowered only around internal edits.
        /// </summary>
        private bool isReadOnly;

        private int currentIndex = -1;

        internal TexturePaintDataCollection(CyneZaEditableMesh modelerMesh)
        {
            this.modelerMesh    = modelerMesh;
            this.materials      = modelerMesh.Materials;

            // The collection stays empty and unsubscribed until Initialize runs.
            this.isReadOnly = true;
        }

        public TexturePaintData Current
        {
            get
            {
                // The materials' index can point past this list. With an index of 2 and a Count of
                // 2, Current yields null instead of throwing.
                if (currentIndex == -1 || currentIndex >= Count)
                    return null;

                return base[currentIndex];
            }
        }

        public int CurrentIndex
        {
            get
            {
                return currentIndex;
            }
        }

        #region PropertyChanged Event

        /// <summary>
        /// Handlers are stored on the base event, so the base OnPropertyChanged raises them.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                base.PropertyChanged += value;
            }

            remove
            {
                base.PropertyChanged -= value;
            }
        }

        #endregion

        #region Internal Methods

        internal void Initialize(CyneZaEditableMesh modelerMesh)
        {
            // Attach is a protected edit, so the flag is lowered around it and raised again right
            // after.
            this.isReadOnly = false;
            this.Attach(modelerMesh.texturepaintdata);

            this.isReadOnly = true;

            foreach (TexturePaintData texturePaintData in this)
            {
                if (texturePaintData is null)
                    continue;

                texturePaintData.SetModeler(this.modelerMesh);
            }

            // The current index is synced before subscribing, then Current is announced so
            // listeners read the new state.
            currentIndex = materials.CurrentIndex;

            materials.CollectionChanged += Materials_CollectionChanged;
            materials.PropertyChanged += Materials_PropertyChanged;

            InvokePropertyChangedEvent("Current");
        }

        internal void Release()
        {
            // Undoes Initialize in reverse order: unsubscribe, clear the current index, unbind
            // items, then detach the data.
            materials.PropertyChanged -= Materials_PropertyChanged;
            materials.CollectionChanged -= Materials_CollectionChanged;

            currentIndex = -1;

            foreach (TexturePaintData texturePaintData in this)
            {
                if (texturePaintData is null)
                    continue;

                texturePaintData.ResetModeler();
            }

            this.isReadOnly = false;
            this.Detach(modelerMesh.texturepaintdata);

            this.isReadOnly = true;

            InvokePropertyChangedEvent("Current");
        }

        #endregion

        #region Internal Classes

        #region :: ReadOnlyScope ::

        /// <summary>
        /// The constructor lifts the read-only flag and Dispose restores it. A using block
        /// therefore opens a writable window that closes even if an exception escapes.
        /// </summary>
        private class ReadOnlyScope : IDisposable
        {
            #region << MEMBERS >>

            private readonly TexturePaintDataCollection collection;

            #endregion

            #region << CTOR >>

            public ReadOnlyScope( TexturePaintDataCollection collection )
            {
                this.collection             = collection;
                this.collection.isReadOnly  = false;
            }

            #endregion

            #region << PROTECTED >>

            public void Dispose()
            {
                collection.isReadOnly = true;
            }

            #endregion
        }

        #endregion

        #endregion

        #region Override Protected Methods

        protected override void ClearItems()
        {
            if (isReadOnly)
                throw new InvalidOperationException("You can't clear items in the paint data because it's read-only.");

            base.ClearItems();
        }

        protected override void InsertItem(int index, TexturePaintData item)
        {
            if (isReadOnly)
                throw new InvalidOperationException("You can't insert item from the paint data because it's read-only.");

            // The item is bound only after the base insert succeeds, and null slots are allowed.
            base.InsertItem(index, item);

            if (!(item is null))
                item.SetModeler(this.modelerMesh);
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            throw new InvalidOperationException("Moving items in painting data is not available.");
        }

        protected override void RemoveItem(int index)
        {
            if (isReadOnly)
                throw new InvalidOperationException("You can't remove item in the paint data because it's read-only.");

            // The item is read before removal so it can still be unbound.
            TexturePaintData item = base[index];

            if (!(item is null))
                item.ResetModeler();

            base.RemoveItem(index);
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);

            if (e.Action == NotifyCollectionChangedAction.Replace)
            {
                for (int i = 0; i < e.OldItems.Count; ++i)
                {
                    TexturePaintData oldItem = e.OldItems[i] as TexturePaintData;
                    TexturePaintData newItem = e.NewItems[i] as TexturePaintData;

                    if (!(oldItem is null))
                        oldItem.ResetModeler();

                    if (newItem is null)
                        continue;

                    newItem.SetModeler(this.modelerMesh);
                }

                // Current is re-announced when it fell inside the replaced range. With
                // currentIndex 3, OldStartingIndex 2 and two old items, the range 2..3 contains
                // it.
                bool isCurrentInOldIndices = (currentIndex >= e.OldStartingIndex && currentIndex < e.OldStartingIndex + e.OldItems.Count);

                // old 범위에 current 가 있었다면 current 가 replace 된 것이므로
                // current 는 변하지 않았어도 current 상태가 변한것으로 간주합니다.

                if (isCurrentInOldIndices)
                    InvokePropertyChangedEvent("Current");
            }
        }

        #endregion
        #region Materials Events

        private void Materials_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a CurrentIndex change is followed; other material properties are ignored.
            if (e.PropertyName == "CurrentIndex")
            {
                currentIndex = materials.CurrentIndex;
                InvokePropertyChangedEvent("Current");
            }
        }

        private void Materials_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // ReadOnly 를 해제한 뒤 복구시키되 예외가 발생해도 ReadOnly를 풀었던 구문이 영향주지 않도록 using 사용.

            using( new ReadOnlyScope( this ) ){
                // Only Add, Remove and Reset are mirrored. A Replace or Move on the materials
                // leaves this list unchanged.
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        for (int i = 0; i < e.NewItems.Count; ++i)
                        {
                            int inx = e.NewStartingIndex + i;
                            // Null slots go in at increasing indices, so two materials added at 1
                            // produce nulls at 1 and 2.
                            Insert(inx, null);
                        }
                        break;

                    case NotifyCollectionChangedAction.Remove:
                        // Removal runs backwards so that earlier removals do not shift the indices
                        // still to come. For OldStartingIndex 2 and three items it removes 4, then
                        // 3, then 2.
                        for (int i = e.OldItems.Count - 1; i >= 0; --i)
                        {
                            int inx = e.OldStartingIndex + i;
                            RemoveAt(inx);
                        }
                        break;

                    case NotifyCollectionChangedAction.Reset:
                        currentIndex = -1;
                        Clear();
                        InvokePropertyChangedEvent("Current");
                        break;
                }
            }
        }

        #endregion

        #region Private Methods

        private void InvokePropertyChangedEvent(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        [Obsolete("여기 데이터가 비어있습니다.")]
        internal void OnDuplicate(CyneZaEditableMesh inModeler)
        {
             if (Count > 0)
             {
                 // Each non-null item is cloned with Object.Instantiate and relinked to inModeler
                 // before the list is cleared.
                 List<TexturePaintData> _ref     = new List<TexturePaintData>();

                 for ( int i = 0; i < Count; i++)
                 {
                     _ref.Add(this[i] is null ? null : UnityEngine.Object.Instantiate(this[i]));
                     if (!(_ref[i] is null))
                         _ref[i].UpdateLinkSync(inModeler);
                 }

                 using (new ReadOnlyScope(this))
                 {
                     Clear();

                     for (int i = 0; i < _ref.Count; i++)
                     {
                         // InsertItem then binds each clone to this collection's own modelerMesh.
                         Insert(i, _ref[i]);
                     }
                 }
             }         
        }

        #endregion
    }
}
