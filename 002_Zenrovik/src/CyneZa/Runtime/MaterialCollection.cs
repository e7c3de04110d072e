/*
 * Observable, selectable list of materials tied to an editable mesh. Insert, remove and clear
 * throw InvalidOperationException while the owning mesh exists but is not enabled; with a null
 * owner, these changes are always allowed. HighlightIndex raises a property change only when its
 * value actually changes.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Zenrovik.CyneZa.Runtime.Collections;

namespace Zenrovik.CyneZa.Runtime
{
    public sealed class MaterialCollection : SelectableObservableCollection<Material>
    {
        readonly CyneZaEditableMesh modelerMesh;
        int highlightIndex = -1;

        internal MaterialCollection(CyneZaEditableMesh modelerMesh, IList<Material> materialList) : base(materialList)
        {
            this.modelerMesh = modelerMesh;
        }
        public int HighlightIndex
        {
            get { return highlightIndex; }
            set
            {
                // Only values at or above Count are rejected; any negative value, including the
                // initial -1, is accepted. The index is not adjusted when items are later removed.
                if (value >= Count) throw new ArgumentOutOfRangeException("value");
                if (highlightIndex != value)
                {
                    highlightIndex = value;
                    OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("HighlightIndex"));
                }
            }
        }
        protected override void InsertItem(int index, Material item)
        {
            if (modelerMesh != null && !modelerMesh.IsEnabled) throw new InvalidOperationException($"'{nameof(CyneZaEditableMesh)}' " + 
                                                                                     $"You can't insert items when an object is inactive.");
            
            base.InsertItem(index, item);
        }

        protected override void ClearItems()
        {
            if (modelerMesh != null && !modelerMesh.IsEnabled) throw new InvalidOperationException($"'{nameof(CyneZaEditableMesh)}' " + 
                                                                                     $"You can't clear items while the object is inactive.");

            base.ClearItems();
        }

        protected override void RemoveItem(int index)
        {
            if (modelerMesh != null && !modelerMesh.IsEnabled) throw new InvalidOperationException($"'{nameof(CyneZaEditableMesh)}' " + 
                                                                                     $"You can't remove an item while the object is inactive.");

            base.RemoveItem(index);
        }
    }
}
