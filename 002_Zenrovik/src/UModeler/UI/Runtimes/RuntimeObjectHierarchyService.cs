/*
 * Tracks the selected scene object for the runtime application and tells listeners when it
 * changes. The class is registered as RuntimeApplication's IObjectHierarchyService on the listed
 * player platforms. Create returns this same instance, so the application uses the object that was
 * constructed.
 */
namespace Zenrovik.UModeler.UI.Runtimes
{
    using System;
    using UnityEngine;

    [ApplicationService(typeof(IObjectHierarchyService), Scope = typeof(RuntimeApplication), Platforms = new[] { RuntimePlatform.OSXPlayer, RuntimePlatform.WebGLPlayer })]
    internal class RuntimeObjectHierarchyService : IObjectHierarchyService, IApplicationService
    {
        private GameObject selectedObject;
        // Starts as an empty array, so SelectedObjects is never null.
        private GameObject[] selectedObjects = new GameObject[0];

        public RuntimeObjectHierarchyService()
        {
        }

        public event EventHandler SelectionChanged;

        public event EventHandler HierarchyChanged;

        public GameObject SelectedObject
        {
            get
            {
                return this.selectedObject;
            }
            set
            {
                // Assigning the object that is already selected raises no event. Assigning null is
                // accepted and raises the event if something was selected.
                if (this.selectedObject != value)
                {
                    this.selectedObject = value;

                    this.OnSelectionChanged(EventArgs.Empty);
                }
            }
        }

        public GameObject[] SelectedObjects => this.selectedObjects;

        protected virtual void OnSelectionChanged(EventArgs e)
        {
            this.SelectionChanged?.Invoke(this, e);
        }

        protected virtual void OnHierarchyChanged(EventArgs e)
        {
            this.HierarchyChanged?.Invoke(this, e);
        }

        private void Selection_SelectionChanged()
        {
            this.OnSelectionChanged(EventArgs.Empty);
        }

        object IApplicationService.Create(UI.Application application)
        {
            return this;
        }
    }
}
