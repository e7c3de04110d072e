/*
 * Carries a single flag telling handlers whether the release is part of a reload.
 */
using System;

namespace Zenrovik.UModeler.UI
{
    public sealed class ReleasedEventArgs : EventArgs
    {
        public ReleasedEventArgs(bool isReloading)
        {
            this.IsReloading = isReloading;
        }

        public bool IsReloading { get; }
    }
}
