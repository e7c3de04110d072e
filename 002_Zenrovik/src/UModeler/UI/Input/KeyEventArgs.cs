/*
 * Carries a key press: the Unity key code and the exact modifier set, plus an internal character
 * slot.
 */
namespace Zenrovik.UModeler.UI.Input
{
    using System.ComponentModel;
    using UnityEngine;

    public class KeyEventArgs : UIElementEventArgs
    {
        public KeyCode KeyCode { get; }
        public EventModifiers Modifier { get; }

        /// <summary>
        /// Internal and settable after construction, unlike the other properties, and hidden from
        /// editor code completion.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal char Character { get; set; }

        public KeyEventArgs(KeyCode keyCode, EventModifiers modifier)
        {
            this.KeyCode = keyCode;
            this.Modifier = modifier;
        }
    }
}
