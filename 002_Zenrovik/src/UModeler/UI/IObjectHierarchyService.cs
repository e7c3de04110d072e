/*
 * Scene selection service with single and multiple selected objects, plus selection and hierarchy
 * change events.
 */
using System;
using UnityEngine;

namespace Zenrovik.UModeler.UI
{
    public interface IObjectHierarchyService
    {
        GameObject SelectedObject { get; set; }
        GameObject[] SelectedObjects { get; }
        event EventHandler SelectionChanged;
        event EventHandler HierarchyChanged;
    }
}
