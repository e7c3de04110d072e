using System;

namespace Zenrovik.UModeler.UI
{
    public sealed class ApplicationInitializedEventArgs : EventArgs
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ApplicationInitializedEventArgs()
        {
        }

        public ApplicationInitializedEventArgs(bool isReloading, bool isPlaying)
        {
            IsReloading = isReloading;
            IsPlaying = isPlaying;
        }

        /// <summary>
        /// Wheter the application is reloading or not.
        /// </summary>
        public bool IsReloading { get; }

        /// <summary>
        /// Wheter the application is playing or not.
        /// </summary>
        public bool IsPlaying { get; }
    }
}
