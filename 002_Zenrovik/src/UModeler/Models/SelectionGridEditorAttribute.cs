/*
 * Property attribute that names the SelectionGridEditor editor type by assembly-qualified string
 * and carries a column and a row count for it.
 */
using System;

using UnityEngine;

namespace Zenrovik.UModeler.Models
{
    [AttributeUsage(AttributeTargets.Property)]
    public class SelectionGridEditorAttribute : UMPropertyEditorAttribute
    {
        public SelectionGridEditorAttribute()
            : base("Zenrovik.UModeler.Editor.UI.Controls.PropertyEditors.UnityEditors.SelectionGridEditor, Zenrovik.CyneZa.Editor, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null")
        {
        }

        public int ColumnCount { get; set; }
        public int RowCount { get; set; }
    }
}
