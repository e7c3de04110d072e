/*
 * Extension helpers that show or close a ModelessViewModelBase only when its IsVisible state calls
 * for it and return whether they acted. Callers therefore need neither a visibility check nor a
 * guard against the exception Close throws on a hidden panel.
 */
using System;
using Zenrovik.UModeler.UI.Data;
using Zenrovik.UModeler.UI.Views;

using Application = Zenrovik.UModeler.UI.Application;

namespace Zenrovik.UModeler.UI.ViewModels
{
    public static class ModelessViewModelBaseExtensions
    {
        /// <exception cref="ArgumentNullException"></exception>
        public static bool TryClose(this ModelessViewModelBase modelessViewModelBase)
        {
            if (modelessViewModelBase == null)
            {
                throw new ArgumentNullException(nameof(modelessViewModelBase));
            }

            if (modelessViewModelBase.IsVisible == true)
            {
                modelessViewModelBase.Close();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Uses Application.Current as the parent.
        /// </summary>
        public static bool TryShow(this ModelessViewModelBase modelessViewModelBase)
        {
            return TryShow(modelessViewModelBase, Application.Current);
        }

        /// <exception cref="ArgumentNullException"></exception>
        public static bool TryShow(this ModelessViewModelBase modelessViewModelBase, Application application)
        {
            if (modelessViewModelBase == null)
            {
                throw new ArgumentNullException(nameof(modelessViewModelBase));
            }

            // Returns true whenever the panel was hidden, including when Show returns early on a
            // disposed instance.
            if (modelessViewModelBase.IsVisible == false)
            {
                modelessViewModelBase.Show(application);
                return true;
            }

            return false;
        }

        /// <exception cref="ArgumentNullException"></exception>
        public static bool TrySetVisible(this ModelessViewModelBase modelessViewModelBase, Application application, bool isVisible)
        {
            if (isVisible == true)
            {
                return modelessViewModelBase.TryShow(application);
            }

            return modelessViewModelBase.TryClose();
        }
    }
}
